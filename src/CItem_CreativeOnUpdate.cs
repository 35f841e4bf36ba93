/*
 * Changes water on each Update01s tick while placed: only on its own hex when range is 0 or less,
 * clamped at zero, or across all hexes within range otherwise. Additions are split evenly.
 * Removals take the same fraction from every hex, so waterAdded -2 against 8 units around removes
 * 25% of each. With no water around, the fraction caps at 1 and nothing changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_CreativeOnUpdate : CItem_Content
{
	public float waterAdded;

	public int range;

	public override void Update01s(int2 coords)
	{
		if (waterAdded != 0f)
		{
			if (range <= 0)
			{
				GHexes.water[coords.x, coords.y] = Mathf.Max(0f, GHexes.water[coords.x, coords.y] + waterAdded);
			}
			else
			{
				ChangeWaterRadius(coords);
			}
		}
	}

	private void ChangeWaterRadius(int2 coords)
	{
		List<int2> neighborsCoordsRange = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, range);
		if (waterAdded > 0f)
		{
			for (int i = 0; i < neighborsCoordsRange.Count; i++)
			{
				GHexes.water[neighborsCoordsRange[i].x, neighborsCoordsRange[i].y] += waterAdded / neighborsCoordsRange.Count;
			}
			return;
		}
		float waterAround = 0f;
		for (int j = 0; j < neighborsCoordsRange.Count; j++)
		{
			waterAround += GHexes.water[neighborsCoordsRange[j].x, neighborsCoordsRange[j].y];
		}
		float ratioRemoved = Mathf.Min((0f - waterAdded) / waterAround, 1f);
		for (int k = 0; k < neighborsCoordsRange.Count; k++)
		{
			GHexes.water[neighborsCoordsRange[k].x, neighborsCoordsRange[k].y] -= ratioRemoved * GHexes.water[neighborsCoordsRange[k].x, neighborsCoordsRange[k].y];
		}
	}
}
