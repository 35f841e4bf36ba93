/*
 * Draws flow lines, arrowheads and low-ground markers over the same hex rectangle the water mesh
 * uses. Init subscribes to altitude changes, and GenerateMesh creates the mesh object under
 * "Waterflow". Update shows the mesh only when zoomed in with the enhanced view, and rebuilds it
 * whenever the water mesh rectangle has changed or altitude was modified. Each rebuild walks the
 * rectangle, points each marked hex toward its lowest lower neighbor, and appends quads and
 * triangles through AddQuad and AddTriangle.
 */
using System;
using UnityEngine;


/// <summary>
/// Manage the waterflow arrows display
/// </summary>
public class SViewWaterflow : SSingleton<SViewWaterflow>
{
    CMesh_List   _mesh;
    MeshRenderer _meshRenderer;
    
    int2[] _neis = new int2[7];

    
    RectArea _rectArea;
    
    /// <summary>
    /// Set by rectangle and altitude changes and consumed in the next Update, which rebuilds even
    /// while the view is hidden.
    /// </summary>
    bool _needRefresh = false;
    

    // ########################################
    // Generation
    // ########################################

    
    public void Init()
    {
        // Altitude edits only flag a rebuild; the work happens in the next Update.
        SWorld_Generation.Inst.eventAltitudeModified += OnAltitudeChange;
    }
    
    /// <summary>
    /// Creation of waterflow mesh, child of "Waterflow"
    /// </summary>
    public void GenerateMesh()
    {
        _mesh = new CMesh_List ();
        
        // Object creation
        GameObject waterflowMeshPrefab = Resources.Load<GameObject>("Engine/Prefabs/Waterflow");
        GameObject waterflowParent     = GameObject.Find("Waterflow");
        
        // Earlier children are removed, so only one flow mesh exists.
        SMisc.DestroyChildren(waterflowParent.transform);
        GameObject waterflowMesh = UnityEngine.Object.Instantiate(waterflowMeshPrefab, waterflowParent.transform);

        waterflowMesh.name                      = "Waterflow Mesh";
        waterflowMesh.GetComponent<MeshFilter>().mesh = _mesh.mesh;
        
        _meshRenderer = waterflowMesh.GetComponent<MeshRenderer>();
    }
    
    
    public void Update()
    {
        SDebug.FPS_Start("- SViewWaterflow.Update()");

        bool viewEnable = SCamera.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Intermediary) && SViewWorld.Inst.IsViewEnhanced;
        
        _meshRenderer.gameObject.SetActive(viewEnable);

        RectArea viewRect = SViewWater.Inst.GetMeshRect();
        
        // The rectangle is tracked only while the view is visible; once it is shown again, a
        // changed rectangle triggers a rebuild.
        if (viewEnable && viewRect != _rectArea)
        {
            _rectArea = viewRect;
            _needRefresh = true;
        }
        
        if (_needRefresh)
            RegenWaterMesh();
        
        _needRefresh = false;
        
        SDebug.FPS_End();
    }

    public void OnAltitudeChange()
    {
        _needRefresh = true;
    }
    

    private void RegenWaterMesh()
    {
        Debug.Log(Time.frameCount + " regen water mesh");
        
        _mesh.BeginGeneration();
        UpdateWaterflowMesh_ResetMesh();
        _mesh.EndGeneration();
    }
    
    private void UpdateWaterflowMesh_ResetMesh()
    {
        int nbArrows = 0;
        
        for (int a = 0; a < _rectArea.width; a++)
        {
            ( int i, int j, int jMax ) = _rectArea.GetColumn(a);
            
            for (int j_ = j; j_ < jMax; j_++)
            {
                int2 coords = new int2(i, j_);
                    
                SMisc.AssertInWorld(coords);
                
                float waterflow = GHexes.waterflow[coords.x, coords.y];
                
                // A flow line needs waterflow above 1000. Its arrowhead is drawn only on hexes
                // with even i and even j, which thins out the heads.
                bool arrow  = waterflow > 1000f;
                bool arrow2 = arrow && (i % 2 == 0 && j_ % 2 == 0);
                // Low ground, below 1.8 + 0.7 × the water-in-ground multiplier, gets a marker on a
                // sparse grid where j is even and i + j/2 is even; for example, j = 2 needs an odd
                // i.
                bool triangle = GHexes.altitude[coords.x, coords.y] < 1.8f + 0.7f * GPlanetOptions.WaterInGroundInitialMult && ((i + j_ / 2) %2 == 0 && j_ % 2 == 0);
                
                if (!arrow && !triangle)
                    continue;

                Vector3 posA;
                Vector3 posB;
                Vector3 delta;
                Vector3 normal;
                
                float norm;

                nbArrows++;
                
                float hexAlt = GHexes.altitude[i, j_];
                int   neiLowestID = -1;

                // Compute neighbors
                int nbNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis);
                
                // Find the strictly lowest neighbor, where ties keep the first one found. A hex
                // with no lower neighbor gets neither a line nor a marker.
                for (int neiIndex = 0; neiIndex < nbNeis; neiIndex++)
                {
                    float neiAlt = GHexes.altitude[_neis[neiIndex].x, _neis[neiIndex].y];

                    if (neiAlt >= hexAlt)
                        continue;
                    
                    hexAlt = neiAlt;
                    neiLowestID = neiIndex;
                }

                if (neiLowestID < 0)
                    continue;

                // Flow 2500 gives norm 0.5, halfway between the minimum and maximum width; 5000
                // and above give the maximum.
                norm   = Mathf.Clamp01(waterflow / 5000);
                posA   = SWorld.Inst.GetPosAbove(coords, GView.waterflow_yOffset);
                posB   = SWorld.Inst.GetPosAbove(_neis[neiLowestID], GView.waterflow_yOffset);
                delta  = posB - posA;
                // Unit vector across the flow in the surface plane, used to widen the line and the
                // arrowhead.
                normal = Vector3.Cross(delta, GHexes.upVector[coords.x, coords.y]).normalized;

                Color color = GColors.waterflowRisk.ColorLinear;
                
                float s = Mathf.Lerp(GView.waterflow_Lines_SizeMin, GView.waterflow_Lines_SizeMax, norm);
                
                if (triangle && !arrow)
                {
                    // Marker triangle in the tangent plane at the hex, with its tip along the
                    // binormal and its base corners back and to either side.
                    var tinyPos     = posA;
                    var tinyTangent = Vector3.Cross(Vector3.up, tinyPos.normalized).normalized;
                    var tinyBinormal= Vector3.Cross(tinyPos.normalized, tinyTangent);
                    
                    var tinyAlt = posA + tinyBinormal * GView.waterflow_Triangles_Size;
                    var tinyAlt2 = posA + (-tinyBinormal + tinyTangent) * GView.waterflow_Triangles_Size;
                    var tinyAlt3 = posA + (-tinyBinormal - tinyTangent) * GView.waterflow_Triangles_Size;

                    AddTriangle(tinyAlt, tinyAlt2, tinyAlt3, coords, color);
                }
                
                // Quad
                if (arrow)
                    AddQuad  (posA - normal * s, posA + normal * s, posB + normal * s, posB - normal * s, coords, color);

                if (!arrow2)
                    continue;
                   
                // Arrowhead tip lies ahead of the line midpoint by delta·s, with its base corners
                // behind it. The normal is unit length while delta spans the hex-to-neighbor
                // distance, so width and length scale differently.
                s = Mathf.Lerp(GView.waterflow_Arrows_SizeMin, GView.waterflow_Arrows_SizeMax, norm);
                
                // Triangle
                Vector3 posC  = posA + delta / 2;
                Vector3 posA2 = posC + (delta  ) * s;
                Vector3 posB2 = posC + (-delta + normal) * s;
                Vector3 posC2 = posC + (-delta - normal) * s;
                
                AddTriangle(posA2, posB2, posC2, coords, color);
            }
        }
    }
    
    /// <summary>
    /// Appends two triangles, (0,1,2) and (0,2,3), over A-B-C-D. Attributes are added before the
    /// vertices and the base index is read from the vertex count, so the attribute lists must stay
    /// as long as the vertex list.
    /// </summary>
    private void AddQuad(Vector3 A, Vector3 B, Vector3 C, Vector3 D, int2 normalCoord, Color color)
    {
        // colors, uvs, normals
        for ( int i = 0 ; i < 4 ; i++ )
        {
            _mesh.normals.Add(GHexes.upVector[normalCoord.x, normalCoord.y]);
            _mesh.colors.Add(color);
            _mesh.uvs.Add(Vector2.zero);
        }
                
        int iVertex = _mesh.vertices.Count;
                
        _mesh.vertices.Add(A);
        _mesh.vertices.Add(B);
        _mesh.vertices.Add(C);
        _mesh.vertices.Add(D);

        _mesh.triangles.Add(iVertex + 0);
        _mesh.triangles.Add(iVertex + 1);
        _mesh.triangles.Add(iVertex + 2);
                
        _mesh.triangles.Add(iVertex + 0);
        _mesh.triangles.Add(iVertex + 2);
        _mesh.triangles.Add(iVertex + 3);
    }
    
    /// <summary>
    /// Works like AddQuad but adds a single triangle; all three vertices share the hex up vector as
    /// their normal.
    /// </summary>
    private void AddTriangle(Vector3 A, Vector3 B, Vector3 C, int2 normalCoord, Color color)
    {
        // colors, uvs, normals
        for ( int i = 0 ; i < 3 ; i++ )
        {
            _mesh.normals.Add(GHexes.upVector[normalCoord.x, normalCoord.y]);
            _mesh.colors.Add(color);
            _mesh.uvs.Add(Vector2.zero);
        }
                    
        int iVertex = _mesh.vertices.Count;
                    
        _mesh.vertices.Add(A);
        _mesh.vertices.Add(B);
        _mesh.vertices.Add(C);
                    
        _mesh.triangles.Add(iVertex + 0);
        _mesh.triangles.Add(iVertex + 1);
        _mesh.triangles.Add(iVertex + 2);
    }
    
    
    
}
