/*
 * Wraps a Unity Mesh whose data is staged in preallocated arrays and then copied into it. A caller
 * resets the counts with a Begin method, writes vertices, normals, uvs, colors and triangle
 * indices into the arrays while raising nbVertices and nbTriangles, then calls an End method. The
 * End method copies only the first nbVertices entries and first nbTriangles indices into the mesh.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public abstract class CMesh
{
    public CMesh()
    {
        mesh = new Mesh();
        // 32-bit indices let one mesh go past the 65535 vertices a 16-bit index buffer can
        // address.
        mesh.indexFormat = IndexFormat.UInt32;
    }

    public Mesh mesh;
    public abstract void BeginGeneration();
    public abstract void BeginGeneration_VerticesOnly();
    public abstract void EndGeneration();
    public abstract void EndGeneration_Water(bool updateUvs = false);
    public abstract void EndGeneration_VerticesOnly();
    public abstract void EndGeneration_Partial(bool updateVertices, bool updateColors, bool updateAll);
}



public class CMesh_Array : CMesh
{
    /// <summary>
    /// Capacities are fixed here and nothing grows them. nbTrianglesMax counts index entries, three
    /// per triangle.
    /// </summary>
    public CMesh_Array(int nbVerticesMax, int nbTrianglesMax)
    {
        verticesArray = new Vector3[nbVerticesMax];
        normalsArray = new Vector3[nbVerticesMax];
        uvsArray = new Vector2[nbVerticesMax];
        colorsArray = new Color[nbVerticesMax];
        trianglesArray = new Int32[nbTrianglesMax];
    }

    /// <summary>
    /// These count the leading array entries in use. nbTriangles counts indices, so two triangles
    /// give nbTriangles 6.
    /// </summary>
    public int nbVertices;
    public int nbTriangles;

    public Vector3[] verticesArray;
    public Vector3[] normalsArray;
    public Vector2[] uvsArray;
    public Color[] colorsArray;
    public Int32[] trianglesArray;


    public override void BeginGeneration()
    {
        nbVertices = 0;
        nbTriangles = 0;
    }
    /// <summary>
    /// Only the vertex count is reset, so the existing index list can be kept while vertices are
    /// rewritten.
    /// </summary>
    public override void BeginGeneration_VerticesOnly()
    {
        nbVertices = 0;
    }

    /// <summary>
    /// Clearing first stops old triangles from indexing past a shorter new vertex list. The true
    /// argument to SetTriangles recalculates bounds.
    /// </summary>
    public override void EndGeneration()
    {
        mesh.Clear();
        mesh.SetVertices(verticesArray, 0, nbVertices);
        mesh.SetNormals(normalsArray, 0, nbVertices);
        mesh.SetUVs(0, uvsArray, 0, nbVertices);
        mesh.SetColors(colorsArray, 0, nbVertices);
        mesh.SetTriangles(trianglesArray, 0, nbTriangles, 0, true, 0);
    }

    /// <summary>
    /// Only updateAll clears the mesh and rewrites triangles. Otherwise data is overwritten in
    /// place over the existing triangles, so nbVertices should match the earlier full upload. UVs
    /// travel with colors: (false, true, false) sets only UVs and colors.
    /// </summary>
    public override void EndGeneration_Partial(bool updateVertices, bool updateColors, bool updateAll)
    {
        if (updateAll)
        {
            mesh.Clear();
            updateVertices = updateColors = true;
        }
        if (updateVertices)
        {
            mesh.SetVertices(verticesArray, 0, nbVertices);
            mesh.SetNormals(normalsArray, 0, nbVertices);
        }
        if (updateColors)
        {
            mesh.SetUVs(0, uvsArray, 0, nbVertices);
            mesh.SetColors(colorsArray, 0, nbVertices);
        }
        if (updateAll)
        {
            mesh.SetTriangles(trianglesArray, 0, nbTriangles, 0, true, 0);
        }

        // False keeps the mesh readable on the CPU after the upload.
        mesh.UploadMeshData(false);
    }

    /// <summary>
    /// With verticesOnly true only positions are rewritten and bounds are not recalculated. Normals
    /// and UVs are never set here.
    /// </summary>
    public override void EndGeneration_Water(bool verticesOnly)
    {
        mesh.SetVertices(verticesArray, 0, nbVertices);
        if (!verticesOnly)
        {
            mesh.SetColors(colorsArray, 0, nbVertices);
            mesh.SetTriangles(trianglesArray, 0, nbTriangles, 0, true, 0);
            mesh.RecalculateBounds();
        }
        mesh.UploadMeshData(false);
    }

    public override void EndGeneration_VerticesOnly()
    {
    }
}
