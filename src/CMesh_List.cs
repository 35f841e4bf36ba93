/*
 * Builds overlay meshes for a hex-tiled sphere by appending to parallel CPU-side lists and then
 * copying those lists into the Unity `mesh`. A caller first clears the lists with a Begin method,
 * then calls any number of Generate/Show methods, then calls an End method to upload. Each
 * generator appends vertices and writes triangle indices offset by `vertices.Count` at that
 * moment, so several shapes can share one mesh. Hex positions come from `SWorld.Inst` queries that
 * fill the shared `neighbors` and `neiPos` buffers, which each generator overwrites. Corner points
 * are centroids of the hex centre and two adjacent neighbour positions.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class CMesh_List : CMesh
{
    public struct GeneratedMeshInfos
    {
        public int2 coords;
        public int range;
    }

    public GeneratedMeshInfos generatedMeshInfos = new GeneratedMeshInfos()
    {
        coords = int2.negative,
        range = -1
    };

    /// <summary>
    /// Parallel per-vertex lists: entry k of `colors`, `uvs`, `normals` and `tangents` belongs to
    /// `vertices[k]` whenever that list is filled. `triangles` holds vertex indices, three per
    /// triangle. Generators differ in which lists they fill: most add colors, only the terrain
    /// preview adds UVs, and none add normals or tangents.
    /// </summary>
    public List<Vector3> vertices = new List<Vector3>();
    public List<Vector3> normals = new List<Vector3>();
    public List<Vector4> tangents = new List<Vector4>();
    public List<Vector2> uvs = new List<Vector2>();
    public List<Color> colors = new List<Color>();
    public List<int> triangles = new List<int>();

    [Serializable]
    public class Container
    {
        public CMesh_List mesh;
        public MeshRenderer renderer;
    }

    /// <summary>
    /// Scratch buffers of seven slots, refilled by every neighbour query. `HexBorder_MovePoints`
    /// reads `neiPos` exactly as the calling generator left it.
    /// </summary>
    private int2[] neighbors = new int2[7];
    private Vector3[] neiPos = new Vector3[7];
    private bool[] neighborsInZone = new bool[7];

    private List<int2> _neisBufferList = new List<int2>();
    private List<int>  _neisIndicesBufferList = new List<int>();

    /// <summary>
    /// Every generator offsets its indices by the current vertex count, so clearing all lists here
    /// makes the next shape start at index 0.
    /// </summary>
    public override void BeginGeneration()
    {
        vertices.Clear();
        normals.Clear();
        uvs.Clear();
        colors.Clear();
        triangles.Clear();
        tangents.Clear();
    }

    /// <summary>
    /// Only positions are cleared, and colors and triangles keep their earlier contents. This pairs
    /// with EndGeneration_VerticesOnly, which uploads positions alone.
    /// </summary>
    public override void BeginGeneration_VerticesOnly()
    {
        vertices.Clear();
    }

    /// <summary>
    /// Partial updates are not available on this list-backed mesh, so any call throws.
    /// </summary>
    public override void EndGeneration_Partial(bool updateVertices, bool updateColors, bool updateAll)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Clearing first lets the new vertex count differ from the previous mesh. Vertices are set
    /// before triangles because Unity checks triangle indices against the current vertex count.
    /// </summary>
    public override void EndGeneration()
    {
        mesh.Clear();
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetColors(colors);
        mesh.SetTriangles(triangles, 0);

        // Tangents are uploaded only when some were added. None of the generators in this class
        // add any.
        if (tangents.Count > 0)
        {
            mesh.SetTangents(tangents);
        }
    }

    /// <summary>
    /// There is no Clear here, so existing triangles and colors stay and only positions, normals
    /// and optionally UVs change. `UploadMeshData(false)` sends the data to the GPU and keeps the
    /// mesh readable on the CPU.
    /// </summary>
    public override void EndGeneration_Water(bool updateUVs = false)
    {
        mesh.SetVertices(vertices);
        mesh.SetNormals(normals);
        if (updateUVs)
        {
            mesh.SetUVs(0, uvs);
        }

        mesh.UploadMeshData(false);
    }

    public override void EndGeneration_VerticesOnly()
    {
        mesh.SetVertices(vertices);
        mesh.UploadMeshData(false);
    }

    /// <summary>
    /// Draws a star-like marker of 2 × neighbour-count thin triangles, one on each side of every
    /// centre-to-neighbour spoke. Each triangle has three new vertices and one color per vertex,
    /// and no UVs. `isOrigin` switches to a different set of blend weights.
    /// </summary>
    public void GenerateHexStop(int2 coords, float upOffset, CColor color, bool isOrigin, bool isFloatable = false)
    {
        SDebug.DrawHexa(coords, Color.red);
        var center = SWorld.Inst.GetPosAbove(coords, upOffset, isFloatable);
        var nbNeis = SWorld.Inst.GetNeighborsPosAbove(coords, neiPos, null, true, upOffset, isFloatable);

        for (int i = 0; i < nbNeis * 2; i++)
        {
            // With six neighbours, i runs 0..11. For i=4: nei0=2, and because i is even the corner
            // uses neim1=1. For i=5 it uses nei1=3, so each spoke gets a triangle toward both of
            // its corners.
            var nei0 = i / 2;
            var nei1 = (nei0 + 1) % nbNeis;
            var neim1 = (nei0 - 1 + nbNeis) % nbNeis;

            // A is the hex corner between neighbours nei0 and its partner, and B is the midpoint
            // of the edge toward nei0.
            var A = (center + neiPos[nei0] + neiPos[(i % 2 == 0 ? neim1 : nei1)]) / 3;
            var B = (center + neiPos[nei0]) / 2;

            // For example, a non-origin P sits 70% of the way from the centre to corner A, and P1
            // sits 40% of the way. The third point P2 mixes in the edge midpoint B, so each
            // triangle leans toward its spoke.
            var P = isOrigin ? 0.6f * A + 0.4f * center : 0.7f * A + 0.3f * center;
            var P1 = isOrigin ? 0.3f * A + 0.7f * center : 0.4f * A + 0.6f * center;
            var P2 = isOrigin ? 0.4f * A + 0.4f * B + 0.2f * center : 0.1f * A + 0.3f * B + 0.6f * center;

            var nbVertices = vertices.Count;
            vertices.Add(P);
            vertices.Add(P1);
            vertices.Add(P2);

            for (int n = 0; n < 3; n++)
            {
                colors.Add(color.ColorLinear);
                triangles.Add(nbVertices + n);
            }
        }
    }

    /// <summary>
    /// Uses `GColors.hexDepotRange_Interior` as the base color, draws no base fill, and insets the
    /// border by 0.15.
    /// </summary>
    public void GenerateHexBorder(int2 coords, int range, float upOffset, CColor color, float dotted)
    {
        GenerateHexBorder(coords, range, upOffset, color, GColors.hexDepotRange_Interior, hasBase: false, dotted, 0.15f);
    }

    /// <summary>
    /// Range 0 draws one closed hex ring. Otherwise it gathers the hexes within `range` and, for
    /// each one, draws border strips only on edges whose neighbour is not in that set, so together
    /// they trace the outline of the zone. When `hasBase` is set, each hex is also filled with a
    /// fan in `colorBase`.
    /// </summary>
    public void GenerateHexBorder(
        int2 coords,
        int range,
        float upOffset,
        CColor colorBorder,
        CColor colorBase,
        bool hasBase,
        float dotted,
        float distInt)
    {
        if (range == 0)
        {
            GenerateOneHexBorder(coords, upOffset, colorBorder, colorBase, hasBase, dotted, distInt);
        }
        else
        {
            var neis = SWorld.Inst.GetNeighborsCoordsRange(coords, range, true
                , null
                , null);

            for (int i = 0; i < neis.Count; i++)
            {
                var nbNeighbors = SWorld.Inst.GetNeighborsCoords(neis[i], neighbors, true);

                var nbPos = SWorld.Inst.GetNeighborsPosAbove(neis[i], neiPos, null, true, upOffset, true);
                var center = SWorld.Inst.GetPosAbove(neis[i], upOffset, isFloatable: true);

                // Index of this hex's centre vertex, used as the hub of the base fan.
                var nbVerticesDepotCenter = vertices.Count;
                if (hasBase)
                {
                    vertices.Add(center);
                    colors.Add(colorBase.ColorLinear);
                }

                for (int j = 0; j < nbNeighbors; j++)
                {
                    var jp1 = (j + 1) % nbNeighbors;
                    var jm1 = (j - 1 + nbNeighbors) % nbNeighbors;

                    // Edge j is skipped later when neighbour j is part of the zone, because that
                    // edge lies inside the outline.
                    var isNeighborInZone = neis.Contains(neighbors[j]);

                    // Edge j runs corner A, midpoint B, corner C. A and C are centroids of the
                    // centre with neighbour j and with the neighbour on either side.
                    var A = (center + neiPos[j] + neiPos[jm1]) / 3;
                    var B = (center + neiPos[j]) / 2;
                    var C = (center + neiPos[j] + neiPos[jp1]) / 3;

                    if (hasBase)
                    {
                        // These indices refer to A, B and C before they are added just below:
                        // vertices.Count is A, +1 is B, +2 is C. This gives fan triangles
                        // centre-B-A and centre-C-B.
                        triangles.Add(nbVerticesDepotCenter);
                        triangles.Add(vertices.Count + 1);
                        triangles.Add(vertices.Count);

                        triangles.Add(nbVerticesDepotCenter);
                        triangles.Add(vertices.Count + 2);
                        triangles.Add(vertices.Count + 1);

                        vertices.Add(A);
                        vertices.Add(B);
                        vertices.Add(C);

                        colors.Add(colorBase.ColorLinear);
                        colors.Add(colorBase.ColorLinear);
                        colors.Add(colorBase.ColorLinear);

                        // Nudges the three border points 0.0005 outward along A's direction, so
                        // the strip drawn next sits just above the base fill.
                        A += A.normalized * 0.0005f;
                        B += A.normalized * 0.0005f;
                        C += A.normalized * 0.0005f;

                    }

                    // Inner points move a fraction `distInt` toward the centre. With distInt 0.15,
                    // P1 lies 15% of the way from A to the centre, which sets the strip width.
                    var P1 = A + (center - A) * distInt;
                    var P2 = B + (center - B) * distInt;
                    var P3 = C + (center - C) * distInt;

                    // When `dotted` is positive, P4 and P5 lie that fraction of the way from B
                    // toward A and C. With dotted 0.3, the strip covers A..P4 and P5..C and leaves
                    // a gap around the midpoint, which gives a dashed look.
                    var P4 = B + dotted * (A - B);
                    var P5 = B + dotted * (C - B);
                    var P6 = P4 + (center - P4) * distInt;
                    var P7 = P5 + (center - P5) * distInt;

                    if (!isNeighborInZone)
                    {
                        // If the corner's other neighbour is inside the zone, the outline turns at
                        // this corner. The inner point is then slid along the shared edge instead
                        // of toward the centre, so this strip joins the strip on the adjacent zone
                        // hex.
                        if (neis.Contains(neighbors[jp1]))
                        {
                            HexBorder_MovePoints(jp1, center, B, distInt, C, ref P3);
                        }

                        if (neis.Contains(neighbors[jm1]))
                        {
                            HexBorder_MovePoints(jm1, center, B, distInt, A, ref P1);
                        }

                        // Eight vertices in outer/inner pairs: A and its inset, the left inner
                        // end, the right inner end, then C and its inset.
                        var nbVerticesEdge = vertices.Count;
                        vertices.Add(A);
                        vertices.Add(P1);

                        vertices.Add(dotted > 0 ? P4 : B);
                        vertices.Add(dotted > 0 ? P6 : P2);

                        vertices.Add(dotted > 0 ? P5 : B);
                        vertices.Add(dotted > 0 ? P7 : P2);

                        vertices.Add(C);
                        vertices.Add(P3);

                        for (int n = 0; n < 8; n++)
                        {
                            colors.Add(colorBorder.ColorLinear);
                        }

                        // n=0..5 gives indices 0,1,2 and 3,2,1, and n=6..11 gives 4,5,6 and 7,6,5.
                        // The result is two quads of two triangles each, A-side and C-side.
                        // Without dotting they meet at B.
                        for (int n = 0; n < 12; n++)
                        {
                            var v = (n % 6 < 3 ? n % 3 : (3 - (n % 3))) + 4 * (n / 6);

                            triangles.Add(nbVerticesEdge + v);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Draws the full ring of one hex, on every edge and without checking neighbours. `distExt`
    /// also pulls the outer edge toward the centre. With distExt 0.6 and distInt 0.7, the strip
    /// spans from 60% to 70% of the way from the edge to the centre. The base fan and the lift work
    /// as in the zone overload.
    /// </summary>
    public void GenerateOneHexBorder(
        int2 coords,
        float upOffset,
        CColor colorBorder,
        CColor colorBase,
        bool hasBase,
        float dotted,
        float distInt,
        float distExt = 0)
    {
        var nbNeighbors = SWorld.Inst.GetNeighborsCoords(coords, neighbors, true);

        var nbPos = SWorld.Inst.GetNeighborsPosAbove(coords, neiPos, null, true, upOffset, true);
        var center = SWorld.Inst.GetPosAbove(coords, upOffset, isFloatable: true);

        var nbVerticesDepotCenter = vertices.Count;
        if (hasBase)
        {
            vertices.Add(center);
            colors.Add(colorBase.ColorLinear);
        }

        for (int j = 0; j < nbNeighbors; j++)
        {
            var jp1 = (j + 1) % nbNeighbors;
            var jm1 = (j - 1 + nbNeighbors) % nbNeighbors;

            var A = (center + neiPos[j] + neiPos[jm1]) / 3;
            var B = (center + neiPos[j]) / 2;
            var C = (center + neiPos[j] + neiPos[jp1]) / 3;

            if (hasBase)
            {
                triangles.Add(nbVerticesDepotCenter);
                triangles.Add(vertices.Count + 1);
                triangles.Add(vertices.Count);

                triangles.Add(nbVerticesDepotCenter);
                triangles.Add(vertices.Count + 2);
                triangles.Add(vertices.Count + 1);

                vertices.Add(A);
                vertices.Add(B);
                vertices.Add(C);

                colors.Add(colorBase.ColorLinear);
                colors.Add(colorBase.ColorLinear);
                colors.Add(colorBase.ColorLinear);

                A += A.normalized * 0.0005f;
                B += A.normalized * 0.0005f;
                C += A.normalized * 0.0005f;

            }

            var P1 = A + (center - A) * distInt;
            var P2 = B + (center - B) * distInt;
            var P3 = C + (center - C) * distInt;

            var P4 = B + dotted * (A - B);
            var P5 = B + dotted * (C - B);
            var P6 = P4 + (center - P4) * distInt;
            var P7 = P5 + (center - P5) * distInt;

            var nbVerticesEdge = vertices.Count;
            vertices.Add(A + (center - A) * distExt);
            vertices.Add(P1);
            vertices.Add(dotted > 0 ? P4 + (center - P4) * distExt : B + (center - B) * distExt);
            vertices.Add(dotted > 0 ? P6 : P2);
            vertices.Add(dotted > 0 ? P5 + (center - P5) * distExt : B + (center - B) * distExt);
            vertices.Add(dotted > 0 ? P7 : P2);
            vertices.Add(C + (center - C) * distExt);
            vertices.Add(P3);

            for (int n = 0; n < 8; n++)
            {
                colors.Add(colorBorder.ColorLinear);
            }

            for (int n = 0; n < 12; n++)
            {
                var v = (n % 6 < 3 ? n % 3 : (3 - (n % 3))) + 4 * (n / 6);
                triangles.Add(nbVerticesEdge + v);
            }
        }
    }

    /// <summary>
    /// Draws a thin ring (outer 0.6, inner 0.7) for the hex under `pos`, then shifts it by the
    /// offset between `pos` and that hex's centre. The loop moves every vertex in the list,
    /// including any that were added before this call.
    /// </summary>
    public void GenerateAnimalOutline(Vector3 pos, CColor color, float dotted, float altitude)
    {
        var coords = SWorld.Inst.GetCoordsOnSphere_FromPos(pos);

        GenerateOneHexBorder(coords, 0, color, color, false, dotted, distInt: 0.7f, 0.6f);

        var diff = pos - SWorld.Inst.GetPosAbove(coords, 0);

        for (int i = 0; i < vertices.Count; i++)
        {
            vertices[i] = SWorld.Inst.GetPositionOnGround(vertices[i] + diff, coords);
            // Sets each point's distance from the origin to worldRadius + altitude while keeping
            // its direction.
            vertices[i] = vertices[i].normalized * (altitude + GWorld.worldRadius);
        }
    }

    /// <summary>
    /// Fills hexes with plain triangle fans, appending vertices and triangles only, with no colors
    /// or UVs.
    /// </summary>
    public void ShowHexPlain(int2 coords, float upOffset, int range, bool addWater = false)
    {
        if (range == 0)
        {
            ShowOneHexPlain(coords, upOffset, addWater);
        }
        else
        {
            var neis = SWorld.Inst.GetNeighborsCoordsRange(coords, range, true
                , null
                , null);

            for (int i = 0; i < neis.Count; i++)
            {
                ShowOneHexPlain(neis[i], upOffset, addWater);
            }
        }
    }

    /// <summary>
    /// Builds a centre vertex plus three new vertices (A, B, C) per neighbour. Six neighbours give
    /// 19 vertices and 12 triangles, and corners are duplicated rather than shared. `addWater` is
    /// passed only to the neighbour position query, while the centre always uses isFloatable true.
    /// </summary>
    public void ShowOneHexPlain(int2 coords, float upOffset, bool addWater = false)
    {
        var center = SWorld.Inst.GetPosAbove(coords, upOffset, isFloatable: true);
        vertices.Add(center);

        // The centre's index, read after the Add, hence the -1.
        var nbVertices = vertices.Count - 1;

        var nbPos = SWorld.Inst.GetNeighborsPosAbove(coords, neiPos, null, true, upOffset, addWater);
        for (int i = 0; i < nbPos; i++)
        {
            var ip1 = (i + 1) % nbPos;
            var im1 = (i - 1 + nbPos) % nbPos;

            var A = (center + neiPos[i] + neiPos[im1]) / 3f;
            var B = (center + neiPos[i]) / 2f;
            var C = (center + neiPos[i] + neiPos[ip1]) / 3f;

            triangles.Add(nbVertices);
            triangles.Add(vertices.Count + 1);
            triangles.Add(vertices.Count);

            triangles.Add(nbVertices);
            triangles.Add(vertices.Count + 2);
            triangles.Add(vertices.Count + 1);

            vertices.Add(A);
            vertices.Add(B);
            vertices.Add(C);
        }
    }

    /// <summary>
    /// Adds two arrowheads: one on the edge toward the `output` neighbour, and one inside the
    /// `input` neighbour aimed at this hex. Both are built by
    /// GenerateDamPumpArrow_GenerateArrowMesh.
    /// </summary>
    public void GenerateDamPumpArrow(int2 coords, int input, int output, CColor color)
    {
        int nbNeighbors;

        nbNeighbors = SWorld.Inst.GetNeighborsCoords(coords, neighbors, true);

        var center = SWorld.Inst.GetPosAbove(coords, hMod: 0.1f, isFloatable: false);
        // The tip A is the output neighbour's position, and B and C are the two corners of the
        // shared edge, computed at height offset 0. The offset moves the whole arrow one tenth of
        // the centre-to-A distance further out.
        var A = SWorld.Inst.GetPosAbove(neighbors[output], hMod: 0.1f, isFloatable: false);
        var B = (center + A + SWorld.Inst.GetPosAbove(neighbors[(output + 1) % nbNeighbors]
            , hMod: 0f, isFloatable: false)) / 3f;
        var C = (center + A + SWorld.Inst.GetPosAbove(neighbors[(output - 1 + nbNeighbors) % nbNeighbors]
            , hMod: 0f, isFloatable: false)) / 3f;

        var off = (A - center) / 10f;
        GenerateDamPumpArrow_GenerateArrowMesh(A, B, C, color, off);

        var C2 = SWorld.Inst.GetPosAbove(neighbors[input], 0.1f, false);
        // From here on, `neighbors` holds the input hex's neighbours, so every index below is
        // relative to the input hex.
        nbNeighbors = SWorld.Inst.GetNeighborsCoords(neighbors[input], neighbors, true);

        var i = Array.IndexOf(neighbors, coords);

        // i is this hex's slot around the input hex. With six neighbours, i+3 is the hex on the
        // far side of the input hex.
        var opp1 = (i + 3) % nbNeighbors;
        var D2 = SWorld.Inst.GetPosAbove(neighbors[opp1], 0.1f, false);

        // D1 and B1 are the corners of the edge shared with this hex, and their midpoint C1 is the
        // tip. A1 and E1 each lie midway between one of those corners and a corner of the far
        // edge, forming the base.
        var D1 = (center + C2 + SWorld.Inst.GetPosAbove(neighbors[(i + 1) % nbNeighbors], hMod: 0, isFloatable: false)) / 3;
        var B1 = (center + C2 + SWorld.Inst.GetPosAbove(neighbors[(i - 1 + nbNeighbors) % nbNeighbors], hMod: 0, isFloatable: false)) / 3;

        var C1 = (D1 + B1) / 2;
        var A1 = (D1 + (D2 + C2 + SWorld.Inst.GetPosAbove(neighbors[(opp1 - 1 + nbNeighbors) % nbNeighbors], hMod: 0, isFloatable: false)) / 3) / 2;
        var E1 = (B1 + (D2 + C2 + SWorld.Inst.GetPosAbove(neighbors[(opp1 + 1) % nbNeighbors], hMod: 0, isFloatable: false)) / 3) / 2;

        // Shifts the second arrow one fifth of the input-to-far-hex distance away from this hex.
        var off2 = (D2 - C2) / 5;
        GenerateDamPumpArrow_GenerateArrowMesh(C1, A1, E1, color, off2);
    }

    /// <summary>
    /// Adds four vertices (tip, right, left and their centroid) and triangles tip-right-centroid
    /// and tip-left-centroid. Together these form a dart with a notch at the back.
    /// </summary>
    private void GenerateDamPumpArrow_GenerateArrowMesh(Vector3 tip, Vector3 left, Vector3 right, CColor color, Vector3 offset)
    {
        var nbVertices = vertices.Count;
        vertices.Add(tip);
        vertices.Add(right);
        vertices.Add(left);
        vertices.Add((tip + right + left) / 3);

        for (int i = 0; i < 4; i++)
        {
            colors.Add(color.ColorLinear);
            vertices[i + nbVertices] += offset;
        }

        for (int i = 0; i < 2; i++)
        {
            triangles.Add(nbVertices);
            triangles.Add(nbVertices + 1 + i);
            triangles.Add(nbVertices + 3);
        }
    }

    /// <summary>
    /// Places X1 along the direction from corner X toward the midpoint between centre P and
    /// neighbour `nei`. The length is the strip width (distInt times the centre-to-B distance)
    /// divided by cos 30°, about 1.155 times the width. Because the two hex edges meet at 120°,
    /// this places X1 at that same perpendicular distance from the border edge.
    /// </summary>
    private void HexBorder_MovePoints(int nei, Vector3 P, Vector3 B, float distInt, Vector3 X, ref Vector3 X1)
    {
        var dir = ((P + neiPos[nei]) / 2 - X).normalized;
        var length = ((P - B) * distInt).magnitude / Mathf.Cos(Mathf.PI / 6);

        X1 = X + dir * length;
    }

    /// <summary>
    /// Builds the terrain-edit preview in three passes. Centres that will rise get their current
    /// hex and an arrow. Then every hex in the view with a preview altitude is drawn at that
    /// altitude. Last, centres that will sink get their current hex and an arrow. Centres whose
    /// altitude does not change are skipped by both centre passes.
    /// </summary>
    public void GenerateTerrainPreview(
        List<(int2 coords, float upDownChange)> affectedCenters,
        CColor color, CColor colorMountain, CColor colorCenter)
    {
        for (int i = 0; i < affectedCenters.Count; i++)
        {
            var coords = affectedCenters[i].coords;

            if (GHexes.altitudePreview[coords.x, coords.y] <= GHexes.altitude[coords.x, coords.y])
            {
                continue;
            }


            GenerateTerrainPreviewHex(coords, GHexes.altitude, colorCenter.ColorLinear, colorCenter.ColorLinear);
            GenerateTerrainPreviewArrow(coords, new UnityEngine.Color(0, 0.1f, 0, 1));
        }

        var rect = SViewArea.Inst.Rect;
        for (int x = 0; x < rect.width; x++)
        {
            // The inner loop covers rows jc up to but not including jd in column ix.
            var (ix, jc, jd) = rect.GetColumn(x);

            for (int y = jc; y < jd; y++)
            {
                // float.MinValue marks a hex with no preview altitude.
                if (GHexes.altitudePreview[ix, y] != float.MinValue)
                {
                    var coords = new int2(ix, y);
                    var hexType = GHexes.altitudePreviewHexType[ix, y];

                    var hexaColor = color.ColorLinear;
                    if (hexType == GHexes.TerrainPreviewHexType.Center)
                    {
                        hexaColor = colorCenter.ColorLinear;
                    }
                    else if (hexType == GHexes.TerrainPreviewHexType.InBorderRadius)
                    {
                        // Hexes in the border radius keep the base color at 40% opacity, and
                        // Outside hexes are not drawn.
                        hexaColor.a = 0.4f;
                    }
                    else if (hexType == GHexes.TerrainPreviewHexType.Outside)
                    {
                        continue;
                    }

                    GenerateTerrainPreviewHex(coords, GHexes.altitudePreview, hexaColor, colorMountain.ColorLinear);
                }
            }
        }

        for (int i = 0; i < affectedCenters.Count; i++)
        {
            var coords = affectedCenters[i].coords;

            if (GHexes.altitudePreview[coords.x, coords.y] >= GHexes.altitude[coords.x, coords.y])
            {
                continue;
            }

            GenerateTerrainPreviewHex(coords, GHexes.altitude, colorCenter.ColorLinear, colorCenter.ColorLinear);
            GenerateTerrainPreviewArrow(coords, new UnityEngine.Color(0, 0.1f, 0, 1));
        }
    }

    /// <summary>
    /// Draws a camera-facing arrow from the current altitude up0 to the preview altitude up1. It
    /// adds seven vertices with colors and UVs but no normals.
    /// </summary>
    private void GenerateTerrainPreviewArrow(int2 coords, UnityEngine.Color color)
    {
        var up = GHexes.upVector[coords.x, coords.y].normalized;

        if (GHexes.altitudePreview[coords.x, coords.y] == float.MinValue)
        {
            return;
        }

        var up1 = up * (GHexes.altitudePreview[coords.x, coords.y] + GWorld.worldRadius);
        var up0 = up * (GHexes.altitude[coords.x, coords.y] + GWorld.worldRadius);

        var forward = Camera.main.transform.forward;
        // Flipping forward also flips `right`, which rotates the arrow by 180° instead of
        // mirroring it. Its triangles therefore keep the same winding toward the camera whether
        // the arrow points up or down.
        if (up1.magnitude < up0.magnitude)
        {
            forward *= -1;
        }

        var right = Vector3.Cross(up, forward).normalized;

        var wArrow = 0.15f;
        var wRect = 0.05f;

        // When lowering, the sign is +1, so P2 lies 0.3 above the tip and the head points down.
        // When raising, P2 lies 0.3 below the tip. The head is 0.3 wide and the shaft 0.1 wide.
        var arrowSign = up1.magnitude < up0.magnitude ? 1 : -1;

        var P2 = up1 + arrowSign * wArrow * 2 * up1.normalized;
        var P3 = P2 + right * wArrow;
        var P4 = P2 - right * wArrow;

        var nbVertices = vertices.Count;

        // Arrow
        vertices.Add(up1);
        vertices.Add(P3);
        vertices.Add(P4);
        triangles.Add(nbVertices);
        triangles.Add(nbVertices + 1);
        triangles.Add(nbVertices + 2);

        // Rectangle
        var P5 = P2 + right * wRect;
        var P6 = P2 - right * wRect;
        var P7 = up0 + right * wRect;
        var P8 = up0 - right * wRect;

        vertices.Add(P5);
        vertices.Add(P6);

        vertices.Add(P7);
        vertices.Add(P8);

        // The shaft quad runs from the head's base (P5, P6) down to the current altitude (P7, P8).
        triangles.Add(nbVertices + 3);
        triangles.Add(nbVertices + 5);
        triangles.Add(nbVertices + 4);

        triangles.Add(nbVertices + 4);
        triangles.Add(nbVertices + 5);
        triangles.Add(nbVertices + 6);

        // One color and the same fixed UV for each of the seven arrow vertices.
        for (int i = 0; i < 7; i++)
        {
            colors.Add(color);
            uvs.Add(new Vector2(0.00048828125f, 0.5004883f));
        }
    }

    /// <summary>
    /// Builds one hex surface from the heights in `altitudes` (current or preview). It skips the
    /// hex when its height is float.MinValue, and skips each edge when that neighbour or either
    /// flanking neighbour lacks a height.
    /// </summary>
    private void GenerateTerrainPreviewHex(int2 coords, float[,] altitudes, Color color, Color colorMountain)
    {
        var nbNeighbors = SWorld.Inst.GetNeighborsCoords(coords, neighbors, true);
        if (altitudes[coords.x, coords.y] == float.MinValue)
        {
            return;
        }

        var up0 = GHexes.UpVector(coords).normalized * (altitudes[coords.x, coords.y] + GWorld.worldRadius);

        var selectedUV = new Vector2(0.25048828f, 0.5004883f);
        var center = selectedUV;
        var side = 0.43132144f;

        var p1 = new Vector2(center.x + 0.5f * side, center.y);
        var p2 = new Vector2(center.x + 0.5f * side, center.y + 0.28867f * side);
        var p3 = new Vector2(center.x - 0.5f * side, center.y);
        var p4 = new Vector2(center.x - 0.5f * side, center.y + 0.28867f * side);

        float maxAngle = 0f;

        for (int i = 0; i < nbNeighbors; i++)
        {
            var nei = neighbors[i];
            if (altitudes[nei.x, nei.y] == float.MinValue)
            {
                continue;
            }

            var up = GHexes.UpVector(nei).normalized * (altitudes[nei.x, nei.y] + GWorld.worldRadius);

            var nUp0 = (up - up0);

            // A neighbour at the same distance from the centre gives about 90°, so the absolute
            // difference from 90 measures the slope in degrees. The steepest neighbour decides
            // whether the mountain color is used.
            var angle = Mathf.Abs(Vector3.Angle(up0, nUp0) - 90f);

            maxAngle = Mathf.Max(maxAngle, angle);
        }

        if (maxAngle >= GWorld.angleMountain_TerrainTool)
        {
            color = colorMountain;
        }

        for (int i = 0; i < nbNeighbors; i++)
        {
            var ip1 = (i + 1) % nbNeighbors;
            var im1 = (i - 1 + nbNeighbors) % nbNeighbors;

            if (altitudes[neighbors[i].x, neighbors[i].y] == float.MinValue ||
                altitudes[neighbors[ip1].x, neighbors[ip1].y] == float.MinValue ||
                altitudes[neighbors[im1].x, neighbors[im1].y] == float.MinValue)
            {
                continue;
            }

            // Neighbour-based points are lifted by 0.005, but the centre up0 is not.
            var up1 = GHexes.UpVector(neighbors[i]).normalized * (altitudes[neighbors[i].x, neighbors[i].y] + GWorld.worldRadius + 0.005f);
            var up1p1 = GHexes.UpVector(neighbors[ip1]).normalized * (altitudes[neighbors[ip1].x, neighbors[ip1].y] + GWorld.worldRadius + 0.005f);
            var up1m1 = GHexes.UpVector(neighbors[im1]).normalized * (altitudes[neighbors[im1].x, neighbors[im1].y] + GWorld.worldRadius + 0.005f);

            var P = (up0 + up1 + up1m1) / 3f;
            var Q = (up0 + up1) / 2f;
            var R = (up0 + up1 + up1p1) / 3f;

            // UVs switch between the p1/p2 and p3/p4 pairs depending on whether the current
            // altitude of the neighbour, or of this hex, is above the value in `altitudes`. When
            // `altitudes` is GHexes.altitude itself, every test is false, so only p3/p4 are used.
            if (GHexes.altitude[neighbors[i].x, neighbors[i].y] > altitudes[neighbors[i].x, neighbors[i].y]
                || GHexes.altitude[coords.x, coords.y] > altitudes[coords.x, coords.y])
            {
                AddTriangle((up0, center), (Q, p2), (P, p1), color);
                AddTriangle((up0, center), (R, p1), (Q, p2), color);

                continue;
            }

            if (GHexes.altitude[neighbors[im1].x, neighbors[im1].y] > altitudes[neighbors[im1].x, neighbors[im1].y])
            {
                AddTriangle((up0, center), (Q, p2), (P, p1), color);
            }
            else
            {
                AddTriangle((up0, center), (Q, p4), (P, p3), color);
            }

            if (GHexes.altitude[neighbors[ip1].x, neighbors[ip1].y] > altitudes[neighbors[ip1].x, neighbors[ip1].y])
            {
                AddTriangle((up0, center), (R, p2), (Q, p2), color);
            }
            else
            {
                AddTriangle((up0, center), (R, p3), (Q, p4), color);
            }
        }
    }

    /// <summary>
    /// Appends three new vertices, not shared with any other triangle, each with its UV and the
    /// same color. The indices are computed before the Adds so that they point at these vertices.
    /// </summary>
    private void AddTriangle((Vector3 pos, Vector2 uv) vertex1, (Vector3 pos, Vector2 uv) vertex2, (Vector3 pos, Vector2 uv) vertex3, Color color)
    {
        triangles.Add(vertices.Count);
        triangles.Add(vertices.Count + 1);
        triangles.Add(vertices.Count + 2);

        vertices.Add(vertex1.pos);
        vertices.Add(vertex2.pos);
        vertices.Add(vertex3.pos);

        uvs.Add(vertex1.uv);
        uvs.Add(vertex2.uv);
        uvs.Add(vertex3.uv);

        colors.Add(color);
        colors.Add(color);
        colors.Add(color);
    }
}
