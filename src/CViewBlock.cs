/*
 * Holds the scene object and the terrain mesh for one block, with the mesh preallocated to
 * per-block vertex and triangle maximums.
 */
using UnityEngine;
using UnityEngine.Rendering;


public class CViewBlock
{
    public CBlock block;
    public GameObject rootGO;

    public CMesh_Array terrainMesh;

    // Optimisation
    public float lastTimeVisible = float.MinValue;
    public float lastTimeColorUpdated = float.MinValue;

    public CViewBlock()
    {
        terrainMesh = new CMesh_Array(
        GViewBlocks.nbTerrainVerticesMaxPerBlock, GViewBlocks.nbTerrainTrianglesMaxPerBlock);
    }

    /// <summary>
    /// rootGO must be assigned first; SetActive is skipped when the state already matches.
    /// </summary>
    public void ActivateIFN(bool active)
    {
        if (active != rootGO.activeSelf)
        {
            rootGO.SetActive(active);
        }
    }
}
