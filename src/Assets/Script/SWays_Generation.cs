/*
 * Builds the procedural mesh for a road or rail piece on one hex of a radial world, and places
 * end-of-line rail models. SpawnProceduralWay instantiates the way prefab and returns its mesh.
 * GenerateProceduralWayMesh works out which neighbours share a way type, chooses per neighbour
 * which road wedge models and which rail curves to emit, and uploads the lists into that mesh.
 * AddMeshRoad and AddMeshRail write positions into the scratch array v. AddQuad and AddTri then
 * copy those positions, with colours and normals, into the shared lists. meshPos, defaultNormal
 * and triangleSideReversed are shared state that callers must set before the quad helpers run.
 */
using UnityEngine;
using static UnityEngine.Object;
using System.Collections.Generic;

public class SWays_Generation : SSingleton<SWays_Generation> {

    /// <summary>
    /// Centre of the current hex in world space. Every generated vertex is stored relative to it;
    /// DrawLine and the end-rail spawn add it back to get world positions.
    /// </summary>
    private Vector3 meshPos;
    /// <summary>
    /// When true, AddQuad and AddTri swap two vertices so faces wind the other way, and computed
    /// normals change sign. AddMeshRoad sets it from revert and AddMeshRail resets it to false.
    /// </summary>
    private bool triangleSideReversed;

    /// <summary>
    /// Neighbour coordinates of the current hex, filled by GetNeighborsCoords. Entries flagged
    /// Negative are skipped as main directions and as road wedge targets.
    /// </summary>
    private int2[] _neis = new int2[7];
    /// <summary>
    /// Whether neighbour i shares a way type with this hex, index-aligned with _neis. AddMeshRoad
    /// also reads it for its height and bridge rules.
    /// </summary>
    private bool[] _neiHasWay = new bool[7];
    /// <summary>
    /// Places the way prefab at the hex centre under parentTr and records its transform in
    /// hexModelsTrs. It returns the MeshFilter's mesh for GenerateProceduralWayMesh to fill;
    /// itemWay is not read here.
    /// </summary>
    public Mesh SpawnProceduralWay(CItem_Way itemWay, Transform parentTr, List<Transform> hexModelsTrs, int2 coords) {
        meshPos = GHexes.Pos(coords);
        GameObject wayGo = Instantiate(GWays.prefabWayRef, meshPos, Quaternion.identity, parentTr);
        hexModelsTrs.Add(wayGo.transform);
        // In Unity, MeshFilter.mesh gives an instance owned by this object, so filling it leaves
        // the prefab's shared mesh unchanged.
        return wayGo.GetComponent<MeshFilter>().mesh;
    }
    /// <summary>
    /// Normal given to faces whose normal is not computed. Each generation sets it to the radial
    /// direction of the hex centre.
    /// </summary>
    private Vector3 defaultNormal = Vector3.zero;

    /// <summary>
    /// Rebuilds the mesh for the way at coords. When neiHasWay is given, bit i says whether
    /// neighbour i shares a way, and the world lookup is skipped. parentTr and hexModelsTrs are
    /// only used to place end-of-rail models.
    /// </summary>
    public void GenerateProceduralWayMesh(CItem_Way itemWay, Transform parentTr, List<Transform> hexModelsTrs, int2 coords, Mesh mesh, byte? neiHasWay = null) {
        meshPos = GHexes.Pos(coords);

        // The four lists accumulate every AddQuad and AddTri call of this run, so they must be
        // emptied before any geometry is added.
        meshVertices.Clear();
        meshColors.Clear();
        meshTriangles.Clear();
        meshNormals.Clear();

        // wayTypes is a bit mask; these constants select its rail and road bits.
        const uint wayTypeRail = (uint)CItem_WayType.Rail;
        const uint wayTypeRoad = (uint)CItem_WayType.Road;
        bool hasRail = (itemWay.wayTypes & wayTypeRail) != 0;

        // The radial direction from the world centre serves as the flat-road normal.
        defaultNormal = meshPos.normalized;

        // Check neis has same way
        int nbNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis, !hasRail);
        int neiHasWayCount = 0;
        for (int i = 0; i < nbNeis; i++) {
            int2 ncoords = _neis[i];
            if (!neiHasWay.HasValue) {
                // Without a mask, a neighbour counts only if its coordinates are not int2.negative
                // and its content is a CItem_Way that shares a way type with this item.
                _neiHasWay[i] = ncoords != int2.negative && itemWay.HasCommonWayType(SWorld.Inst.GetContent(ncoords) as CItem_Way);
                
            } else {
                // With a mask, bit i stands for neighbour i. For example, 0b000101 marks
                // neighbours 0 and 2.
                _neiHasWay[i] = (neiHasWay & (1 << i)) != 0;
            }
            // The count lets an isolated hex, with no matching neighbour, still get a rail piece
            // below.
            neiHasWayCount += _neiHasWay[i] ? 1 : 0;
        }

        // nei has pos/neg way
        int d, e, f, g, j, k;
        bool neiHasWay_0, neiHasWay_1, neiHasWay_2, neiHasWay_3, neiHasWay_5, neiHasWay_6, neiHasWay_7;
        for (int i = 0; i < nbNeis; i++) {
            // A neighbour flagged Negative gets no rail or road pieces of its own, and the mesh
            // upload below is skipped for it too.
            if (_neis[i].Negative)
                continue;

            neiHasWay_0 = _neiHasWay[i];
            // Neighbours are read at offsets +1, +2, +3 and -3, -2, -1 around i, wrapping by
            // nbNeis. With nbNeis 6 and i 0: d=1, e=2, f=3, k=3, j=4, g=5, so +3 and -3 name the
            // same opposite neighbour. With nbNeis 5 and i 0, f equals j and k equals e.
            d = (i + 1) % nbNeis; neiHasWay_1 = _neiHasWay[d];
            e = (i + 2) % nbNeis; neiHasWay_2 = _neiHasWay[e];
            f = (i + 3) % nbNeis; neiHasWay_3 = _neiHasWay[f];
            k = (i - 3 + nbNeis) % nbNeis; neiHasWay_5 = _neiHasWay[k];
            j = (i - 2 + nbNeis) % nbNeis; neiHasWay_6 = _neiHasWay[j];
            g = (i - 1 + nbNeis) % nbNeis; neiHasWay_7 = _neiHasWay[g];

            // Mesh of rail
            if (hasRail && (neiHasWay_0 || (neiHasWayCount == 0 && i == 0))) {
                // Rail is built from each neighbour i that shares a way. An isolated hex builds
                // from direction 0 instead. A straight piece toward the opposite neighbour f is
                // drawn only for i below P - 1 (0, 1 or 2), so each opposite pair appears once; an
                // isolated hex gets that straight piece too. N_P is the direction used by the
                // upper-half terminal case.
                const int N_P = 4, P = 4;

                // Para la terminal
                if (!GHexes.HasFlag(coords, GHexes.Flag.IsHex6Neighbors) && (coords.y > GWorld.size.y / 2 & neiHasWay_1 && i == N_P && d == N_P + 1 && !_neis[f].Negative
                        || coords.y < GWorld.size.y / 2 & neiHasWay_1 && i == 1 && d == 2 && !_neis[f].Negative)) {
                    AddMeshRail(itemWay, coords, i, d, isTurn: true);
                }

                // Tras meshes
                if (i < P - 1 & neiHasWay_3 || (neiHasWayCount == 0 && i == 0))
                    AddMeshRail(itemWay, coords, i, f, isTurn: false);
                // A way two steps round from i gets a six-step curved piece from i to e. With six
                // neighbours and i 0, that is the curve 0 to 2.
                if (neiHasWay_2) {
                    AddMeshRail(itemWay, coords, i, e, isTurn: true);
                }
                // When there is no way opposite and none two steps either side, the line ends
                // here. A straight piece toward f is drawn, and because parentTr is passed,
                // AddMeshRail also spawns the end model. For an isolated hex at i 0 this runs in
                // addition to the straight piece above.
                if ((!neiHasWay_3 & !neiHasWay_2 & !neiHasWay_6))
                    AddMeshRail(itemWay, coords, i, f, isTurn: false, endRail_parentTr: parentTr, hexModelsTrs: hexModelsTrs);
            }

            // Mesh of road
            if ((itemWay.wayTypes & wayTypeRoad) != 0) {
                (int left, int right) turnType = (5, 5);
                // Each neighbour yields two road wedges, left toward g and right toward d.
                // turnType holds their model numbers. It stays 5 when neither i nor its two
                // adjacent neighbours share a way.
                if (neiHasWay_0) {
                    // Si tengo al frente, decido por los qu estn invertidos (4-3 o 3-4)
                    turnType.left = (neiHasWay_6 | neiHasWay_7 ? 1 : 0);
                    // With a way toward i, each side is 1 when either of its two neighbours on
                    // that side has a way, and 0 otherwise. For example, ways at i and i+2 only
                    // give left 0, right 1.
                    turnType.right = (neiHasWay_1 | neiHasWay_2 ? 1 : 0);

                    // Para la gasolinera
                    if (itemWay is not CItem_WayStop && nbNeis == 6) {
                        // si tengo de frente y los de la derecha estn separados entonces mi derecha pasa a ser la izquierda
                        if (!neiHasWay_1 && !neiHasWay_2 && !neiHasWay_3 & neiHasWay_6)
                            turnType = (7, 6);
                        // For a non-stop hex with six neighbours and a way at i, one pattern picks
                        // 7 and 6 instead, on mirrored sides: the three neighbours on one side are
                        // empty and there is a way two steps round on the other. The two patterns
                        // cannot both hold, since one needs a way at -2 and the other needs none.
                        if (!neiHasWay_7 && !neiHasWay_6 && !neiHasWay_5 & neiHasWay_2)
                            turnType = (6, 7);
                    }

                } else {
                    //Si no tengo al frente, decido por los que estn juntos (2-2 o 4-3 o 3-4)
                    if (neiHasWay_1 & neiHasWay_7)
                        turnType = (2, 2);

                    // Without a way at i, the adjacent sides decide. Both adjacent gives 2 on each
                    // side (set just above). Only the left gives 4 on the left and 3 on the right;
                    // only the right gives the mirror.
                    if (!neiHasWay_1 & neiHasWay_7)
                        turnType = (4, 3);

                    if (neiHasWay_1 && !neiHasWay_7)
                        turnType = (3, 4);

                    // Hexgono
                    if (itemWay is not CItem_WayStop && nbNeis == 6) {
                        // si tengo de frente no pongo mesh
                        if (
                            (neiHasWay_1 && !neiHasWay_7 && !neiHasWay_6 && neiHasWay_5)
                            || (neiHasWay_7 && !neiHasWay_1 && !neiHasWay_2 && neiHasWay_3)
                            || (!neiHasWay_7 && neiHasWay_6 && !neiHasWay_1 && neiHasWay_2)
                        ) {
                            // (-1,-1) matches no model branch in AddMeshRoad, so both wedges for
                            // this i stay empty. The (8,8) case below needs ways at both adjacent
                            // neighbours, which none of these patterns allow, so the two never
                            // overlap.
                            turnType = (-1, -1);
                        }

                        // y si tengo al frente y mi derecha o izquierda hay libre entonce pongo el de la otra
                        if (itemWay is not CItem_WayStop && neiHasWay_1 && !neiHasWay_2 && !neiHasWay_3 && !neiHasWay_6 && neiHasWay_7)
                            turnType = (8, 8);
                    }
                }

                // AddMeshRoad a la derecha y a la izquierda
                if (_neis[d].Positive) {
                    // Right wedge, between i and the next neighbour. It is skipped when that
                    // neighbour's coordinates are not Positive.
                    AddMeshRoad(itemWay, coords, turnType.right, i, d);
                }
                if (_neis[g].Positive) {
                    // Left wedge, with revert true. Here dir1 lies on the other side of dir0, so
                    // the same vertex layout comes out mirrored and its winding must be flipped.
                    AddMeshRoad(itemWay, coords, turnType.left, i, g, revert: true);
                }
            }

            // The mesh is rewritten from the cumulative lists on each processed neighbour, so
            // after the last one it holds every piece.
            mesh.SetVertices(meshVertices);
            mesh.SetColors(meshColors);
            mesh.SetTriangles(meshTriangles, 0);
            // A road-only mesh keeps the normals collected by AddQuad and AddTri. When rail is
            // present, all normals are recalculated, road ones included.
            if (!hasRail) {
                mesh.SetNormals(meshNormals);
            } else {
                mesh.RecalculateNormals();
            }
            // Bounds must follow the new vertices, or Unity may cull the mesh using stale bounds.
            mesh.RecalculateBounds();
        }
    }

    /// <summary>
    /// Appends four fresh vertices copied from v, so later reuse of v slots does not disturb
    /// emitted faces. Reading i0 i1 / i2 i3 as two rows, the triangles are (i0,i3,i1) and
    /// (i0,i2,i3). triangleSideReversed swaps i1 and i2 in storage, giving (i0,i3,i2) and
    /// (i0,i1,i3), the opposite winding.
    /// </summary>
    private void AddQuad(int i0, int i1, int i2, int i3, CColor color, bool calculateNormal = false) {
        // A computed normal is the cross product of the i0-to-i1 and i0-to-i2 edges, negated
        // unless reversed, so it follows the winding flip. Without calculateNormal, the radial
        // defaultNormal is used.
        Vector3 normal = calculateNormal ? Vector3.Cross(v[i1] - v[i0], v[i2] - v[i0]).normalized * (triangleSideReversed ? 1 : -1) : defaultNormal;
        // L is the index of the first new vertex, so the triangle indices point into this quad
        // only.
        int L = meshVertices.Count;
        meshVertices.Add(v[i0]);
        meshVertices.Add(v[triangleSideReversed ? i2 : i1]);
        meshVertices.Add(v[triangleSideReversed ? i1 : i2]);
        meshVertices.Add(v[i3]);
        for (int i = 0; i < 4; i++) {
            meshColors.Add(color.ColorLinear);
            meshNormals.Add(normal);
        }
        meshTriangles.Add(L + 0);
        meshTriangles.Add(L + 3);
        meshTriangles.Add(L + 1);
        meshTriangles.Add(L + 0);
        meshTriangles.Add(L + 2);
        meshTriangles.Add(L + 3);
    }

    /// <summary>
    /// Appends three fresh vertices. Unreversed, they are stored and wound i0, i2, i1; reversed,
    /// i0, i1, i2. The normal follows the same rule as in AddQuad.
    /// </summary>
    private void AddTri(int i0, int i1, int i2, CColor color, bool calculateNormal = false) {
        Vector3 normal = calculateNormal ? Vector3.Cross(v[i1] - v[i0], v[i2] - v[i0]).normalized * (triangleSideReversed ? 1 : -1) : defaultNormal;
        int L = meshVertices.Count;
        meshVertices.Add(v[i0]);
        meshVertices.Add(v[triangleSideReversed ? i1 : i2]);
        meshVertices.Add(v[triangleSideReversed ? i2 : i1]);
        for (int i = 0; i < 3; i++) {
            meshColors.Add(color.ColorLinear);
            meshNormals.Add(normal);
            meshTriangles.Add(L + i);
        }
    }

    /// <summary>
    /// Debug drawing only. It adds meshPos to turn local points back into world space and keeps the
    /// line for 1000 seconds, green unless another colour is given.
    /// </summary>
    private void DrawLine(Vector3 p0, Vector3 p1, Color color = default) {
        Debug.DrawLine(meshPos + p0, meshPos + p1, color != default ? color : Color.green, 1000);
    }

    //============================================================

    private void AddMeshRoad(CItem_Way itemWay, int2 coords, int model, int dir0, int dir1, bool revert = false) {
        // Emits one road wedge for this hex: the triangle between the hex centre, the edge
        // midpoint toward dir0 and the point averaged from this hex and both neighbours, laid out
        // by model. revert is stored first because every AddQuad and AddTri below reads it.
        triangleSideReversed = revert;

        // ( ) nei
        //  /
        // ( )
        //  \
        // (c) current

        // - Calcular coordenadas y alturas para los tres hexgonos - //

        float h_road = (0.003f);
        // Radial up vectors of the three hexes; each point is its up vector scaled by a height.
        Vector3 coorU = GHexes.upVector[coords.x, coords.y];
        Vector3 neiU0 = GHexes.upVector[_neis[dir0].x, _neis[dir0].y];
        Vector3 neiU1 = GHexes.upVector[_neis[dir1].x, _neis[dir1].y];
        // Heights are measured from the world centre: radius, plus hex altitude, plus a 0.003 road
        // lift.
        float alt0 = GWorld.worldRadius + GHexes.altitude[coords.x, coords.y] + h_road;
        float alt1 = GWorld.worldRadius + GHexes.altitude[_neis[dir0].x, _neis[dir0].y] + h_road;
        float alt2 = GWorld.worldRadius + GHexes.altitude[_neis[dir1].x, _neis[dir1].y] + h_road;

        // Bridge heights for the three hexes. A value above 0 means a bridge at that hex and
        // triggers the raised-corner rules below.
        float bridgeAlt0 = itemWay.ComputeBridgeHeight(coords);
        float bridgeAlt1 = itemWay.ComputeBridgeHeight(_neis[dir0]);
        float bridgeAlt2 = itemWay.ComputeBridgeHeight(_neis[dir1]);

        float H0 = alt0 + bridgeAlt0;
        float H1, H2, H3;
        // A neighbour with a way contributes its own road height. A side without one falls back to
        // ground, unless a bridge is involved; then it is raised to at least the bridge height or
        // the mean of the bridge ends. Example: altitude 10 everywhere, bridge 0.4 here and 0 at
        // dir0 (which has a way), no way at dir1. Then H0 = 10.4, H1 = H2 = 10, and H3 = max(10.2,
        // 10) = 10.2.
        if (_neiHasWay[dir0]) {
            H1 = H2 = alt1 + bridgeAlt1;
            if (_neiHasWay[dir1]) {
                H3 = alt2 + bridgeAlt2;
            } else {
                H3 = (bridgeAlt0 > 0 || bridgeAlt1 > 0) ? Mathf.Max((H0 + H1) / 2, alt2) : alt2;
            }
        } else {
            H1 = (bridgeAlt0 > 0) ? Mathf.Max(H0, alt1) : alt1;
            if (_neiHasWay[dir1]) {
                H3 = alt2 + bridgeAlt2;
                H2 = (bridgeAlt0 > 0 || bridgeAlt2 > 0) ? Mathf.Max((H0 + H3) / 2, alt1) : alt1;
            } else {
                H3 = (bridgeAlt0 > 0) ? Mathf.Max(H0, alt2) : alt2;
                H2 = H1;
            }
        }

        // ( )
        //  \
        // (c) current

        Vector3 c = (coorU * H0) - meshPos;
        // c_0 is the midpoint between this centre and the dir0 neighbour; c_1 is the mean of the
        // three centres. All points are relative to meshPos, where the mesh sits.
        Vector3 c_0 = (coorU * H0 + neiU0 * H1) / 2.0f - meshPos;
        Vector3 c_1 = (coorU * H0 + neiU0 * H2 + neiU1 * H3) / 3.0f - meshPos;
        Vector3 c_c1 = (c_1 - c);
        Vector3 c_c0 = (c_0 - c);
        Vector3 c_0c1 = (c_1 - c_0);
        // True for a bridge here, or at a neighbour that actually shares the way (&& binds tighter
        // than ||). It turns the outer strip white and adds the skirt faces and pillars.
        bool hasOneBridge = bridgeAlt0 > 0 || _neiHasWay[dir0] && bridgeAlt1 > 0 || _neiHasWay[dir1]&& bridgeAlt2 > 0;

        CColor color = hasOneBridge ? GWays.colorWhite : GWays.colorRoad;

        // - Crear los triangulos - //
        CItem_WayStop wayStop = itemWay as CItem_WayStop;
        // Stops use their own layout for every model; other items choose by model below. v is
        // scratch: AddQuad and AddTri copy the values at call time, so slots can be overwritten
        // afterwards, as the stop marking does with v[0..2].
        if (wayStop != null) {
            v[0] = c;                                                                       // start right
            v[1] = c + c_c1 * 0.6581793f;                                                   // len middle
            v[2] = c + c_c1 * 0.6841601f;                                                   // end right
            // Models 0 and 1 (a way at dir0) draw road, yellow and outer bands across the wedge.
            // Any other model gets a shorter layout with road and a yellow band only.
            if (model == 0 || model == 1) {
                v[4] = c_0;                                                                 // start left
                v[5] = c_0 + (0.39f) * c_0c1;                                               // len middle
                v[6] = c_0 + (0.43f) * c_0c1;                                               // end left
                v[7] = c_0 + (0.52f) * c_0c1;                                               // end left
                v[9] = c + (0.715f) * c_c0 + (0.42f) * c_0c1;                               // len middle
                v[10] = c + (0.8f) * c_c0 + (0.39f) * c_0c1;                                // start right
                v[11] = c + (0.74f) * c_c0 + (0.455f) * c_0c1;                              // start right
                v[12] = c + (0.8f) * c_c0 + (0.43f) * c_0c1;                                // end right
                v[13] = c + (0.725f) * c_c0 + (0.52f) * c_0c1;                              // end right

                AddTri(0, 9, 1, color: GWays.colorRoad);
                AddQuad(0, 4, 9, 10, color: GWays.colorRoad);                               // Add poly first part
                AddTri(4, 5, 10, color: GWays.colorRoad);

                AddQuad(1, 9, 2, 13, color: GWays.colorRoadYellow);                         // Add poly second part
                AddTri(9, 11, 13, color: GWays.colorRoadYellow);
                AddQuad(9, 10, 11, 12, color: GWays.colorRoadYellow);
                AddQuad(10, 5, 12, 6, color: GWays.colorRoadYellow);

                AddTri(11, 12, 13, color: color);                                           // Add poly third part
                AddQuad(12, 6, 13, 7, color: color);
                if (hasOneBridge) {
                    // Skirt: the outer edge repeated 2/100 down along the hex up vector. These
                    // faces do not face along the radial direction, so their normals are computed.
                    v[3] = v[2] - coorU * (2f / 100f);
                    v[8] = v[7] - coorU * (2f / 100f);
                    v[14] = v[13] - coorU * (2f / 100f);
                    AddQuad(2, 13, 3, 14, color: GWays.colorWhite, calculateNormal: true);  // Add poly first part
                    AddQuad(13, 7, 14, 8, color: GWays.colorWhite, calculateNormal: true);  // Add poly second part
                }

            } else {
                v[4] = c + (0.7341036f) * c_c0 + (0.3406987f) * c_0c1;                      // len middle
                v[5] = c + (0.7630814f) * c_c0 + (0.3541473f) * c_0c1;                      // end right
                v[7] = c + (0.76f) * c_c0;                                                  // start left
                v[8] = c + (0.79f) * c_c0;                                                  // end left

                AddTri(0, 4, 1, color: GWays.colorRoad);
                AddTri(0, 7, 4, color: GWays.colorRoad);
                AddQuad(7, 8, 4, 5, color: GWays.colorRoadYellow);
                AddQuad(4, 5, 1, 2, color: GWays.colorRoadYellow);
                if (hasOneBridge) {
                    v[3] = v[2] - coorU * (2f / 100f);
                    v[6] = v[5] - coorU * (2f / 100f);
                    v[9] = v[8] - coorU * (2f / 100f);
                    AddQuad(8, 9, 5, 6, color: GWays.colorWhite, calculateNormal: true);        // Add poly first part
                    AddQuad(5, 6, 2, 3, color: GWays.colorWhite, calculateNormal: true);        // Add poly second part
                }
            }

            // A white triangle 0.002 above the surface marks the stop. Its place along c_c1
            // differs when this hex is the stop's origin.
            if (wayStop.IsOrigin(coords)) {
                v[0] = c + coorU * 0.002f + c_c1 * 0.35f;                                   // start right
                v[1] = c + coorU * 0.002f + c_c1 * 0.55f;                                   // len middle
                v[2] = c + coorU * 0.002f + c_c1 * 0.65f - c_0c1 * 0.2f;                    // end right condition
            } else {
                v[0] = c + coorU * 0.002f + c_c1 * 0.25f;                                   // start right
                v[1] = c + coorU * 0.002f + c_c1 * 0.45f;                                   // len middle
                v[2] = c + coorU * 0.002f + c_c1 * 0.25f - c_0c1 * 0.2f;                    // end right condition
            }

            AddTri(0, 2, 1, color: GWays.colorWhite);


        } else if (model == 0) {
            // Model 0: a dash along the c-to-c_0 line over its middle third, shifted 0.03 toward
            // c_1. Then road runs to 0.39 of the way toward the c_1 side, yellow to 0.43 and the
            // outer strip to 0.52.
            v[0] = c;                                                                   // start right
            v[1] = c + 0.3333333f * c_c0;                                               // len middle
            v[2] = c + 0.6666667f * c_c0;                                               // start left
            v[3] = c_0;
            v[4] = v[1] + c_0c1 * 0.03f;                                                // len middle
            v[5] = v[2] + c_0c1 * 0.03f;                                                // end left

            AddTri(0, 1, 4, color: GWays.colorRoad);
            AddQuad(1, 2, 4, 5, color: GWays.colorWhite);

            v[6] = c + (0.39f) * c_c1;
            v[7] = c_0 + (0.39f) * c_0c1;

            AddTri(0, 4, 6, color: GWays.colorRoad);
            AddQuad(4, 5, 6, 7, color: GWays.colorRoad);
            AddQuad(2, 3, 5, 7, color: GWays.colorRoad);

            v[8] = c + (0.43f) * c_c1;
            v[9] = c_0 + (0.43f) * c_0c1;
            AddQuad(6, 7, 8, 9, color: GWays.colorRoadYellow);

            v[10] = c + (0.52f) * c_c1;
            v[11] = c_0 + (0.52f) * c_0c1;
            AddQuad(8, 9, 10, 11, color);
            if (hasOneBridge) {
                v[12] = v[10] - coorU * (2f / 100f);
                v[13] = v[11] - coorU * (2f / 100f);
                AddQuad(10, 11, 12, 13, color: GWays.colorWhite, calculateNormal: true);
            }

        } else if (model == 1 || model == 7) {
            // Models 1 and 7 share the c_0 side bands at 0.39, 0.43 and 0.52 but end on c_c1 at
            // other fractions. Model 1 keeps model 0's centre-line dash; model 7 shifts its inner
            // points off c and fills the centre separately.
            if (model == 1) {
                v[0] = c;                                                               // start right
                v[1] = c + (0.3333333f) * c_c0;                                         // len middle
                v[2] = c + (0.6666667f) * c_c0;                                         // start left
                v[4] = v[1] + c_0c1 * 0.03f;                                             // len middle
                v[5] = v[2] + c_0c1 * 0.03f;                                             // end left
            } else {
                v[0] = c + (0.0429396f) * c_c1;                                         // start right
                v[1] = c + (0.4016798f) * c_c0 + (0.1527314f) * c_0c1;                  // len middle
                v[2] = c + (0.6962249f) * c_c0 + (0.0160325f) * c_0c1;                  // start left
                v[4] = c + (0.4135277f) * c_c0 + (0.2091129f) * c_0c1;                  // end right
                v[5] = c + (0.7022402f) * c_c0 + (0.0751210f) * c_0c1;                  // end left
            }
            v[3] = c_0;

            AddTri(0, 1, 4, color: GWays.colorRoad);
            AddQuad(1, 2, 4, 5, color: GWays.colorWhite);
            AddTri(2, 3, 5, color: GWays.colorRoad);

            v[8] = c_0 + (0.39f) * c_0c1;
            v[11] = c_0 + (0.43f) * c_0c1;
            v[14] = c_0 + (0.52f) * c_0c1;

            v[6] = c + (0.52377f) * c_c1;
            v[9] = c + (0.55067f) * c_c1;
            v[12] = c + (0.61253f) * c_c1;

            v[7] = c + (0.73833f) * c_c0 + (0.42965f) * c_0c1;
            v[10] = c + (0.74234f) * c_c0 + (0.46904f) * c_0c1;
            v[13] = c + (0.75137f) * c_c0 + (0.55768f) * c_0c1;

            AddTri(0, 4, 6, color: GWays.colorRoad);
            AddQuad(4, 5, 6, 7, color: GWays.colorRoad);
            AddQuad(5, 3, 7, 8, color: GWays.colorRoad);

            AddQuad(6, 7, 9, 10, color: GWays.colorRoadYellow);
            AddQuad(7, 8, 10, 11, color: GWays.colorRoadYellow);

            AddQuad(9, 10, 12, 13, color: color);
            AddQuad(10, 11, 13, 14, color: color);
            if (hasOneBridge) {
                v[17] = v[14] - coorU * (2f / 100f);
                v[15] = v[12] - coorU * (2f / 100f);
                v[16] = v[13] - coorU * (2f / 100f);
                AddQuad(12, 13, 15, 16, color: GWays.colorWhite, calculateNormal: true);
                AddQuad(13, 14, 16, 17, color: GWays.colorWhite, calculateNormal: true);
            }

            // Model 7 closes the area around c with a road triangle, a thin yellow strip and road
            // fill, joining the shifted inner points back to the centre.
            if (model == 7) {
                v[18] = c;
                v[19] = c + (0.0399826f) * c_c0;
                v[20] = c + (0.0885725f) * c_c0;
                v[21] = c + (0.0197213f) * c_c1;

                AddTri(18, 19, 21, color: GWays.colorRoad);
                AddQuad(19, 20, 21, 0, color: GWays.colorRoadYellow);
                AddQuad(20, 3, 0, 2, color: GWays.colorRoad);
                AddTri(0, 2, 1, color: GWays.colorRoad);
            }

        } else if (model == 2 || model == 8) {
            // c_00 is a helper point, used only to place the middle vertices of models 2 and 8.
            Vector3 c_00 = (c_0 + (3f) * c_0c1 + c) / 2.0f;
            Vector3 c_0c00 = (c_00 - c);
            Vector3 c_00c1 = (c_1 - c_00);

            v[0] = c;                                                                   // start right
            v[1] = c + (0.49311f) * c_c0;                                               // len middle
            v[2] = c + (0.48641f) * c_0c00 + (0.5474f) * c_00c1;                        // start left
            v[3] = c + (0.52377f) * c_c1;

            // Model 2 fills the centre with two road triangles. Model 8 adds a thin yellow strip
            // close to c instead.
            if (model == 2) {
                AddTri(0, 1, 2, color: GWays.colorRoad);
                AddTri(0, 2, 3, color: GWays.colorRoad);
            } else {
                v[13] = c + (0.0196886f) * c_c0;
                v[14] = c + (0.0427826f) * c_c0;
                v[15] = c + (0.0197213f) * c_c1;
                v[16] = c + (0.0429396f) * c_c1;

                AddTri(0, 13, 15, color: GWays.colorRoad);
                AddQuad(13, 14, 15, 16, color: GWays.colorRoadYellow);
                AddQuad(14, 1, 16, 2, color: GWays.colorRoad);
                AddTri(16, 2, 3, color: GWays.colorRoad);
            }

            v[4] = c + (0.5162f) * c_c0;                                                // len middle
            v[5] = c + (0.49251f) * c_0c00 + (0.58498f) * c_00c1;                       // end left
            v[6] = c + (0.55067f) * c_c1;                                               // end left

            AddQuad(1, 4, 2, 5, color: GWays.colorRoadYellow);
            AddQuad(2, 5, 3, 6, color: GWays.colorRoadYellow);

            v[7] = c + (0.56817f) * c_c0;                                               // len middle
            v[8] = c + (0.51028f) * c_0c00 + (0.66956f) * c_00c1;                       // start left
            v[9] = c + (0.61253f) * c_c1;                                               // end left

            AddQuad(4, 7, 5, 8, color: color);
            AddQuad(5, 8, 6, 9, color: color);
            if (hasOneBridge) {
                v[10] = v[7] - coorU * (2f / 100f);
                v[11] = v[8] - coorU * (2f / 100f);
                v[12] = v[9] - coorU * (2f / 100f);
                AddQuad(7, 10, 8, 11, color: GWays.colorWhite, calculateNormal: true);
                AddQuad(8, 11, 9, 12, color: GWays.colorWhite, calculateNormal: true);
            }

        } else if (model == 3 || model == 4) {
            // Models 3 and 4 are the same fan from c. On c_c1, model 3 uses exactly half of model
            // 4's fractions (0.195, 0.215, 0.26 against 0.39, 0.43, 0.52).
            v[0] = c;                                                                 // start right
            v[1] = c + (0.26f) * c_c0;                                                // len middle
            v[2] = c + (0.28666f) * c_c0;                                             // end right
            v[3] = c + (0.34666f) * c_c0;                                             // end right
            v[5] = c + ((model == 3) ? 0.195f : 0.39f) * c_c1;                        // len middle
            v[6] = c + ((model == 3) ? 0.215f : 0.43f) * c_c1;                        // end right
            v[7] = c + ((model == 3) ? 0.260f : 0.52f) * c_c1;                        // end right

            AddTri(0, 1, 5, color: GWays.colorRoad);                                    // Add poly first part
            AddQuad(1, 2, 5, 6, color: GWays.colorRoadYellow);
            AddQuad(2, 3, 6, 7, color);
            if (hasOneBridge) {
                v[4] = v[3] - coorU * (2f / 100f);
                v[8] = v[7] - coorU * (2f / 100f);
                AddQuad(3, 4, 7, 8, color: GWays.colorWhite, calculateNormal: true);
            }

        } else if (model == 5) {
            // Model 5: the same three bands as model 3, bent through a middle row between c_c0 and
            // c_0c1 before reaching c_c1.
            v[0] = c;                                                                   // start right
            v[1] = c + (0.2251666f) * c_c0;                                             // len middle
            v[2] = c + (0.2482606f) * c_c0;                                             // end right
            v[3] = c + (0.3002221f) * c_c0;                                             // end right
            v[5] = c + (0.2174942f) * c_c0 + (0.1009394f) * c_0c1;                      // len middle
            v[6] = c + (0.2398013f) * c_c0 + (0.1112922f) * c_0c1;                      // end right
            v[7] = c + (0.2899923f) * c_c0 + (0.1345859f) * c_0c1;                      // end right
            v[9] = c + (0.195f) * c_c1;                                                 // end right
            v[10] = c + (0.215f) * c_c1;                                                // end right
            v[11] = c + (0.260f) * c_c1;                                                // end right

            AddTri(0, 1, 5, color: GWays.colorRoad);                                    // Add poly first part
            AddTri(0, 5, 9, color: GWays.colorRoad);

            AddQuad(1, 2, 5, 6, color: GWays.colorRoadYellow);
            AddQuad(5, 6, 9, 10, color: GWays.colorRoadYellow);
            AddQuad(2, 3, 6, 7, color);
            AddQuad(6, 7, 10, 11, color);
            if (hasOneBridge) {
                v[4] = v[3] - coorU * (2f / 100f);
                v[8] = v[7] - coorU * (2f / 100f);
                v[12] = v[11] - coorU * (2f / 100f);
                AddQuad(3, 4, 7, 8, color: GWays.colorWhite, calculateNormal: true);
                AddQuad(7, 8, 11, 12, color: GWays.colorWhite, calculateNormal: true);
            }

        } else if (model == 6) {
            // Model 6 starts its bands at the edge midpoint c_0 and bends them through two
            // interior rows back to the centre c.
            v[0] = c_0;                                                                 // start left
            v[1] = c_0 + (0.39f) * c_0c1;                                               // len middle
            v[2] = c_0 + (0.43f) * c_0c1;                                               // end left
            v[3] = c_0 + (0.52f) * c_0c1;                                               // end left

            v[5] = c + (0.6601328f) * c_c0 + (0.3384983f) * c_0c1;                      // len middle
            v[6] = c + (0.6561225f) * c_c0 + (0.3778906f) * c_0c1;                      // end right
            v[7] = c + (0.6470995f) * c_c0 + (0.4665233f) * c_0c1;                      // end right

            v[9] = c + (0.3305922f) * c_c0 + (0.1855580f) * c_0c1;                      // start right
            v[10] = c + (0.3226936f) * c_c0 + (0.2231457f) * c_0c1;                     // start right
            v[11] = c + (0.3049217f) * c_c0 + (0.3077180f) * c_0c1;                     // start right
            v[13] = c + (0.0885725f) * c_c0;
            v[14] = c + (0.0399826f) * c_c0;
            v[15] = c;
            v[16] = c - (0.0161365f) * c_c0 + (0.0484094f) * c_0c1;

            AddTri(0, 1, 5, color: GWays.colorRoad);                                    // Add poly first part
            AddQuad(13, 0, 9, 5, color: GWays.colorRoad);                               // Add poly first part

            AddQuad(1, 2, 5, 6, color: GWays.colorRoadYellow);                          // Add poly second part
            AddQuad(5, 6, 9, 10, color: GWays.colorRoadYellow);                         // Add poly second part
            AddQuad(9, 10, 13, 14, color: GWays.colorRoadYellow);                       // Add poly third part

            AddQuad(2, 3, 6, 7, color);                                                 // Add poly fourth part
            AddQuad(6, 7, 10, 11, color);                                               // Add poly fifth part
            AddTri(14, 10, 15, color);                                                  // Add poly sixth part
            AddQuad(10, 11, 15, 16, color);                                             // Add poly seventh part
            if (hasOneBridge) {
                v[4] = v[3] - coorU * (2f / 100f);
                v[8] = v[7] - coorU * (2f / 100f);
                v[12] = v[11] - coorU * (2f / 100f);
                v[17] = v[16] - coorU * (2f / 100f);
                AddQuad(3, 4, 7, 8, color: GWays.colorWhite, calculateNormal: true);
                AddQuad(7, 8, 11, 12, color: GWays.colorWhite, calculateNormal: true);
                AddQuad(11, 12, 16, 17, color: GWays.colorWhite, calculateNormal: true);
            }

        }

        // - Next models -
        if (hasOneBridge) {
            // Pillar under the wedge: a square 0.2 of c_0c1 by 0.2 of c_c0, starting 2/100 below
            // the outer band end at 0.52 and extruded 0.5 down along coorU. The loop adds its four
            // sides, wrapping 3 to 0; the top and bottom stay open.
            if (model == 0 || model == 1 || model == 6 || model == 7) {
                v[0] = c_0 + (0.52f) * c_0c1 + ((0f) * (20f / 100f)) * c_c0 - (2f / 100f) * coorU;
                v[1] = v[0] - (20f / 100f) * c_0c1;
                v[2] = v[1] - (20f / 100f) * c_c0;
                v[3] = v[0] - (20f / 100f) * c_c0;

                for (int i = 0; i < 4; i++) {
                    v[4 + i] = v[i] - coorU * 0.5f;
                }

                for (int i = 0; i < 4; i++) {
                    AddQuad(i, (i + 1) % 4, 4 + i, 4 + (i + 1) % 4, color: GWays.colorWhite, calculateNormal: true);
                }
            }
        }
        // Stops on a bridge get one more pillar near 0.77 of c_c0, 0.4 of c_0c1 wide. It is added
        // only on right wedges (revert false) and for models above 1.
        if (hasOneBridge && wayStop != null && model > 1 && !revert) {
            v[0] = c + (0.77f) * c_c0 + (20f / 100f) * c_0c1 - (2f / 100f) * coorU;
            v[1] = v[0] - (20f / 100f) * c_0c1 * 2f;
            v[2] = v[1] - (20f / 100f) * c_c0;
            v[3] = v[0] - (20f / 100f) * c_c0;

            for (int i = 0; i < 4; i++) {
                v[4 + i] = v[i] - coorU * 0.5f;
            }

            for (int i = 0; i < 4; i++) {
                AddQuad(i, (i + 1) % 4, 4 + i, 4 + (i + 1) % 4, color: GWays.colorWhite, calculateNormal: true);
            }
        }
    }

    /// <summary>
    /// Emits one rail section: it curves from the edge toward dirA, through the hex centre, to the
    /// edge toward dirB, with two rails and sleeper blocks. When endRail_parentTr is given, it also
    /// spawns the end model. It always returns null.
    /// </summary>
    private GameObject AddMeshRail(CItem_Way itemWay, int2 coords, int dirA, int dirB, bool isTurn, Transform endRail_parentTr = null, List<Transform> hexModelsTrs = null) {
        bool addMeshEndRail = endRail_parentTr != null;
        Vector3 pos0 = SWorld.Inst.GetPosAbove(coords, itemWay.ComputeBridgeHeight(coords));
        Vector3 pos1 = SWorld.Inst.GetPosAbove(_neis[dirA], itemWay.ComputeBridgeHeight(_neis[dirA]));
        // A missing dirB neighbour, or a zero position, is replaced by mirroring pos1 through
        // pos0. That puts all points on one line, so the section comes out straight.
        Vector3 pos2 = _neis[dirB].Positive ?  SWorld.Inst.GetPosAbove(_neis[dirB], itemWay.ComputeBridgeHeight(_neis[dirB])) : (pos0 + (pos0 - pos1));
        if (pos2 == Vector3.zero) pos2 = pos0 + (pos0 - pos1);

        // Crear meshes basandose en curvas
        Vector3 c = pos0 - meshPos;
        // p0 sits halfway to dirA and faces into this hex; p1 sits halfway to dirB and faces out.
        // The hex centre c is the control point between them.
        Point p0 = new Point(worldPos: (pos0 + pos1) / 2f, pos0 - pos1, meshPos);
        Point p1 = new Point(worldPos: (pos0 + pos2) / 2f, pos2 - pos0, meshPos);

        // Must be reset here, since a preceding left road wedge may have left it true, which would
        // flip the rail faces.
        triangleSideReversed = false;

        float railOffset = 0.12f;
        // A turn uses 6 steps and a straight 2. Steps 0 to nbSteps inclusive give 7 or 3
        // cross-sections, each stored in v at 16 slots per step, so the largest index is 6*16+15 =
        // 111.
        int nbSteps = isTurn ? (6) : (2);
        for (int k = 0; k <= nbSteps; k++) {
            Point cp = new Point(p0, p1, c, (float)k / (float)nbSteps);

            AddMeshRail_Part(cp, k, railOffset, addMeshEndRail && k == (nbSteps > 3 ? 5 : 1));

            // Sleeper blocks go at the middle step, 3 or 1. They write v[0..7], the first rail's
            // step-0 profile, which has already been joined at k 1 by then.
            if (k == nbSteps / 2) {
                AddMeshRail_Concrete(cp, railOffset);
            }
        }

        if (addMeshEndRail) {
            // Orients the end model along p1's forward and up vectors; p1 + meshPos turns its
            // local position back into world space. Assigning parent after Instantiate keeps the
            // world pose.
            Quaternion rot = Quaternion.LookRotation(p1.ft, p1.up);

            GameObject wayGo = Instantiate(itemWay.modelsAlt.GetAt(0), p1 + meshPos, rot);
            wayGo.transform.parent = endRail_parentTr;
            hexModelsTrs.Add(wayGo.transform);
        }
        return null;
    }

    /// <summary>
    /// Frame on a rail curve: a local position plus forward, up and right vectors, where r =
    /// forward × up.
    /// </summary>
    struct Point {
        public Vector3 pos;
        public Vector3 up;
        public Vector3 r;
        public Vector3 ft;
        /// <summary>
        /// up is the radial direction of the world position, so it is taken before origin is
        /// subtracted.
        /// </summary>
        public Point(Vector3 worldPos, Vector3 ft_, Vector3 origin) {
            this.up = worldPos.normalized;
            this.ft = ft_.normalized;
            this.r = Vector3.Cross(ft, up);
            this.pos = worldPos - origin;
        }
        /// <summary>
        /// Point at t on the curve SMisc.Bezier gives from a via control to b. The frame vectors
        /// are blended linearly and renormalised, so they turn smoothly from a's directions to b's.
        /// </summary>
        public Point(Point a, Point b, Vector3 control, float t) : this() {
            pos = SMisc.Bezier(a, control, b, t);
            r = Vector3.Lerp(a.r, b.r, t).normalized;
            up = Vector3.Lerp(a.up, b.up, t).normalized;
            ft = Vector3.Lerp(a.ft, b.ft, t).normalized;
        }

        /// <summary>
        /// Lets a Point stand where a Vector3 is expected, giving its local position.
        /// </summary>
        public static implicit operator Vector3(Point p) {
            return p.pos;
        }

        /// <summary>
        /// Debug arrows 1/5 long, kept for 1000 seconds: forward cyan, up green, right red.
        /// </summary>
        public void Draw(Vector3 origin) {
            SDebug.DrawArrow(origin + pos, origin + pos + ft / 5f, Color.cyan, duration: 1000);
            SDebug.DrawArrow(origin + pos, origin + pos + up / 5f, Color.green, duration: 1000);
            SDebug.DrawArrow(origin + pos, origin + pos + r / 5f, Color.red, duration: 1000);
        }
    }

    /// <summary>
    /// For each of the two rails, builds an eight-point profile at step k. From step 1 on, it joins
    /// that profile to the previous step's and fills its cross-section.
    /// </summary>
    private void AddMeshRail_Part(Point c, int k, float railOffset, bool addMeshEndRail) {

        for (int j = 0; j < 2; j++) {                   // Para sus dos rales 
            // Slots are 16 per step and 8 per rail. For example, k 2 and j 1 give 40, and the
            // previous profile sits at 24.
            int meshVertices_index = k * (8 * 2) + (j * 8);
            int meshVertices_index_minus_1 = (k - 1) * (8 * 2) + (j * 8);

            // Profile in (r, up): (0,0) (0,0.04) (0.02,0.04) (0.02,0.08) (0.04,0.08) (0.04,0.04)
            // (0.06,0.04) (0.06,0). It starts 0.03 before ±railOffset, so each rail is centred at
            // -0.12 or +0.12 along r.
            v[meshVertices_index + 0] = (Vector3)c + c.r * ((railOffset) * (j == 0 ? -1 : 1) - 0.03f);
            v[meshVertices_index + 1] = v[meshVertices_index + 0] + c.up * 0.04f;
            v[meshVertices_index + 2] = v[meshVertices_index + 1] + c.r * 0.02f;
            v[meshVertices_index + 3] = v[meshVertices_index + 2] + c.up * 0.04f;
            v[meshVertices_index + 4] = v[meshVertices_index + 3] + c.r * 0.02f;
            v[meshVertices_index + 5] = v[meshVertices_index + 4] - c.up * 0.04f;
            v[meshVertices_index + 6] = v[meshVertices_index + 5] + c.r * 0.02f;
            v[meshVertices_index + 7] = v[meshVertices_index + 6] - c.up * 0.04f;

            // Seven side quads, one per profile edge, between this step and the previous one. Main
            // and side colours alternate, and the top edge uses the up colour.
            if (k > 0) {
                AddQuad(meshVertices_index + 0, meshVertices_index + 1, meshVertices_index_minus_1 + 0, meshVertices_index_minus_1 + 1, color: GWays.colorRailMain);                 // Add poly first part
                AddQuad(meshVertices_index + 1, meshVertices_index + 2, meshVertices_index_minus_1 + 1, meshVertices_index_minus_1 + 2, color: GWays.colorRailSide);                 // Add poly first part
                AddQuad(meshVertices_index + 2, meshVertices_index + 3, meshVertices_index_minus_1 + 2, meshVertices_index_minus_1 + 3, color: GWays.colorRailMain);                 // Add poly first part
                AddQuad(meshVertices_index + 3, meshVertices_index + 4, meshVertices_index_minus_1 + 3, meshVertices_index_minus_1 + 4, color: GWays.colorRailUp);                 // Add poly first part
                AddQuad(meshVertices_index + 4, meshVertices_index + 5, meshVertices_index_minus_1 + 4, meshVertices_index_minus_1 + 5, color: GWays.colorRailMain);                 // Add poly first part
                AddQuad(meshVertices_index + 5, meshVertices_index + 6, meshVertices_index_minus_1 + 5, meshVertices_index_minus_1 + 6, color: GWays.colorRailSide);                 // Add poly first part
                AddQuad(meshVertices_index + 6, meshVertices_index + 7, meshVertices_index_minus_1 + 6, meshVertices_index_minus_1 + 7, color: GWays.colorRailMain);                 // Add poly first part
            }

            // Two quads fill this step's cross-section: the base rectangle (0,7,1,6) and the
            // raised part (2,5,3,4).
            if (k > 0) {
                AddQuad(meshVertices_index + 0, meshVertices_index + 7, meshVertices_index + 1, meshVertices_index + 6, color: GWays.colorRailMain);
                AddQuad(meshVertices_index + 2, meshVertices_index + 5, meshVertices_index + 3, meshVertices_index + 4, color: GWays.colorRailMain);
            }

        }
    }

    /// <summary>
    /// Adds two sleeper blocks, one per side. Along r they span -0.22 to -0.12 and 0.12 to 0.22;
    /// along ft, -0.12 to 0.12. The top is 0.025 above the curve point and the sides reach 0.6
    /// below it. No bottom face is made, and only v[0..7] are used.
    /// </summary>
    void AddMeshRail_Concrete(Point c, float railOffset) {
        for (int j = 0; j < 2; j++) {
            v[0] = c.pos + c.r * ((j == 0 ? -railOffset - 0.1f : railOffset)) + c.ft * (-0.12f) + c.up * 0.025f;
            v[1] = v[0] + c.r * 0.1f;
            v[2] = v[0] + c.ft * 0.24f;
            v[3] = v[1] + c.ft * 0.24f;

            AddQuad(1, 0, 3, 2, color: GWays.colorWhite);                             // Add poly first part

            for (int i = 0; i < 4; i++) {
                v[4 + i] = v[i] + c.up * (-0.6f);
            }

            AddQuad(0, 1, 4, 5, color: GWays.colorWhite);                             // Add poly first part
            AddQuad(1, 3, 5, 7, color: GWays.colorWhite);                             // Add poly first part
            AddQuad(3, 2, 7, 6, color: GWays.colorWhite);                             // Add poly first part
            AddQuad(2, 0, 6, 4, color: GWays.colorWhite);                             // Add poly first part
        }
    }

    //============================================================

    private List<Vector3> meshVertices = new();
    /// <summary>
    /// Parallel lists: colours and normals get one entry per vertex, and triangles index into
    /// meshVertices.
    /// </summary>
    private List<Color> meshColors = new();
    private List<int> meshTriangles = new();
    private List<Vector3> meshNormals = new();

    /// <summary>
    /// Scratch positions written by the builders and copied by AddQuad and AddTri. The 256 slots
    /// cover the rail's 112 and the road's highest index, 21.
    /// </summary>
    private Vector3[] v = new Vector3[256];
}
