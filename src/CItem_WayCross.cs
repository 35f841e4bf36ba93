/*
 * Crossing of two way types. Init picks out the two non-stop, non-crossing ways that share a type
 * with the crossing. Their models are spawned on the same hex, both are refunded when the crossing
 * is destroyed, and DestroyOneWay rebuilds the remaining one.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_WayCross : CItem_Way
{
	public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
	{
	}

	public override void Init()
	{
		this.way1 = (this.way2 = null);
		for (int i = 0; i < GItems.items.Count; i++)
		{
			CItem_Way way = GItems.items[i] as CItem_Way;
			if (way != null && !(way is CItem_WayStop) && !(way is CItem_WayCross) && this.HasCommonWayType(way))
			{
				if (this.way1 == null)
				{
					this.way1 = way;
				}
				else if (this.way2 == null)
				{
					this.way2 = way;
				}
				else
				{
					// A third matching way is logged and ignored; only the first two are kept.
					Debug.LogError("More than one way per way type (error from cross " + this.codeName + ")");
				}
			}
		}
		base.Init();
	}

	public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
	{
		// Floatable ways spawn no model here.
		if (!this.way1.isFloatable)
		{
			this.way1.SpawnASpecificWay(parentTr, hexModelsTrs, coords);
		}
		if (!this.way2.isFloatable)
		{
			this.way2.SpawnASpecificWay(parentTr, hexModelsTrs, coords);
		}
	}

	public override void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
	{
		base.Destroy(coords, dumpContainers, fx);
		if (GItems.refundItemsOnDestroy)
		{
			this.way1.nbOwned++;
			this.way2.nbOwned++;
		}
	}

	/// <summary>
	/// Removes the crossing without dumping containers, then rebuilds the way other than the one
	/// given. A null way leaves the hex empty.
	/// </summary>
	public void DestroyOneWay(int2 coords, CItem_Way way)
	{
		this.Destroy(coords, false, false);
		if (way != null)
		{
			((way == this.way1) ? this.way2 : this.way1).Build(coords, -1, false);
		}
	}

	private CItem_Way way1;

	private CItem_Way way2;
}
