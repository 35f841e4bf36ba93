using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BuildTests
{
	// The screen point of a hex, where the player puts the mouse.
	static string MouseOn(int2 c)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(GHexes.Pos(c));
		return $"mouse {Mathf.RoundToInt(p.x)} {Mathf.RoundToInt(p.y)}";
	}

	static string[] ClickOn(int2 c) => new[] { MouseOn(c), "frames 1", "click", "frames 1" };

	// Hexes near the camera focus, on screen, that pass the test.
	static int2[] HexesNearFocus(Func<int2, bool> test) =>
		SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(GCamera.focusCoords, 16, true).Where(c =>
		{
			if (!c.Positive || !GHexes.IsHex(c) || !SSingleton<SWorld>.Inst.IsOutsideOfPoles(c)) return false;
			Vector3 p = Camera.main.WorldToScreenPoint(GHexes.Pos(c));
			return p.z > 0 && p.x > 50 && p.x < 1870 && p.y > 50 && p.y < 1030 && test(c);
		}).ToArray();

	static bool FreeLand(int2 c) => !GHexes.IsMountain(c) && GHexes.water[c.x, c.y] < 0.01f && SSingleton<SWorld>.Inst.GetContent(c) == null;

	// A free land hex whose neighbours are free land too.
	static int2 FreeLandSpot() => HexesNearFocus(c => FreeLand(c)
		&& SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(c, 1, false).All(FreeLand)).First();

	// The planet with nothing picked nor selected, after the console gave the items.
	static void Clear(params string[] gives)
	{
		Game.Planet();
		for (int i = 0; i < 6 && (Game.Scene<SSceneCinematic>().Current != null || Game.Scene<SSceneDialogV2>().IsOpen()); i++)
			Game.Do("key Escape");  // the intro is skipped, the story dialogs are read
		foreach (string give in gives)
			Game.Console("/give " + give);
		Game.Do("key Alpha1");  // the camera goes to the first city
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);   // the console's field lets go of the keys
		if (Game.Scene<SScenePause>().Active)
			Game.Do("key Escape");
		Unpick();
		SSingleton<SSelection>.Inst.UnselectAll();
	}

	static void PickItem(CItem item)
	{
		Game.Do("key Keypad0");
		int group = GSceneHud.itemGroupsInBar.Where(g => g.showInItemBar).ToList().IndexOf(item.uiGroup) + 1;
		Game.Do("key Keypad" + group);
		var items = GItems.items.Where(i => i != null && i.uiGroup == item.uiGroup && (i.IsItemUnlocked() || GItems.initialItems.Contains(i)) && !i.hiddenInItemBar).ToList();
		Game.Do("key Keypad" + (items.IndexOf(item) + 1));
		Assert.Same(item, GSceneHud.itemInBarSelected);
	}

	// Escape out of the item's popup and the item bar.
	static void Unpick()
	{
		for (int i = 0; i < 4 && (Game.Scene<SScenePopup>().Active || GSceneHud.itemInBarSelected != null || GSceneHud.groupInBarSelected != null); i++)
			Game.Do("key Escape");
		Assert.False(Game.Scene<SScenePause>().Active);
	}

	static CItem Item(string codeName) => GItems.items.First(i => i?.codeName == codeName);

	[Fact] // J26
	public void KeypadPicksAGroupThenAnItemAndEntersBuildMode()
	{
		Clear();
		Game.Do("key Keypad2", "key Keypad1");
		Assert.Equal("production", GSceneHud.groupInBarSelected.codeName);
		Assert.Equal("extractor", GSceneHud.itemInBarSelected.codeName);
		Game.Do("frames 1");
		Assert.Equal(GScene3D.ActionModes.Build, GScene3D.actionMode);
		Game.Do("key Escape", "key Keypad0");
		Assert.Null(GSceneHud.itemInBarSelected);
		Assert.Null(GSceneHud.groupInBarSelected);
	}

	[Fact] // J27
	public void ClickingALandHexBuildsTheItemAndTakesOneOwned()
	{
		Clear("depot 5");
		CItem depot = Item("depot");
		int owned = depot.nbOwned;
		PickItem(depot);
		int2 spot = FreeLandSpot();
		Game.Do(ClickOn(spot));
		Assert.Same(depot, SSingleton<SWorld>.Inst.GetContent(spot));
		Assert.Equal(owned - 1, depot.nbOwned);
		Game.Do("key Escape");
	}

	[Fact] // J27: water stops buildings
	public void BuildingOnWaterFailsWithAMessage()
	{
		Clear("depot 5");
		CItem depot = Item("depot");
		int2 spot = FreeLandSpot();
		GHexes.water[spot.x, spot.y] = 1f;
		try
		{
			PickItem(depot);
			string output = Game.OutputOf(ClickOn(spot));
			Assert.Null(SSingleton<SWorld>.Inst.GetContent(spot));
			Assert.Contains(SLoc.Get("Message_TooMuchWater"), output);
		}
		finally { GHexes.water[spot.x, spot.y] = 0f; Game.Do("key Escape"); }
	}

	[Fact] // J29
	public void DeleteModeRemovesABuildingAndRefundsIt()
	{
		Clear("depot 5");
		CItem depot = Item("depot");
		PickItem(depot);
		int2 spot = FreeLandSpot();
		Game.Do(ClickOn(spot));
		Unpick();
		int owned = depot.nbOwned;
		Game.Do("key Delete");
		Assert.True(Game.Scene<SSceneHud_ItemsBars>().IsDeleteOn());
		Game.Do(ClickOn(spot));
		Assert.Null(SSingleton<SWorld>.Inst.GetContent(spot));
		Assert.Equal(owned + (GItems.refundItemsOnDestroy ? 1 : 0), depot.nbOwned);
		Game.Do("key Delete");
		Assert.False(Game.Scene<SSceneHud_ItemsBars>().IsDeleteOn());
	}

	[Fact] // J30
	public void ClickingABuildingSelectsItAndShowsItsPanel()
	{
		Clear("depot 5");
		CItem depot = Item("depot");
		int2 spot = FreeLandSpot();
		PickItem(depot);
		Game.Do(ClickOn(spot));
		Unpick();
		Game.Do(ClickOn(spot));
		Assert.Contains(SSingleton<SSelection>.Inst.selection, s => s.coords == spot);
		Assert.True(Game.Scene<SSceneHud_Selection>().Active);
		if (Game.Scene<SScenePopup>().Active)
			Game.Do("key Escape");   // the depot asks for its item first
		Assert.Contains(SSingleton<SSelection>.Inst.selection, s => s.coords == spot);
		Game.Do("key Escape");
		Assert.Empty(SSingleton<SSelection>.Inst.selection);
	}

	[Fact] // J33
	public void CtrlZUndoesABuildAndCtrlShiftZRedoesIt()
	{
		Clear("depot 5");
		CItem depot = Item("depot");
		PickItem(depot);
		int2 spot = FreeLandSpot();
		Game.Do(ClickOn(spot));
		Assert.Same(depot, SSingleton<SWorld>.Inst.GetContent(spot));
		Unpick();
		Game.Do("hold LeftControl", "key Z", "release LeftControl");
		Assert.Null(SSingleton<SWorld>.Inst.GetContent(spot));
		Game.Do("hold LeftControl", "hold LeftShift", "key Z", "release LeftShift", "release LeftControl");
		Assert.Same(depot, SSingleton<SWorld>.Inst.GetContent(spot));
	}

	[Fact] // J34
	public void ClickingTwoHexesBuildsARoadAlongThePath()
	{
		Clear("road 20");
		CItem road = Item("road");
		int2 start = FreeLandSpot();
		int2 end = HexesNearFocus(c => FreeLand(c) && SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(start, 3, false).Contains(c)
			&& !SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(start, 2, true).Contains(c)).First();
		PickItem(road);
		Game.Do(ClickOn(start));
		Game.Do(MouseOn(end), "frames 2", "click", "frames 1");
		Unpick();
		Assert.Same(road, SSingleton<SWorld>.Inst.GetContent(start));
		Assert.Same(road, SSingleton<SWorld>.Inst.GetContent(end));
	}

	[Fact] // J35
	public void ClickingBothEndsOfARoadMakesALineWithItsTruck()
	{
		Clear("road 20", "truck 4", "truckStop 4");
		int2 start = FreeLandSpot();
		int2 end = HexesNearFocus(c => FreeLand(c) && SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(start, 4, false).Contains(c)
			&& !SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(start, 3, true).Contains(c)).First();
		PickItem(Item("road"));
		Game.Do(ClickOn(start));
		Game.Do(MouseOn(end), "frames 2", "click", "frames 1");
		Unpick();
		int lines = GWays.lines.Count(l => l != null);
		PickItem(Item("truck"));
		Game.Do(ClickOn(start));
		Game.Do(MouseOn(end), "frames 2", "click", "frames 1");
		Unpick();
		Assert.IsAssignableFrom<CItem_WayStop>(SSingleton<SWorld>.Inst.GetContent(start));
		Assert.IsAssignableFrom<CItem_WayStop>(SSingleton<SWorld>.Inst.GetContent(end));
		CLine line = GWays.lines.Last(l => l != null);
		Assert.Equal(lines + 1, GWays.lines.Count(l => l != null));
		Assert.NotEmpty(line.vehicles);
		Game.Fast(60);
		Assert.True(line.vehicles[0].placed);   // on the loop, waiting at the first stop for the containers to carry
	}
}
