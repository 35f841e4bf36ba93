/*
 * Keeps a pool of view blocks, each a prefab instance that owns a terrain mesh, and lends them to
 * the world blocks that are currently visible. Init loads the prefab and the parent object, and it
 * must run before any view block is created. GenerateMeshes clears every pool entry, computes the
 * largest vertex and triangle counts that any block can need, and fills the pool up to
 * blocksBufferCount. Each frame, Update binds each visible block to a pool entry and has the
 * native routine fill that entry's mesh. A CBlock and a CViewBlock point at each other, and the
 * link counts only while both sides agree.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class SViewBlocks : SSingleton<SViewBlocks>
{
	List<CViewBlock> _bufferViewBlocks = new();
	GameObject _prefabTerrainBlock;
	GameObject _blocksParent;
	/// <summary>
	/// Scratch array of 8 slots that GenerateMeshes reuses for neighbor lookups, so the per-cell
	/// loop allocates nothing.
	/// </summary>
	int2[] _bufferCoords = new int2[8];

	public List<CViewBlock> GetViewBlocks()
	{
		return _bufferViewBlocks;
	}


	// When changing world size for example
	public void GenerateMeshes()
	{
		for (int i = 0; i < _bufferViewBlocks.Count; i++)
		{
			CViewBlock viewBlock = _bufferViewBlocks[i];
			// Clearing the block marks each entry as fresh for GetViewBlockFree. It also breaks
			// the back-link test in Update, so every block gets a new mesh.
			viewBlock.block = null;
			viewBlock.lastTimeVisible = float.MinValue;
			viewBlock.lastTimeColorUpdated = float.MinValue;
			viewBlock.ActivateIFN(false);
		}

		for (int j = 0; j < GBlocks.nbBlocks.y; j++)
		{
			for (int i = 0; i < GBlocks.nbBlocks.x; i++)
			{
				CBlock block = GBlocks.blocks[i, j];
				// A null entry stops the scan of the rest of this row j.
				if (block == null)
					break;

				int nbVertices = 0;
				int nbNeis = 0;
				Vector2Int coordsMin = block.coords.min, coordsMax = block.coords.max;
				for (int x = coordsMin.x; x < coordsMax.x; x++)
				{
					// Limits the scan to the rows that exist in column x inside the block's
					// bounds.
					int rowmin = Mathf.Max(coordsMin.y, GWorld.rowsMin[x]);
					int rowmax = Mathf.Min(coordsMax.y - 1, GWorld.rowsMax[x]);
					for (int y = rowmin; y <= rowmax; y++)
					{
						nbVertices++;

						nbNeis += SWorld.Inst.GetNeighborsCoords(new int2(x, y), _bufferCoords, true);
					}
				}

				// Suppose a block has 100 cells and 600 neighbor entries. It needs 100 + 1200 =
				// 1300 vertices and 600*2*3 = 3600 triangle entries. These maxima only grow across
				// calls.
				GViewBlocks.nbTerrainVerticesMaxPerBlock = Mathf.Max(GViewBlocks.nbTerrainVerticesMaxPerBlock, nbVertices + nbNeis * 2);
				GViewBlocks.nbTerrainTrianglesMaxPerBlock = Mathf.Max(GViewBlocks.nbTerrainTrianglesMaxPerBlock, nbNeis * 2 * 3);
			}
		}


		// Grows the pool up to blocksBufferCount and never shrinks it. Entries created here start
		// inactive.
		for (int i = _bufferViewBlocks.Count; i < GViewBlocks.blocksBufferCount; i++)
		{
			CreateNewViewBlock();
		}



		Debug.Log(SDebug.Tabs + "\t<color=lightblue>- Viewblocks meshes generated.  verticesMax=" + GViewBlocks.nbTerrainVerticesMaxPerBlock.ToString() + " triMax=" + GViewBlocks.nbTerrainTrianglesMaxPerBlock.ToString() + "</color>");
	}

	public void Init()
	{
		_prefabTerrainBlock = Resources.Load<GameObject>("Engine/Prefabs/TerrainBlock");
		_blocksParent = GameObject.Find("Blocks");
	}

	public void Update()
	{
		SDebug.FPS_Start("- SViewBlocks.Update()", 1);

		float timeFirstCalculatedCall = Time.realtimeSinceStartup;

		// The view width follows the screen aspect. With viewSizeYparam 20 at 1920x1080, x is
		// 20*1920*triHeight/1080, truncated to an int.
		GViewBlocks.viewSize = new int2((int)(GViewBlocks.viewSizeYparam * Screen.width * GWorld.triHeight / Screen.height), GViewBlocks.viewSizeYparam);

		for (int x = 0; x < GBlocks.nbBlocks.x; x++)
		{
			for (int y = 0; y < GBlocks.nbBlocks.y; y++)
			{
				CBlock block = GBlocks.blocks[x, y];
				if (block == null)
					continue;

				bool isVisible = SViewArea.Inst.IsVisible(block);

				// The block's last view block is reused only if it still points back. Once
				// GetViewBlockFree hands that entry to another block, this yields null.
				CViewBlock viewBlock = block.lastViewBlock != null && block.lastViewBlock.block == block ? block.lastViewBlock : null;

				if (isVisible)
				{
					if (viewBlock != null)
					{
						viewBlock.lastTimeVisible = Time.unscaledTime;
						viewBlock.ActivateIFN(true);

						bool hasToUpdateVertices = block.HasFlagUpdate(SViewArea.FlagsUpdate.Vertices);
						// Colors are rebuilt on a UV flag, or at least every 3 seconds of unscaled
						// time.
						bool hasToUpdateColors = block.HasFlagUpdate(SViewArea.FlagsUpdate.UVs) || Time.unscaledTime > viewBlock.lastTimeColorUpdated + 3;
						if (hasToUpdateVertices || hasToUpdateColors)
						{
							if (hasToUpdateColors)
							{
								viewBlock.lastTimeColorUpdated = Time.unscaledTime;
							}

							GenerateBlockMesh(viewBlock, viewBlock.block, hasToUpdateVertices, hasToUpdateColors, false);
						}
					}
					else
					{
						viewBlock = GetViewBlockFree();
						if (viewBlock == null)
						{
							// When no entry is free, a new one is created already active, and the
							// pool grows past blocksBufferCount.
							viewBlock = CreateNewViewBlock(true);
						}
						GenerateBlockMesh(viewBlock, block, true, true, true);
						viewBlock.lastTimeVisible = Time.unscaledTime;  // set last visible time after mesh generation so that it doesn't count as a substep
						viewBlock.ActivateIFN(true);
					}

					viewBlock.rootGO.GetComponent<MeshRenderer>().material.SetInt("_IsEnhancedView", SViewWorld.Inst.IsViewEnhanced ? 1 : 0);
					viewBlock.rootGO.GetComponent<MeshRenderer>().material.SetFloat("_WorldRadius", GWorld.worldRadius);
				}
				else if (viewBlock != null)
				{
					viewBlock.ActivateIFN(false);
				}
			}
		}

		SDebug.FPS_End();
	}

	/// <summary>
	/// The first entry with no block wins at once. Otherwise the inactive entry with the oldest
	/// lastTimeVisible wins. The result is null when every bound entry is active.
	/// </summary>
	CViewBlock GetViewBlockFree()
	{
		CViewBlock viewBlockFree = null;
		for (int i = 0; i < _bufferViewBlocks.Count; i++)
		{
			CViewBlock viewBlock = _bufferViewBlocks[i];

			if (viewBlock.block == null) // Fresh one
			{
				viewBlockFree = viewBlock;
				break;
			}

			if (viewBlock.rootGO.activeSelf == true)
				continue;

			if (viewBlockFree == null || viewBlock.lastTimeVisible < viewBlockFree.lastTimeVisible)
				viewBlockFree = viewBlock;
		}
		return viewBlockFree;
	}

	CViewBlock CreateNewViewBlock(bool isAdditionalBlock = false)
	{
		CViewBlock viewBlock = new CViewBlock();
		viewBlock.rootGO = GameObject.Instantiate(_prefabTerrainBlock, _blocksParent.transform);
		viewBlock.rootGO.name = "block_" + _bufferViewBlocks.Count;
		viewBlock.rootGO.GetComponent<MeshFilter>().mesh = viewBlock.terrainMesh.mesh;

		if (isAdditionalBlock == false)
			viewBlock.rootGO.SetActive(false);

		viewBlock.block = null;

		_bufferViewBlocks.Add(viewBlock);

		return viewBlock;
	}

	Transform CreateNewViewBlock(CViewBlock viewBlock, string name)
	{
		GameObject newGO = new(name);
		newGO.transform.parent = viewBlock.rootGO.transform;
		return newGO.transform;
	}


	/// <summary>
	/// Binds the view block and the block both ways and clears the block's update flags. The native
	/// call then fills the mesh arrays and writes the counts. updateAll also resets the triangle
	/// count first. Returns the native call's result.
	/// </summary>
	int GenerateBlockMesh(CViewBlock viewBlock, CBlock block, bool updateVertices, bool updateColors, bool updateAll)
	{
		viewBlock.block = block;
		block.lastViewBlock = viewBlock;
		block.updateFlags = SViewArea.FlagsUpdate.None;

		CMesh_Array terrainMesh = viewBlock.terrainMesh;
		terrainMesh.nbVertices = 0;
		if (updateAll)
			terrainMesh.nbTriangles = 0;


		int2 coordsLB = new int2(block.coords.min);
		int2 coordsRT = new int2(block.coords.max);
		int num = SDll.Dll_GenerateBlock(
				coordsLB, coordsRT,
				SDll.GetPtr(terrainMesh.verticesArray), SDll.GetPtr(terrainMesh.normalsArray), SDll.GetPtr(terrainMesh.uvsArray), SDll.GetPtr(terrainMesh.colorsArray), SDll.GetPtr(terrainMesh.trianglesArray),
				out terrainMesh.nbVertices, out terrainMesh.nbTriangles,
				updateVertices, updateColors, updateAll);

		terrainMesh.EndGeneration_Partial(updateVertices, updateColors, updateAll);
		return num;
	}
}
