/*
 * Tests that drive the game through scripted input strings passed to Game.Do and then check world
 * state: the terrain tool, the creative tools, farms with a silo, and how painted grass spreads.
 * Each test starts from Clear, picks an item, aims or clicks at a hex, and then calls Unpick. The
 * tests share global state (GHexes, GCreativeMode, PlayerPrefs), so flags and values they change
 * are reset in finally blocks or set back afterwards.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Building;

public class TerraformTests
{
	[Fact] // J42
	public void TheTerrainToolRaisesTheClickedHexesAndCostsDirt()
	{
		Clear("pileOfDirt 50", "dynamite 50");
		var tool = Item<CItem_TerrainTool>("terrainTool");
		// The saved prefs are set to other modes first, so the modes in use depend on the panel
		// presses below.
		PlayerPrefs.SetInt("TerrainTool.buildMode", (int)CItem_TerrainTool.BuildModeType.Line);
		PlayerPrefs.SetInt("TerrainTool.effectMode", (int)CItem_TerrainTool.EffectModeType.Smooth);
		int2 spot = FreeLandSpot(2);
		float before = GHexes.altitude[spot.x, spot.y];
		int dirt = tool.itemPileOfDirt.nbOwned;
		PickItem(tool);
		Game.Do("frames 1", "press SSceneHud_Selection.uiSelection.terrainTool.buildMode[0]",   // the panel's Point and Flatten modes
			"press SSceneHud_Selection.uiSelection.terrainTool.effectMode[0]");
		// Two presses at half a unit each give the upOffset of 1 checked next.
		Game.Do(MouseOn(spot), "frames 1", "key R", "key R");   // R raises the target altitude by half a unit
		Assert.Equal(1f, tool.upOffset);
		// Confirms the cursor is over the chosen hex before clicking, so the altitude check reads
		// the hex that was changed.
		Assert.Equal(spot, GScene3D.mouseoverCoords);
		Game.Do("click", "frames 1");
		// Compared to three decimal places.
		Assert.Equal(before + 1f, GHexes.altitude[spot.x, spot.y], 3);
		Assert.True(tool.itemPileOfDirt.nbOwned < dirt);

		Game.Do("press SSceneHud_Selection.uiSelection.terrainTool.effectRadius 4");   // the radius slider, kept for next time
		Assert.Equal(4, PlayerPrefs.GetInt("TerrainTool.effectRadius"));
		// The radius is saved in PlayerPrefs, so it is set back to 2 for later runs.
		Game.Do("press SSceneHud_Selection.uiSelection.terrainTool.effectRadius 2");
		Unpick();
	}

	// A creative tool picked, used on a hex, put back.
	static void UseCreative(CItem tool, int2 c)
	{
		// Pick, click and unpick in that order, so the tool is put back before the caller checks
		// the result.
		PickCreative(tool);
		Game.Do(ClickOn(c));
		Unpick();
	}

	[Fact] // J50
	public void CreativeToolsAddWaterAndCreateACity()
	{
		Clear();
		Game.Do("key Space");   // paused: the water stays where it is put
		// The finally block turns creative mode and all-free off even if an assert fails.
		GCreativeMode.creativeOn = true;
		try
		{
			int2 spot = FreeLandSpot(2);
			UseCreative(Item("creativeWaterAdd"), spot);
			var wet = World.GetNeighborsCoordsRange(spot, 2, true).ToList();
			// Water is summed over the hex and its neighbours up to two rings out.
			Assert.True(wet.Sum(c => GHexes.water[c.x, c.y]) > 0.9f);
			UseCreative(Item("creativeWaterRemove"), spot);
			Assert.True(wet.Sum(c => GHexes.water[c.x, c.y]) < 0.1f);

			int cities = GGame.cities.Count;
			// The city hex needs a free ring around it and must lie more than four hexes from the
			// watered spot.
			int2 spot2 = HexesNearFocus(c => FreeLand(c) && World.GetNeighborsCoordsRange(c, 1, true).All(FreeLand)
				&& !World.GetNeighborsCoordsRange(spot, 4, true).Contains(c)).First();
			UseCreative(Item("creativeCityAdd"), spot2);
			Assert.Equal(cities + 1, GGame.cities.Count);
			Assert.NotNull(SSingleton<SGame>.Inst.GetCity(spot2));

			UseCreative(Item("creativeCityRemove"), spot2);
			Assert.Equal(cities, GGame.cities.Count);

			CItem depot = Item("depot");   // all free: built with none owned
			depot.nbOwned = 0;
			// With all-free on, Build succeeds even though zero depots are owned.
			GCreativeMode.allFree.value = 1;
			Build(depot, spot2);
			Unpick();
			Assert.Same(depot, World.GetContent(spot2));
		}
		finally { GCreativeMode.creativeOn = false; GCreativeMode.allFree.value = 0; }
	}

	[Fact] // J47
	public void AFarmPlantsFieldsOnTheDirtAroundItAndASiloLinksToFarms()
	{
		Clear("farm 2", "silo 1");
		Game.AtLevel(3, () =>   // farms and silos are unlocked there
		{
			var farm = Item<CItem_ContentFarm>("farm");
			// The farm needs at least six free dirt hexes within two rings to plant fields on.
			int2 spot = HexesNearFocus(c => FreeLand(c) && World.GetNeighborsCoordsRange(c, 2, false)
				.Count(n => FreeLand(n) && World.GetGround(n) is CItem_GroundDirt) >= 6).First();
			Build(farm, spot);
			Build(farm, FreeLandAt(spot, 3));
			PickItem(Item("silo"));
			string output = Game.OutputOf(MouseOn(FreeLandAt(spot, 2)), "frames 2");   // the silo links to the farms in range while placed
			Unpick();
			// Any exception text logged while the silo is placed fails the test.
			Assert.DoesNotContain("Exception", output);
			Game.Fast(600);
			Game.Do("key F2");
			Assert.Contains(World.GetNeighborsCoordsRange(spot, farm.rangeFields, false),
				c => World.GetContent(c) is CItem_ContentField);
		});
	}

	[Fact] // J46 (grass), J50 (paint ground)
	public void PaintedGrassSpreadsOnDampGroundAndDiesOnDryGround()
	{
		Clear();
		Game.Do("key Space");   // paused: only the updates below change the ground
		var grass = (CItem_GroundGrass)GItems.itemGrass;
		// All hexes within three rings are free dirt, so the grass has room to spread.
		int2 spot = HexesNearFocus(c => World.GetNeighborsCoordsRange(c, 3, true).All(n => FreeLand(n) && World.GetGround(n) is CItem_GroundDirt)).First();
		var area = World.GetNeighborsCoordsRange(spot, 3, true).ToList();
		GCreativeMode.creativeOn = true;
		try
		{
			UseCreative(Item("creativePaintGrass"), spot);
		}
		finally { GCreativeMode.creativeOn = false; }
		// The paint covers two rings, which leaves the third ring of the area unpainted for
		// checking the spread.
		var painted = World.GetNeighborsCoordsRange(spot, 2, true).ToList();
		Assert.All(painted, c => Assert.Same(grass, World.GetGround(c)));

		float hexAboveAverage = SPlanet.Inst.GetTemperature(spot) - SPlanet.Inst.GetTemperatureAveragePlanet();
		// The hex's lead over the planet average is subtracted: a hex 4 above the average gives 6,
		// so the hex itself sits near 10.
		GCreativeMode.temperature.value = 10 - hexAboveAverage; // a mild 10 degrees
		// Saved so the finally block can restore each hex's water proximity.
		var proximity = area.Select(GHexes.GetWaterProximity).ToList();
		try
		{
			foreach (int2 c in area) { GHexes.water[c.x, c.y] = 0.001f; GHexes.SetWaterProximity(c, 0); } // damp ground by a shore
			Game.Do("frames 1");
			// Forty updates of 30 seconds on every painted hex.
			for (int i = 0; i < 40; i++)
				foreach (int2 c in painted)
					grass.Update30s_Planet(c, 30f);
			Assert.Contains(area.Except(painted), c => World.GetGround(c) == grass);

			foreach (int2 c in area) GHexes.water[c.x, c.y] = 0f; // dry ground
			for (int i = 0; i < 40; i++)
				grass.Update30s_Planet(spot, 30f);
			Assert.Same(GItems.itemDirt, World.GetGround(spot));
		}
		finally
		{
			GCreativeMode.temperature.value = GCreativeMode.temperature.defaultValue;
			// Water is set to zero, and proximity goes back to the saved values.
			for (int i = 0; i < area.Count; i++) { GHexes.water[area[i].x, area[i].y] = 0f; GHexes.SetWaterProximity(area[i], proximity[i]); }
		}
	}
}
