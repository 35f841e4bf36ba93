/*
 * Finds the structure and content sub-meshes of container models and bakes several copies of them
 * into combined meshes for a container ship, depot rows and vertical stacks. Every generator reads
 * its source meshes through the four lookup methods. Those lookups use containerMeshName and
 * contentMeshName when they are set, and fall back to the model root and its first child when they
 * are empty. The depot layout comes from CItem_ContentDepot.containersStackSize, and offsets are
 * scaled by GItems.containersSpacing. GenerateCombinedContainerUpTo4 adds cloned models until the
 * models list holds four entries.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.Rendering;

[MoonSharpUserData]
public class CAssetModelsContainers : CAssetModels
{
	/// <summary>
	/// One (structure, content) mesh pair per depot row, added with k as the outer loop, so row j
	/// of group k sits at index k * 40 + j.
	/// </summary>
	public List<(Mesh, Mesh)> depotMeshes;
	/// <summary>
	/// Combined (structure, content) meshes for a 7 by 2 grid of containers.
	/// </summary>
	public (Mesh, Mesh) containerShipMeshes;
	public string containerMeshName;
	public string contentMeshName;

	public GameObject GetContainerStructureModel(GameObject container)
	{
		// An empty name means the container object itself carries the structure mesh.
		if (string.IsNullOrEmpty(containerMeshName))
			return container;
		return SMisc.FindChildRecursively(container.transform, containerMeshName).gameObject;
	}

	public GameObject GetContainerStructureModel(int count)
	{
		if (string.IsNullOrEmpty(containerMeshName))
			return this.GetAt(count);
		return SMisc.FindChildRecursively(this.GetAt(count).transform, containerMeshName).gameObject;
	}

	public GameObject GetContainerContentModel(GameObject container)
	{
		// With no content name set, the content is taken as the container's first child.
		if (string.IsNullOrEmpty(contentMeshName))
			return container.transform.GetChild(0).gameObject;
		return SMisc.FindChildRecursively(container.transform, contentMeshName).gameObject;
	}

	public GameObject GetContainerContentModel(int count)
	{
		if (string.IsNullOrEmpty(contentMeshName))
			return GetContainerStructureModel(count).transform.GetChild(0).gameObject;
		return SMisc.FindChildRecursively(this.GetAt(count).transform, contentMeshName).gameObject;
	}

	public void GenerateContainerShipContainerMeshes()
	{
		// Cleared first, so the field is (null, null) if the lookups below throw.
		containerShipMeshes = (null, null);
		List<CombineInstance> combinesS = new();
		List<CombineInstance> combinesC = new();
		for (int j = 0; j < 2; j++)
		{
			for (int i = 0; i < 7; i++)
			{
				// Grid cell i along x and j along z: for example i = 3, j = 1 gives (3, 0, 1)
				// times the spacing.
				Matrix4x4 mtx = Matrix4x4.TRS(Vector3.Scale(new Vector3(i, 0f, j), GItems.containersSpacing), Quaternion.identity, Vector3.one);
				// Every one of the 14 cells uses model index 3.
				MeshFilter meshFilterStructure = GetContainerStructureModel(3).GetComponent<MeshFilter>();
				MeshFilter meshFilterContent = GetContainerContentModel(3).GetComponent<MeshFilter>();
				combinesS.Add(new CombineInstance { mesh = meshFilterStructure.sharedMesh, transform = mtx });
				combinesC.Add(new CombineInstance { mesh = meshFilterContent.sharedMesh, transform = mtx });
			}
		}
		// These two meshes keep Unity's default index format, while the depot and stack generators
		// choose it explicitly.
		Mesh meshS = new();
		Mesh meshC = new();
		meshS.CombineMeshes(combinesS.ToArray());
		meshC.CombineMeshes(combinesC.ToArray());
		containerShipMeshes = (meshS, meshC);
	}

	public void GenerateDepotContainerMeshes()
	{
		// Rebuilt from scratch: 3 groups times 40 rows gives 120 pairs.
		depotMeshes = new();
		for (int k = 0; k < 3; k++)
		{
			for (int j = 0; j < 40; j++)
			{
				List<CombineInstance> combinesS = new();
				List<CombineInstance> combinesC = new();
				int vS = 0;
				int vC = 0;
				for (int i = 0; i < 10; i++)
				{
					// Each row reads ten slots, j * 10 to j * 10 + 9. A slot value of 0 means an
					// empty slot; any other value is a model index plus one.
					int idM = CItem_ContentDepot.containersStackSize[k][j * 10 + i];
					if (idM != 0)
					{
						// i % 5 gives x from -2 to 2, and slots 0 to 4 get z = +0.5 while slots 5
						// to 9 get z = -0.5. For example, i = 7 gives (0, 0, -0.5) before scaling.
						// Because i stays below 10, i % 10 equals i.
						Matrix4x4 mtx = Matrix4x4.TRS(Vector3.Scale(new Vector3(-2 + i % 5, 0f, -0.5f + ((i % 10 < 5) ? 1 : 0)), GItems.containersSpacing), Quaternion.identity, Vector3.one);
						MeshFilter meshFilterStructure = GetContainerStructureModel(idM - 1).GetComponent<MeshFilter>();
						MeshFilter meshFilterContent = GetContainerContentModel(idM - 1).GetComponent<MeshFilter>();
						combinesS.Add(new CombineInstance { mesh = meshFilterStructure.sharedMesh, transform = mtx });
						combinesC.Add(new CombineInstance { mesh = meshFilterContent.sharedMesh, transform = mtx });
						vS += meshFilterStructure.sharedMesh.vertexCount;
						vC += meshFilterContent.sharedMesh.vertexCount;
					}
				}

				// Vertex totals under 65535 keep 16-bit indices, and larger totals switch to
				// 32-bit. A row with only empty slots still adds an empty mesh pair, so indices
				// stay aligned.
				Mesh meshS = new() { indexFormat = vS < 65535 ? IndexFormat.UInt16 : IndexFormat.UInt32 };
				Mesh meshC = new() { indexFormat = vC < 65535 ? IndexFormat.UInt16 : IndexFormat.UInt32 };
				meshS.CombineMeshes(combinesS.ToArray());
				meshC.CombineMeshes(combinesC.ToArray());
				depotMeshes.Add((meshS, meshC));
			}
		}
	}

	public void GenerateCombinedContainerUpTo4()
	{
		List<CombineInstance> combinesS = new();
		List<CombineInstance> combinesC = new();
		// Starts from the current model count, so only the missing heights are built. Nothing
		// happens when four or more models already exist.
		for (int count = models.Count; count < 4; count++)
		{
			MeshFilter meshFilterSS = GetContainerStructureModel(0).GetComponent<MeshFilter>();
			MeshFilter meshFilterSC = GetContainerContentModel(0).GetComponent<MeshFilter>();
			// Each new model is a clone of model 0 under the ContainersCombineRef object,
			// registered in instantiatedGameObjects.
			GameObject asset = Object.Instantiate(models[0].Asset, GameObject.Find("ContainersCombineRef").transform);
			SSingleton<SAssets>.Inst.instantiatedGameObjects.Add(asset);
			// Adds count + 1 copies to the lists, stacked along y at heights 0 through count.
			for (int i = 0; i <= count; i++)
			{
				Matrix4x4 mtx = Matrix4x4.TRS(Vector3.Scale(new Vector3(0f, i, 0f), GItems.containersSpacing), Quaternion.identity, Vector3.one);
				combinesS.Add(new CombineInstance { mesh = meshFilterSS.sharedMesh, transform = mtx });
				combinesC.Add(new CombineInstance { mesh = meshFilterSC.sharedMesh, transform = mtx });
			}
			// Always 32-bit indices, whatever the vertex total.
			Mesh meshS = new() { indexFormat = IndexFormat.UInt32 };
			meshS.CombineMeshes(combinesS.ToArray());
			Mesh meshC = new() { indexFormat = IndexFormat.UInt32 };
			meshC.CombineMeshes(combinesC.ToArray());
			// The clone is found with the same lookups as the source, so its sub-objects receive
			// the baked meshes.
			GetContainerStructureModel(asset).GetComponent<MeshFilter>().mesh = meshS;
			GetContainerContentModel(asset).GetComponent<MeshFilter>().mesh = meshC;
			models.Add(new CAssetModel(asset));
		}
	}
}
