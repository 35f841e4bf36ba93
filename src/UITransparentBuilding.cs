/*
 * Shows tinted, see-through previews of a building item on hexes, keeping one reusable preview per
 * index. Generate picks a model for the hex and rebuilds the object only if that model changed or
 * the object is gone. It then places the object on the hex and tints it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class UITransparentBuilding
{
	public Transform parent;
	public Material materialTransparent;

	class Preview
	{
		public GameObject asset;
		public GameObject go;
		public Material material;
	}

	List<Preview> _previews = new List<Preview>();

	public void SetActiveAllGO(bool state = false)
	{
		for (int i = 0; i < _previews.Count; i++)
		{
			if (_previews[i].go != null)
				_previews[i].go.SetActive(state);
		}
	}

	public void Generate(int2 coords, CColor color, CItem item, int index)
	{
		if (item.models == null)
			return;
		GameObject asset = item.models.GetAt(SMisc.RandomInt(coords.x, coords.y, 0, 0));
		if (asset == null)
			return;

		while (_previews.Count <= index)
			_previews.Add(new Preview());
		Preview preview = _previews[index];
		if (preview.asset != asset || preview.go == null)
		{
			if (preview.go != null)
				Object.Destroy(preview.go);
			preview.asset = asset;
			preview.go = Object.Instantiate(asset, parent);
			// The material is created once per preview and kept across model changes, so each
			// preview's tint stays separate from materialTransparent and the other previews.
			preview.material ??= new Material(materialTransparent);
			foreach (Renderer renderer in preview.go.GetComponentsInChildren<Renderer>())
				renderer.sharedMaterial = preview.material;
		}

		CTransform hexTransform = SSingleton<SWorld>.Inst.GetHexTransform(coords, item.isFloatable);
		Transform tr = preview.go.transform;
		tr.SetPositionAndRotation(hexTransform.pos, hexTransform.rot);
		// With no forced orientation, the random value is scaled by 6 and truncated to a step of
		// 60 degrees; for example, 0.55 gives step 3, which is 180 degrees.
		tr.Rotate(0f, item.forcedOrientation < 0 && !asset.name.EndsWith("FixedOrientation") ? (int)(SMisc.Random(coords.x, coords.y, 0, 0) * 6) * 60 : item.forcedOrientation, 0f, Space.Self);
		preview.material.color = color.ColorLinear;
		preview.go.SetActive(true);
	}
}
