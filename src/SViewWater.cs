/*
 * Builds and animates a water surface mesh over a rectangle of hexes around the current view.
 * GenerateMesh must run first: it allocates world-sized per-hex arrays and attaches the mesh to a
 * new child of the "Water" object. When the view leaves the mesh rectangle, Update rebuilds vertex
 * indices, UVs and shades. When the simulation loop has just finished, it shifts the last two
 * stored water surface levels. On every frame it places vertices by interpolating between those
 * two levels according to elapsed simulation time. Triangles are rebuilt only on reset or after a
 * loop, and faces whose three corners stay below ground are left out.
 */
using System;
using UnityEngine;

/// <summary>
/// Manage the display of the water depth
/// </summary>
public class SViewWater : SSingleton<SViewWater>
{
    /// <summary>
    /// Vertex capacity given to the mesh; the generation loops stop five short of the array lengths
    /// instead of running past them.
    /// </summary>
    const int    nbVerticesMax      = 65000;
    
    CMesh_Array  _mesh;

    MeshRenderer _meshRenderer;
    RectArea     _meshRect;

    /// <summary>
    /// Mesh vertex index of each hex, or -1 for hexes outside the current mesh rectangle; sized to
    /// the whole world so neighbor coordinates index it directly.
    /// </summary>
    int  [,] _waterVertexIndex;
    /// <summary>
    /// Water surface level at the previous and the latest simulation loop, with _waterSurface_t0
    /// and _waterSurface_t1 the matching simulation times; vertices are interpolated between the
    /// two.
    /// </summary>
    float[,] _waterSurface_Alt0;
    float[,] _waterSurface_Alt1;
    
    double _waterSurface_t0;
    double _waterSurface_t1;

    
    /// <summary>
    /// Scratch buffer filled by GetNeighborsCoords, with seven slots, the largest neighbor count
    /// the triangle pass handles. It is shared by the triangle pass and GetWaterSurfaceAltitude, so
    /// neither may call the other while reading it.
    /// </summary>
    int2[] _neis = new int2[7];
    
    
    // ########################################
    // Init
    // ########################################
    


    public RectArea GetMeshRect()
    {
        return _meshRect;
    }


    public void Reset()
    {
        // A fresh default rectangle makes the next UpdateWaterMesh rebuild the mesh unless that
        // rectangle already contains the view rectangle.
        _meshRect = new RectArea();
    }
    
    
    /// <summary>
    /// Creation of water mesh, child of "Water"
    /// </summary>
    public void GenerateMesh()
    {
        if (SScene3D.Inst.debugHorizonMultiplier != 1)
            Debug.LogWarning("DebugHorizonMultipler set to non 1 value");
        
        _mesh = new CMesh_Array(nbVerticesMax, 390000);


        // data structs
        int2 size = GWorld.size;

        _waterVertexIndex  = new int  [size.x, size.y];
        _waterSurface_Alt0 = new float[size.x, size.y];
        _waterSurface_Alt1 = new float[size.x, size.y];
       
        // Equal times make the interpolation factor 1 until two simulation loops have been
        // recorded.
        _waterSurface_t0 = _waterSurface_t1 = 0;

        // Object creation
        GameObject waterMeshPrefab = Resources.Load<GameObject>("Engine/Prefabs/WaterBlock");
        GameObject waterParent     = GameObject.Find("Water");

        // Any earlier water mesh object is removed before the prefab copy is added, so
        // regenerating leaves only one.
        SMisc.DestroyChildren(waterParent.transform);
        GameObject waterMesh = UnityEngine.Object.Instantiate(waterMeshPrefab, waterParent.transform);

        waterMesh.name = "Water Mesh";
        waterMesh.GetComponent<MeshFilter>().mesh = _mesh.mesh;
        
        _meshRenderer = waterMesh.GetComponent<MeshRenderer>();
    }
    
    
    
    // ########################################
    // Generation
    // ########################################
    
    
    public void Update()
    {
        SDebug.FPS_Start("- SViewWater.Update()");
        UpdateWaterMesh(SWater.Inst.IsSimuLoopJustDone());
        SDebug.FPS_End();
    }

    /// <summary>
    /// Update water mesh
    /// </summary>
    public void UpdateWaterMesh(bool simuLoopDone)
    {
        // When zoomed out beyond the intermediary level, the renderer is hidden and the mesh is
        // left as it is.
        bool viewEnable = SCamera.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Intermediary);
        _meshRenderer.enabled = viewEnable;
        
        if (!viewEnable)
            return;
        
        // ########################################
        //  Is mesh existing & OK for current view?
        // ########################################
        RectArea viewRect = SViewArea.Inst.Rect;
        // The mesh covers a margin around the view and is rebuilt only once the view leaves that
        // margin, not on every camera move.
        bool     reset    = !_meshRect.ContainsEntirely(viewRect);
                
        if (reset)
            _meshRect = SViewArea.Inst.GetViewRectWithMargin(GView.waterDisplay_margins2);
        
        // ########################################
        // Reset & Update Mesh
        // ########################################
        if (simuLoopDone | reset)
             _mesh.BeginGeneration();
        else _mesh.BeginGeneration_VerticesOnly();
        
        if (reset)
            UpdateWaterMesh_ResetMesh();
        
        UpdateWaterMesh_UpdateMeshAltitude(simuLoopDone, reset);
        
        // Full end only on reset; otherwise the water-specific end gets false after a simulation
        // loop, when triangles were rebuilt, and true on other frames, when only vertex positions
        // changed.
        if (reset)
            _mesh.EndGeneration();
        else if (simuLoopDone) 
             _mesh.EndGeneration_Water(false);
        else _mesh.EndGeneration_Water(true);
    }
    

    /// <summary>
    /// Reset the water surface altitude for a specific pos
    /// </summary>
    public void UpdateWaterAltitudeChanged(int2 coords)
    {
        if (!SViewArea.Inst.IsVisible(coords) || !_meshRect.ContainsCoords(coords))
            return;
        
        // Both states get the same level, so the interpolation shows the change at once instead of
        // blending toward it. Unlike GetWaterSurfaceAltitude, no shore smoothing is applied here.
        _waterSurface_Alt0[coords.x, coords.y] = GHexes.altitude[coords.x, coords.y] + GHexes.water[coords.x, coords.y] - GWater.waterDepthMin;
        _waterSurface_Alt1[coords.x, coords.y] = _waterSurface_Alt0[coords.x, coords.y];
    }
    
    
    /// <summary>
    /// Must loop over every hexs twice to manage
    ///  - TopLeft of every triangles strips (reset)
    ///  - TopRight & BottomLeft of every triangles strips (UpdateAltitude)
    /// </summary>
    private void UpdateWaterMesh_ResetMesh()
    {
        // Clear the whole world first, because the triangle pass and the shore smoothing treat -1
        // as off the mesh.
        for (int i = 0; i < GWorld.size.x; i++)
        for (int j = 0; j < GWorld.size.y; j++)
            _waterVertexIndex[i, j] = -1;
        
        // Two tangents at the camera focus define a plane; each UV is the hex position projected
        // onto it, so texture coordinates run continuously across the rectangle.
        Vector3 posCenter = GCamera.focusPosition.GetPos();
        Vector3 tangentX  = Vector3.Cross(posCenter, Vector3.up).normalized;
        Vector3 tangentY  = Vector3.Cross(tangentX, posCenter).normalized;
        
        int iVertex = 0;
        bool sizeExceeded = false;
        
        for (int a = 0; a < _meshRect.width && !sizeExceeded; a++)
        {
            ( int i, int j, int jMax ) = _meshRect.GetColumn(a);
            
            for (int j_ = j; j_ < jMax; j_++)
            {
                int2 coords = new int2(i, j_);
                    
                // Stop five short of capacity; hexes past this point keep index -1, and the second
                // pass below is skipped entirely.
                if (iVertex >= _mesh.normalsArray.Length - 5) { sizeExceeded = true;
                    Debug.LogWarning("Water mesh oversized (at reset) i=" + i + " j=" + j_ + " iVertex=" + iVertex + " normalsArray.len=" + _mesh.normalsArray.Length + " _meshRect=" + _meshRect); break; }
                
                SMisc.AssertInWorld(coords);
                
                _mesh.normalsArray[iVertex] = GHexes.upVector[i, j_];
                _mesh.uvsArray[iVertex] = new Vector2(Vector3.Dot(tangentX, GHexes.pos[i, j_]), Vector3.Dot(tangentY, GHexes.pos[i, j_]));

                // Indices follow column order, which UpdateWaterMesh_UpdateMeshAltitude repeats so
                // that its vertex writes and iVertexMin line up with these.
                _waterVertexIndex[i, j_] = iVertex++;
            }
        }
        
        // A separate pass is needed because GetWaterSurfaceAltitude reads the neighbors'
        // _waterVertexIndex, which must all be set first. Both states are made equal so a newly
        // covered area appears without blending.
        for (int a = 0; a < _meshRect.width && !sizeExceeded; a++)
        {
            ( int i, int j, int jMax ) = _meshRect.GetColumn(a);
        
            for (int j_ = j; j_ < jMax; j_++)
            {
                int2 coords = new int2(i, j_);
                
                _waterSurface_Alt1[i, j_] = GetWaterSurfaceAltitude(coords);
                _waterSurface_Alt0[i, j_] = _waterSurface_Alt1[i, j_];
            }
        }
    }

    

    /// <summary>
    /// Returns whether the vertex capacity was reached; UpdateWaterMesh ignores the result.
    /// </summary>
    private bool UpdateWaterMesh_UpdateMeshAltitude(bool loopDone, bool reset)
    {
        // Save current (already passed) data
        if (loopDone)
        {
            // Slide the time window: times 10 and 20, with a loop ending at 30, become 20 and 30.
            _waterSurface_t0 = _waterSurface_t1;
            _waterSurface_t1 = GMain.simuPlanetTime;
        }

        float t = 1;

        // t is the time elapsed since the latest loop divided by the length of the last loop: with
        // t0 = 20, t1 = 30 and current time 35, t = 5 / 10 = 0.5. Mathf.Lerp clamps, so after one
        // full loop length the level holds at Alt1.
        if (_waterSurface_t1 != _waterSurface_t0)
            t = (float)((GMain.simuPlanetTime - _waterSurface_t1) / (_waterSurface_t1 - _waterSurface_t0));
        
        bool sizeExceeded = false;
        
        for (int a = 0; a < _meshRect.width && !sizeExceeded; a++)
        {
            ( int i, int j, int jMax ) = _meshRect.GetColumn(a);
        
            for (int j_ = j; j_ < jMax; j_++)
            {
                int2 coords = new int2(i, j_);

                // Reset shades
                if (reset)
                {
                    // Grey shade from slope, so slopeMax 5 gives 0.5. Colors are written only on
                    // reset, at the index the vertex below is about to take.
                    float shade = 0.1f * GHexes.slopeMax[coords.x, coords.y];
                    _mesh.colorsArray[_mesh.nbVertices] = new Color(shade, shade, shade, 1);
                }

                // Update water altitude surface position at the end of simulation loop
                if (loopDone)
                {
                    float surfaceAlt = GetWaterSurfaceAltitude(coords);

                    // Save the previous state
                    _waterSurface_Alt0[i, j_] = _waterSurface_Alt1[i, j_];
                    _waterSurface_Alt1[i, j_] = surfaceAlt;
                }
                
                if (_mesh.nbVertices >= _mesh.colorsArray.Length - 5)
                { sizeExceeded = true;
                    break; }
                
                // Update mesh position (interpolation between the last two loop states of water)
                float altSurfaceT = Mathf.Lerp(_waterSurface_Alt0[i, j_], _waterSurface_Alt1[i, j_], t);
                
                // The vertex sits along the hex up vector at the world radius plus the
                // interpolated surface level.
                _mesh.verticesArray[_mesh.nbVertices++] = GHexes.upVector[i, j_] * (GWorld.worldRadius + altSurfaceT);
                
                
                // The sea sound is requested on every frame for each hex in the rectangle deeper
                // than the minimum depth.
                if (GHexes.water[i, j_] > GWater.waterDepthMin)
                    GAudio.sea.PlayLooped(coords);
            }
        }

        // Between loops only positions change, and the triangle list from the last rebuild is
        // reused.
        if (!(reset | loopDone))
            return sizeExceeded;
            
        // Triangles
        int iVertexMin = 0;
        
        for (int a = 0; a < _meshRect.width && !sizeExceeded; a++)
        {
            ( int i, int j, int jMax ) = _meshRect.GetColumn(a);
            
            for (int j_ = j; j_ < jMax; j_++)
            {
                int2 coords = new int2(i, j_);

                // Compute neighbors
                int nbNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis);

                // Shift neighbors clockwise or anticlockwise (allow to make strip triangles with the previous coord)
                int shift = 1;
                // Normally neighbor pairs 0-1 and 1-2 give two triangles per hex. Five neighbors
                // in the upper half give one, and seven in the lower half give three.
                if      (nbNeis == 5 && j_ >= GWorld.size.y / 2) shift = 0;
                else if (nbNeis == 7 && j_ <  GWorld.size.y / 2) shift = 2;
                
                for (int neiIndex = 0; neiIndex <= shift; neiIndex++)
                {
                    int2 neiCoords1 = _neis[neiIndex];
                    int2 neiCoords2 = _neis[(neiIndex + 1) % nbNeis];
                    
                    // If any neighbors are not on the mesh, stop the triangle strip
                    if (neiCoords1.Negative || neiCoords2.Negative || _waterVertexIndex[neiCoords1.x, neiCoords1.y] <  0 ||
                        _waterVertexIndex[neiCoords2.x, neiCoords2.y] <  0)
                        continue;

                    // Compute altitude in ground and deep water 
                    float
                        alt0 = GHexes.altitude[coords.x, coords.y] + (SWorld.Inst.GetContent(coords)?.damHeight ?? 0),
                        alt1 = GHexes.altitude[neiCoords1.x, neiCoords1.y] + (SWorld.Inst.GetContent(neiCoords1)?.damHeight ?? 0),
                        alt2 = GHexes.altitude[neiCoords2.x, neiCoords2.y] + (SWorld.Inst.GetContent(neiCoords2)?.damHeight ?? 0);

                    // Skip faces where every corner's water surface, at both stored states, lies
                    // below ground plus dam height. Dry land gets no water faces, while faces that
                    // are still draining or filling stay.
                    if (_waterSurface_Alt0[i, j_] < alt0 &&
                        _waterSurface_Alt1[i, j_] < alt0 && 
                        _waterSurface_Alt0[neiCoords1.x, neiCoords1.y] < alt1 &&
                        _waterSurface_Alt1[neiCoords1.x, neiCoords1.y] < alt1 && 
                        _waterSurface_Alt0[neiCoords2.x, neiCoords2.y] < alt2 &&
                        _waterSurface_Alt1[neiCoords2.x, neiCoords2.y] < alt2)
                        continue;

                    // Generate triangle strips
                    _mesh.trianglesArray[_mesh.nbTriangles++] = iVertexMin;
                    // Winding order is hex, second neighbor, first neighbor.
                    _mesh.trianglesArray[_mesh.nbTriangles++] = _waterVertexIndex[neiCoords2.x, neiCoords2.y];
                    _mesh.trianglesArray[_mesh.nbTriangles++] = _waterVertexIndex[neiCoords1.x, neiCoords1.y];
                }
                
                // iVertexMin counts hexes in the same column order as the reset pass, so it equals
                // this hex's _waterVertexIndex.
                iVertexMin++;
            }
        }

        return sizeExceeded;
    }
    
    /// <summary>
    /// Surface level of a hex is ground plus water plus dam, minus waterDepthMin, so water
    /// shallower than waterDepthMin sits at or below ground level. A dry hex next to wet hexes uses
    /// the lower of its own level and the mean wet-neighbor level: own 10 with wet neighbors at 8
    /// and 9 gives min(8.5, 10) = 8.5, pulling shore vertices down to the water.
    /// </summary>
    private float GetWaterSurfaceAltitude(int2 coords)
    {
        float water      = GHexes.water[coords.x, coords.y];
        float neisWater  = 0;
        int   neisWaterN = 0;
        
        // Check if any neighbors is much deeper than the current cell
        int nbNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis);
        
        for (int neiIndex = 0; neiIndex < nbNeis; neiIndex++)
        {
            int2 neiCoords1 = _neis[neiIndex];
            int2 neiCoords2 = _neis[(neiIndex + 1) % nbNeis];
                    
            // If any neighbors are not on the mesh, stop the search
            if (neiCoords1.Negative || neiCoords2.Negative || _waterVertexIndex[neiCoords1.x, neiCoords1.y] <  0 ||
                _waterVertexIndex[neiCoords2.x, neiCoords2.y] <  0)
                continue;

            float neiWater = GHexes.water[neiCoords1.x, neiCoords1.y];

            // Wet neighbors are counted only when this hex itself is dry.
            if (water < GWater.waterDepthMin && neiWater > GWater.waterDepthMin)
            {
                neisWater += GHexes.altitude[neiCoords1.x, neiCoords1.y] + neiWater +
                             (SWorld.Inst.GetContent(neiCoords1)?.damHeight ?? 0);
                neisWaterN++;
            }
        }

        bool well    = water < GWater.waterDepthMin  &&  neisWaterN > 0;
        float result = GHexes.altitude[coords.x, coords.y] + water + (SWorld.Inst.GetContent(coords)?.damHeight ?? 0);
        
        return (well ? Mathf.Min(neisWater / neisWaterN, result) : result) - GWater.waterDepthMin;
    }

    public void OnGuiDEbug()
    {
        GUIStyle style = new GUIStyle();
        style.alignment = TextAnchor.MiddleCenter;
        
        for (int a = 0; a < _meshRect.width; a++)
        {
            ( int i, int j, int jMax ) = _meshRect.GetColumn(a);
            
            for (int j_ = j; j_ < jMax; j_++)
            {
                Vector3 pos = GHexes.Pos(new int2(i, j_));
                
                // Only hexes within 20 units of the mouse get a label.
                if ((pos - GMouse.mouseWorldPos).magnitude > 20)
                    continue;
                    
                float w = GHexes.water[i, j_];
                if (w > GWater.waterWetDepthMin)
                {
                    Vector3 posOnScreen = GCamera.camera.WorldToScreenPoint(pos);
                    
                    // Screen points have their origin at the bottom and GUI rectangles at the top,
                    // so y is flipped.
                    posOnScreen.y = Screen.height - posOnScreen.y;
                    style.normal.textColor = (w < 0.010f) ? Color.green : Color.blue;
                    // Depths under 0.010 print as w times 10000, so 0.0042 shows "42%"; deeper
                    // water prints with three decimals.
                    GUI.Label(new Rect(posOnScreen.x - 20, posOnScreen.y - 10f, 40, 20), (w<0.010f) ? (((int) (w*10000)) + "%") : w.ToString("0.000"), style);
                }
            }
        }
    }
}
