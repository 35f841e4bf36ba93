using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class TerraformTests
{
	static string MouseOn(int2 c)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(GHexes.Pos(c));
		return $"mouse {Mathf.RoundToInt(p.x)} {Mathf.RoundToInt(p.y)}";
	}

	static string[] ClickOn(int2 c) => new[] { MouseOn(c), "frames 1", "click", "frames 1" };

	static int2[] HexesNearFocus(Func<int2, bool> test) =>
		SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(GCamera.focusCoords, 8, true).Where(c =>
		{
			if (!c.Positive || !GHexes.IsHex(c) || !SSingleton<SWorld>.Inst.IsOutsideOfPoles(c)) return false;
			Vector3 p = Camera.main.WorldToScreenPoint(GHexes.Pos(c));
			return p.z > 0 && p.x > 50 && p.x < 1870 && p.y > 50 && p.y < 1030 && test(c);
		}).ToArray();

	static bool FreeLand(int2 c) => !GHexes.IsMountain(c) && GHexes.water[c.x, c.y] < 0.01f && SSingleton<SWorld>.Inst.GetContent(c) == null;

	static int2 FreeLandSpot() => HexesNearFocus(c => FreeLand(c)
		&& SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(c, 2, false).All(FreeLand)).First();

	static void Clear(params string[] gives)
	{
		Game.Planet();
		for (int i = 0; i < 6 && (Game.Scene<SSceneCinematic>().Current != null || Game.Scene<SSceneDialogV2>().IsOpen()); i++)
			Game.Do("key Escape");
		foreach (string give in gives)
			Game.Console("/give " + give);
		Game.Do("key Alpha1");
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
		if (Game.Scene<SScenePause>().Active)
			Game.Do("key Escape");
		Unpick();
		SSingleton<SSelection>.Inst.UnselectAll();
	}

	static void PickItem(CItem item)
	{
		Game.Do("key Keypad0");
		int group = GSceneHud.itemGroupsInBar.Where(g => g.IsDisplayed()).ToList().IndexOf(item.uiGroup) + 1;
		Game.Do("key Keypad" + group);
		var items = GItems.items.Where(i => i != null && i.uiGroup == item.uiGroup && (i.IsItemUnlocked() || GItems.initialItems.Contains(i)) && !i.hiddenInItemBar).ToList();
		Game.Do("key Keypad" + (items.IndexOf(item) + 1));
		Assert.Same(item, GSceneHud.itemInBarSelected);
	}

	static void Unpick()
	{
		for (int i = 0; i < 4 && (Game.Scene<SScenePopup>().Active || GSceneHud.itemInBarSelected != null || GSceneHud.groupInBarSelected != null); i++)
			Game.Do("key Escape");
		Assert.False(Game.Scene<SScenePause>().Active);
	}

	static T Item<T>(string codeName) where T : CItem => (T)GItems.items.First(i => i?.codeName == codeName);

	[Fact] // J42
	public void TheTerrainToolRaisesTheClickedHexesAndCostsDirt()
	{
		Clear("pileOfDirt 50", "dynamite 50");
		var tool = Item<CItem_TerrainTool>("terrainTool");
		PlayerPrefs.SetInt("TerrainTool.buildMode", 0);
		PlayerPrefs.SetInt("TerrainTool.effectMode", 0);
		int2 spot = FreeLandSpot();
		float before = GHexes.altitude[spot.x, spot.y];
		int dirt = tool.itemPileOfDirt.nbOwned;
		PickItem(tool);
		Game.Do(MouseOn(spot), "frames 1", "key R", "key R");   // R raises the target altitude by half a unit
		Assert.Equal(1f, tool.upOffset);
		Assert.Equal(spot, GScene3D.mouseoverCoords);
		Game.Do("click", "frames 1");
		Assert.Equal(before + 1f, GHexes.altitude[spot.x, spot.y], 3);
		Assert.True(tool.itemPileOfDirt.nbOwned < dirt);

		Game.Scene<SSceneHud_Selection>().uiSelection.terrainTool.effectRadius.value = 4;   // the radius slider, kept for next time
		Assert.Equal(4, PlayerPrefs.GetInt("TerrainTool.effectRadius"));
		Game.Scene<SSceneHud_Selection>().uiSelection.terrainTool.effectRadius.value = 2;
		Unpick();
	}

	// The creative group has no keypad shortcut: the player clicks its button in the item bar, then the item's shortcut.
	static void PickCreative(CItem item)
	{
		Game.Scene<SSceneHud_ItemsBars>().GetComponentsInChildren<CUiBarElement>(true).First(e => e.ItemGroup == item.uiGroup).toggle.isOn = true;
		Game.Do("frames 1");
		var items = GItems.items.Where(i => i != null && i.uiGroup == item.uiGroup && i.IsItemUnlocked() && !i.hiddenInItemBar).ToList();
		Game.Do("key Keypad" + (items.IndexOf(item) + 1));
		Assert.Same(item, GSceneHud.itemInBarSelected);
	}

	[Fact] // J50
	public void CreativeToolsAddWaterAndCreateACity()
	{
		Clear();
		GCreativeMode.creativeOn = true;
		try
		{
			int2 spot = FreeLandSpot();
			PickCreative(Item<CItem>("creativeWaterAdd"));
			Game.Do(ClickOn(spot));
			Unpick();
			var wet = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(spot, 2, true).ToList();
			Assert.True(wet.Sum(c => GHexes.water[c.x, c.y]) > 0.9f);
			PickCreative(Item<CItem>("creativeWaterRemove"));
			Game.Do(ClickOn(spot));
			Unpick();
			Assert.True(wet.Sum(c => GHexes.water[c.x, c.y]) < 0.1f);

			int cities = GGame.cities.Count;
			int2 spot2 = HexesNearFocus(c => FreeLand(c) && SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(c, 1, true).All(FreeLand)
				&& !SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(spot, 4, true).Contains(c)).First();
			PickCreative(Item<CItem>("creativeCityAdd"));
			Game.Do(ClickOn(spot2));
			Unpick();
			Assert.Equal(cities + 1, GGame.cities.Count);
			Assert.NotNull(SSingleton<SGame>.Inst.GetCity(spot2));

			PickCreative(Item<CItem>("creativeCityRemove"));
			Game.Do(ClickOn(spot2));
			Unpick();
			Assert.Equal(cities, GGame.cities.Count);

			CItem depot = Item<CItem>("depot");   // all free: built with none owned
			depot.nbOwned = 0;
			GCreativeMode.allFree.value = 1;
			PickItem(depot);
			Game.Do(ClickOn(spot2));
			Unpick();
			Assert.Same(depot, SSingleton<SWorld>.Inst.GetContent(spot2));
		}
		finally { GCreativeMode.creativeOn = false; GCreativeMode.allFree.value = 0; }
	}

	[Fact] // J47
	public void AFarmPlantsFieldsOnTheDirtAroundIt()
	{
		Clear("farm 2");
		var farm = Item<CItem_ContentFarm>("farm");
		int2 spot = HexesNearFocus(c => FreeLand(c) && SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(c, 2, false)
			.Count(n => FreeLand(n) && SSingleton<SWorld>.Inst.GetGround(n) is CItem_GroundDirt) >= 6).First();
		if (farm.IsItemUnlocked())
		{
			PickItem(farm);
			Game.Do(ClickOn(spot));
			Unpick();
		}
		else
			farm.Build(spot, 0, false);   // not reached at this level: placed as the build would
		Assert.Same(farm, SSingleton<SWorld>.Inst.GetContent(spot));
		Game.Fast(600);
		Game.Do("key F2");
		Assert.Contains(SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(spot, farm.rangeFields, false),
			c => SSingleton<SWorld>.Inst.GetContent(c) is CItem_ContentField);
	}

	[Fact] // J46 (grass), J50 (paint ground)
	public void PaintedGrassSpreadsOnDampGroundAndDiesOnDryGround()
	{
		Clear();
		var grass = (CItem_GroundGrass)GItems.itemGrass;
		int2 spot = HexesNearFocus(c => SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(c, 3, true).All(n => FreeLand(n) && SSingleton<SWorld>.Inst.GetGround(n) is CItem_GroundDirt)).First();
		var area = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(spot, 3, true).ToList();
		GCreativeMode.creativeOn = true;
		try
		{
			PickCreative(Item<CItem>("creativePaintGrass"));
			Game.Do(ClickOn(spot));
			Unpick();
		}
		finally { GCreativeMode.creativeOn = false; }
		var painted = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(spot, 2, true).ToList();
		Assert.All(painted, c => Assert.Same(grass, SSingleton<SWorld>.Inst.GetGround(c)));

		float hexAboveAverage = SPlanet.Inst.GetTemperature(spot) - SPlanet.Inst.GetTemperatureAveragePlanet();
		GCreativeMode.temperature.value = 10 - hexAboveAverage; // a mild 10 degrees
		var proximity = area.Select(GHexes.GetWaterProximity).ToList();
		try
		{
			foreach (int2 c in area) { GHexes.water[c.x, c.y] = 0.001f; GHexes.SetWaterProximity(c, 0); } // damp ground by a shore
			Game.Do("frames 1");
			for (int i = 0; i < 40; i++)
				foreach (int2 c in painted)
					grass.Update30s_Planet(c, 30f);
			Assert.Contains(area.Except(painted), c => SSingleton<SWorld>.Inst.GetGround(c) == grass);

			foreach (int2 c in area) GHexes.water[c.x, c.y] = 0f; // dry ground
			for (int i = 0; i < 40; i++)
				grass.Update30s_Planet(spot, 30f);
			Assert.Same(GItems.itemDirt, SSingleton<SWorld>.Inst.GetGround(spot));
		}
		finally
		{
			GCreativeMode.temperature.value = GCreativeMode.temperature.defaultValue;
			for (int i = 0; i < area.Count; i++) { GHexes.water[area[i].x, area[i].y] = 0f; GHexes.SetWaterProximity(area[i], proximity[i]); }
		}
	}
}
