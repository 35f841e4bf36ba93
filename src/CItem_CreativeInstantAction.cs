/*
 * Applies a configured set of creative effects at once on the target hex when built: adding water
 * around it, dropping a bomb, scaling or removing a city's population, creating a city, and
 * changing the mountain type. Holding Shift multiplies the water and population effects.
 * IsBuildable and GetBuildFailedInfosMessageId apply the rules for targeting a city and the cap on
 * city creation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_CreativeInstantAction : CItem_Content
{
	public int waterRange = 1;

	public float waterAdded;

	public float shiftMultiplier = 10f;

	public bool cityCreated;

	public bool cityRemoved;

	public float popChanged_Mod;

	public bool bomb;

	public int setMountainType = -1;

	private List<int2> _neis = new List<int2>();

	private int2[] _neis2 = new int2[7];

	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		// With Shift held, water and population changes are scaled by shiftMultiplier.
		float multiplier = (GInputs.shift.IsKey() ? shiftMultiplier : 1f);
		SSingleton<SWorld>.Inst.GetContent(coords);
		CItem_Ground ground = SSingleton<SWorld>.Inst.GetGround(coords);
		if (waterAdded != 0f)
		{
			SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, waterRange, true, null, _neis);
			float waterToAdd = multiplier * waterAdded;
			float added = 0f;
			// Up to five passes give each hex an equal share, capped by what is still owed; 100
			// water over 7 hexes is about 14.29 each. Water is clamped at 0, so a removal can fall
			// short, and later passes try to make up the difference.
			for (int i = 0; i < 5; i++)
			{
				for (int j = 0; j < _neis.Count && Mathf.Abs(added) < Mathf.Abs(waterToAdd); j++)
				{
					int2 nei = _neis[j];
					float waterBefore = GHexes.water[nei.x, nei.y];
					GHexes.water[nei.x, nei.y] = Mathf.Max(waterBefore + Mathf.Min(waterToAdd - added, waterToAdd / _neis.Count), 0f);
					added += GHexes.water[nei.x, nei.y] - waterBefore;
				}
			}
			Debug.Log($"- Water added around {coords}: {added}/{added}");
		}
		if (bomb)
		{
			GAudio.missileAppears?.Play(int2.negative);
			SSingleton<SBomb>.Inst.BombCoords(coords);
			SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CreativeBomb"), SSceneUIOverlay.MessageType.Normal, 3f);
		}
		if (cityRemoved || popChanged_Mod != 0f)
		{
			CCity city = SSingleton<SGame>.Inst.GetCity(coords);
			if (city != null)
			{
				if (popChanged_Mod != 0f)
				{
					double popBefore = city.population;
					// Population is scaled by 2^(mod × multiplier): mod 1 doubles it, and mod -1
					// takes 1000 down to 500. Any nonzero change is at least 3, and the result
					// never drops below 3.
					double popChange = popBefore * Mathf.Pow(2f, popChanged_Mod * multiplier) - popBefore;
					popChange = Math.Sign(popChange) * Math.Max(Math.Abs(popChange), 3.0);
					city.population = Math.Max(3.0, popBefore + popChange);
					Debug.Log($"- City {city.name} modified: {popBefore} => {city.population}");
				}
				if (cityRemoved)
				{
					SSingleton<SCities>.Inst.DeleteCity(city);
					Debug.Log("City " + city.name + " removed");
				}
			}
		}
		if (cityCreated)
		{
			SSingleton<SWorld>.Inst.GetContent(coords)?.Destroy(coords);
			SSingleton<SCities>.Inst.AddCity(coords);
		}
		// A negative setMountainType turns off the mountain step.
		if (setMountainType < 0)
		{
			return;
		}
		// An index past the mountain list selects the dynamite mountain.
		CItem_GroundMountain mountain = ((setMountainType < GItems.itemsMountain.Length) ? (GItems.itemsMountain[setMountainType] as CItem_GroundMountain) : GItems.itemMountainDynamite);
		Debug.Log("set " + setMountainType + " " + mountain?.codeName + " " + mountain);
		// Only hexes that already hold a mountain, the target and its neighbors, are converted.
		if (ground is CItem_GroundMountain)
		{
			mountain.Build(coords, indexInSelection, fx: false);
		}
		int nbNeighbors = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis2, true);
		for (int k = 0; k < nbNeighbors; k++)
		{
			if (SSingleton<SWorld>.Inst.GetGround(_neis2[k]) is CItem_GroundMountain)
			{
				mountain.Build(_neis2[k], indexInSelection, fx: false);
			}
		}
	}

	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
	{
		CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coords);
		// The target must be a valid hex; population and removal modes also need a city here. City
		// creation needs an empty or auto-destructible, non-mountain hex and fewer than 15 cities.
		if (coords.Positive && GHexes.IsHex(coords) && (!cityRemoved && popChanged_Mod == 0f || content is CItem_ContentCity))
		{
			if (!cityCreated)
			{
				return true;
			}
			if ((content == null || content.isDestructibleAuto) && !GHexes.IsMountain(coords))
			{
				return GGame.cities.Count < 15;
			}
		}
		return false;
	}

	public override string GetBuildFailedInfosMessageId(int2 coords)
	{
		string buildFailedInfosMessageId = base.GetBuildFailedInfosMessageId(coords);
		if (!string.IsNullOrEmpty(buildFailedInfosMessageId))
		{
			return buildFailedInfosMessageId;
		}
		// Explains a refusal caused by the 15-city cap.
		if (cityCreated && GGame.cities.Count >= 15)
		{
			return "Message_MaxCitiesNb";
		}
		return null;
	}
}
