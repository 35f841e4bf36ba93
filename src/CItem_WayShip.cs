/*
 * Ship lane that players cannot select. Where buoyVisible is 1 it spawns a buoy model, and on
 * water deeper than waterDepthMin a floatable lane's buoy sways and follows the water surface each
 * visible frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_WayShip : CItem_Way
{
	public override void Init()
	{
		base.Init();
		this.isSelectable = false;
	}

	public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
	{
		if (this.isFloatable && GHexes.water[coords.x, coords.y] > GWater.waterDepthMin && modelsTrs.Count > 0)
		{
			Transform transform = modelsTrs[0];
			// The coordinate term offsets each hex's phase so that neighbouring buoys sway out of
			// step.
			float phase = Time.time / 3f + 0.5f + (float)(coords.x * 7 + coords.y * 3);
			float maxAngle = 30f;
			// Each axis angle maps Perlin noise from 0..1 to -15..15 degrees, with different
			// offsets per axis, and tilts the hex up vector.
			transform.up = Quaternion.Euler((Mathf.PerlinNoise1D(phase + 0f) * 2f - 1f) * (maxAngle / 2f), (Mathf.PerlinNoise1D(phase + 15f) * 2f - 1f) * (maxAngle / 2f), (Mathf.PerlinNoise1D(phase + 41f) * 2f - 1f) * (maxAngle / 2f)) * GHexes.upVector[coords.x, coords.y];
			transform.localPosition = SSingleton<SWorld>.Inst.GetPosAbove(coords, 0f, true);
		}
	}

	public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
	{
		// Only hexes flagged 1 get a buoy model.
		if (this.buoyVisible.GetValue(coords) == 1)
		{
			CTransform hexTransform = SSingleton<SWorld>.Inst.GetHexTransform(coords, this.isFloatable);
			GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.models.GetAt(0), hexTransform.pos, hexTransform.rot, parentTr);
			hexModelsTrs.Add(gameObject.transform);
		}
	}

	public CItemData buoyVisible = new CItemData(1, 1);
}
