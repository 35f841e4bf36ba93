/*
 * Keeps one instantiated global model per dynamic-item coordinate whose content has a modelGlobal,
 * keyed by coordinates. Update01s creates missing models, stamps each listed coordinate with the
 * current frame, and destroys entries not stamped that frame. Update passes each model to its
 * content every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class SViewGlobal : SSingleton<SViewGlobal>
{
	public class GlobalModel
	{
		public GameObject model;
		public int lastFrameUpdate;
	}

	public Dictionary<int2, GlobalModel> globalsObjects = new Dictionary<int2, GlobalModel>();
	List<int2> _keysToDelete = new List<int2>();

	public void Update()
	{
		foreach (var val in globalsObjects)
		{
			CItem_Content content = SWorld.Inst.GetContent(val.Key);
			if (content == null)
				continue;

			content.Update_IfGlobal(val.Key, val.Value.model);
		}
	}

	public void Reset()
	{
		foreach (var val in globalsObjects)
		{
			Object.Destroy(globalsObjects[val.Key].model);
		}
		globalsObjects.Clear();
		UpdateGlobalModels();
	}

	public void Update01s()
	{
		SDebug.FPS_Start("- SViewGlobal.Update01s()", 1);
		UpdateGlobalModels();
		DeleteUnusedGlobalModels();
		SDebug.FPS_End();
	}


	void UpdateGlobalModels()
	{
		for (int i = 0; i < GItems.itemsDynamicCoords.Count; i++)
		{
			int2 coords = GItems.itemsDynamicCoords[i];
			CItem_Content content = SWorld.Inst.GetContent(coords);
			// Content is dereferenced without a null test here.
			if (content.modelGlobal != null)
			{
				if (globalsObjects.ContainsKey(coords))
				{
					globalsObjects[coords].lastFrameUpdate = Time.frameCount;
				}
				else
				{
					// Places the model on the sphere surface with its up along the radial
					// direction.
					Vector3 up = GHexes.Pos(coords).normalized;

					GameObject go = Object.Instantiate(content.modelGlobal.Asset);
					go.transform.position = up * GWorld.worldRadius;
					go.transform.up = up;

					globalsObjects[coords] = new GlobalModel()
					{
						model = go,
						lastFrameUpdate = Time.frameCount
					};

					// Initialize the model
					content.InitGlobal(coords, go);
				}
			}
		}
	}

	void DeleteUnusedGlobalModels()
	{
		_keysToDelete.Clear();
		// Uses two passes, because removing from a Dictionary during foreach throws.
		foreach (var val in globalsObjects)
		{
			if (val.Value.lastFrameUpdate != Time.frameCount)
			{
				_keysToDelete.Add(val.Key);
			}
		}
		foreach (var key in _keysToDelete)
		{
			if (globalsObjects[key].lastFrameUpdate != Time.frameCount)
			{
				Object.Destroy(globalsObjects[key].model);
				globalsObjects.Remove(key);
			}
		}
	}
}
