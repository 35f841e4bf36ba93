/*
 * Decides whether a forest item can live on a hex and scores how suitable a hex is. Check runs its
 * tests in a fixed order: occupancy or dead state, then soil, water, temperature and shore
 * proximity. It returns the first failing Result, so an earlier failure hides any later one.
 * GetViability returns 0 for hexes that fail a quick water filter. Otherwise it builds a score
 * from the temperature of every day of the year.
 */
using UnityEngine;

using static CItem_ContentForest;

[MoonSharp.Interpreter.MoonSharpUserData]
public class CLifeConditions
{
	public enum Result
	{
		OK = 0,
		Dormant = 1,
		Dead = 2,
		TooCold = 3,
		TooHot = 4,
		TooDry = 5,
		TooWet = 6,
		TooClose = 7,
		WrongSoil = 8,

		HexOccupied = 9,

		TooFarFromShore = 10,
		TooCloseToShore = 11,
	}

	public float waterMin = GWater.waterWetDepthMin;
	public float waterMax = GWater.waterDepthMin;
	public float temperatureMin = -100;
	public float temperatureMax = 30;
	public float temperatureGrow = -70;
	public int waterProximityMin;
	public int waterProximityMax = 1;
	private static int2[] _neis = new int2[7];  // Reusable to not generate garbage

	public Result Check(CItem item, int2 coords, bool checkForNewTreeSlot = false, State checkForDeadState = State._0_Baby, bool acceptGrass = true)
	{
		if (checkForNewTreeSlot)
		{
			if (GHexes.contentId[coords.x, coords.y] != 0)
			{
				// Note: there is a small bug that a new tree wont be used for a tree in middle of falling down to place it
				CItem_ContentForest existingTree = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentForest;
				if (existingTree != null)
				{
					State state = (State)existingTree.dataState.GetValue(coords);
					// A dead tree leaves the slot free. So does a falling or wintering tree other
					// than the item being placed. Any other tree, or any non-forest content,
					// blocks it.
					if (state != State._7_Dead && (state != State._4_Fall || existingTree == item) && (state != State._5_Winter || existingTree == item))
						return Result.HexOccupied;
				}
				else
					return Result.HexOccupied;
			}
		}
		else if (checkForDeadState == State._7_Dead)
			return Result.Dead;

		// Soil
		int groundId = GHexes.groundId[coords.x, coords.y];
		if (groundId != GItems.itemDirt.id && !(groundId == GItems.itemGrass.id && acceptGrass))
			return Result.WrongSoil;

		// Water
		float water = GHexes.water[coords.x, coords.y];
		if (water < waterMin)
			return Result.TooDry;
		if (water > waterMax)
			return Result.TooWet;

		// Temperature
		float temperature = SSingleton<SPlanet>.Inst.GetTemperature(coords);
		if (temperature < temperatureMin)
			return Result.TooCold;
		if (temperature > temperatureMax)
			return Result.TooHot;
		// Temperatures at or above temperatureMin but below temperatureGrow are survivable but too
		// cold to grow.
		if (temperature < temperatureGrow)
			return Result.Dormant;

		// Water proximity
		int proximity = GHexes.GetWaterProximity(coords);
		// Subtracts 0 or 1 by the parity of SMisc.RandomInt, never going below 0. For example,
		// proximity 2 may become 1 and then pass the default max of 1.
		proximity = Mathf.Max(0, proximity - (SMisc.RandomInt(coords.x, coords.y, 0) % 2)); // Add a bit of variability
		if (proximity < waterProximityMin)
			return Result.TooFarFromShore;
		if (proximity > waterProximityMax)
			return Result.TooCloseToShore;

		return Result.OK;
	}

	public float GetViability(CItem_ContentForest item, int2 coords)
	{
		// Fast check basic criteria
		if (coords.Negative || !GHexes.IsHex(coords))
			return 0;
		float water = GHexes.water[coords.x, coords.y];
		// The water bounds come from this instance, while the proximity bounds come from
		// item.lifeConditions.
		if (water < waterMin || water > waterMax || GHexes.GetWaterProximity(coords) > item.lifeConditions.waterProximityMax || GHexes.GetWaterProximity(coords) < item.lifeConditions.waterProximityMin)
			return 0;

		// Complete check
		float isOKPerc = 0;
		float isOrGrowPerc = 0;
		for (int d = 0; d < GPlanet.daysPerYear; d++)
		{
			float temperature = SSingleton<SPlanet>.Inst.GetTemperatureOfDay(coords, d);
			isOKPerc += (temperature > temperatureMin && temperature < temperatureMax ? 1 : 0) / (float)GPlanet.daysPerYear;
			isOrGrowPerc += (temperature > temperatureGrow && temperature < temperatureMax ? 1 : 0) / (float)GPlanet.daysPerYear;
		}
		// Both bounds are strict here, unlike Check. With all days in range (isOKPerc 1) and half
		// of them warm enough to grow (isOrGrowPerc 0.5), the score is 0.5*1 + 0.5*0.75 = 0.875.
		// An isOKPerc of 0.5 or less zeroes the first term, so a hex passing the fast check scores
		// at least 0.25.
		return 0.5f * Mathf.Clamp01(2 * (isOKPerc - 0.5f)) + 0.5f * (0.5f + 0.5f * isOrGrowPerc);
		// A forest must not go through temperatures too extreme
	}
}
