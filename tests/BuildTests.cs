/*
 * Drives the shared running game through the Building helpers to check building from the item bar.
 * The tests cover picking by keypad, placing on land and being refused on water, delete mode with
 * refunds, selecting by click and by rectangle, undo and redo, roads and truck lines, copying,
 * cutting, exporting and importing a selection, and the follow button. Each test starts from
 * Clear, which gives items through the console and leaves nothing picked or selected.
 * ClickBothEnds, TruckLine and SelectedDepot build the setups that several tests share. All tests
 * play on one planet, so spots come from FreeLandSpot and FreeLandAt among the hexes still free.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Building;

public class BuildTests
{
	[Fact] // J26
	public void KeypadPicksAGroupThenAnItemAndEntersBuildMode()
	{
		Clear();
		// Keypad2 then Keypad1 pick the second group shown in the bar, then its first item,
		// numbered the way PickItem numbers them.
		Game.Do("key Keypad2", "key Keypad1");
		Assert.Equal("production", GSceneHud.groupInBarSelected.codeName);
		Assert.Equal("extractor", GSceneHud.itemInBarSelected.codeName);
		// The mode is checked only after one more frame has run.
		Game.Do("frames 1");
		Assert.Equal(GScene3D.ActionModes.Build, GScene3D.actionMode);
		// PressOn finds the bar card whose item is the selected one and presses its toggleFavorite
		// member with true; the false press finds the card again by its item.
		Game.Do(Game.PressOn<CUiBarElement>(e => e.Item == GSceneHud.itemInBarSelected, "toggleFavorite", "true"));    // the card's star
		Assert.True(Item("extractor").isFavorite);
		Game.Do(Game.PressOn<CUiBarElement>(e => e.Item == Item("extractor"), "toggleFavorite", "false"));
		Assert.False(Item("extractor").isFavorite);
		// Escape lets go of the item, and Keypad0, which PickItem also presses before choosing a
		// group, leaves the group, so both bar selections end null.
		Game.Do("key Escape", "key Keypad0");
		Assert.Null(GSceneHud.itemInBarSelected);
		Assert.Null(GSceneHud.groupInBarSelected);
	}

	[Fact] // J27
	public void ClickingALandHexBuildsTheItemAndTakesOneOwned()
	{
		// The owned count is read after the give, so a build turns, for example, 5 owned into 4.
		Clear("depot 5");
		CItem depot = Item("depot");
		int owned = depot.nbOwned;
		Build(depot, FreeLandSpot());
		Assert.Equal(owned - 1, depot.nbOwned);
		Game.Do("key Escape");
	}

	[Fact] // J27: water stops buildings
	public void BuildingOnWaterFailsWithAMessage()
	{
		Clear("depot 5");
		CItem depot = Item("depot");
		int2 spot = FreeLandSpot();
		// The hex is flooded only after FreeLandSpot chose it; 1 is far over FreeLand's 0.01
		// limit, and the finally dries it so later tests can pick it again even when an assert
		// fails.
		GHexes.water[spot.x, spot.y] = 1f;
		try
		{
			PickItem(depot);
			// OutputOf captures what the click prints, where the refusal message appears.
			string output = Game.OutputOf(ClickOn(spot));
			Assert.Null(World.GetContent(spot));
			Assert.Contains(SLoc.Get("Message_TooMuchWater"), output);
		}
		finally { GHexes.water[spot.x, spot.y] = 0f; Game.Do("key Escape"); }
	}

	[Fact] // J29
	public void DeleteModeRemovesABuildingAndRefundsIt()
	{
		Clear("depot 5");
		CItem depot = Item("depot");
		int2 spot = FreeLandSpot();
		Build(depot, spot);
		// Nothing is in hand when the count is read, so the delete-mode click cannot place another
		// depot.
		Unpick();
		int owned = depot.nbOwned;
		Game.Do("key Delete");
		Assert.True(Game.Scene<SSceneHud_ItemsBars>().IsDeleteOn());
		Game.Do(ClickOn(spot));
		Assert.Null(World.GetContent(spot));
		// The count rises by one only when refunds on destroy are on, for example 4 back to 5, and
		// otherwise stays at 4.
		Assert.Equal(owned + (GItems.refundItemsOnDestroy ? 1 : 0), depot.nbOwned);
		// A second Delete turns the mode off again.
		Game.Do("key Delete");
		Assert.False(Game.Scene<SSceneHud_ItemsBars>().IsDeleteOn());
	}

	[Fact] // J29, J31: a city is neither deleted nor moved
	public void ACityIsNeitherDeletedNorCutAndMoved()
	{
		Clear();
		int2 center = GGame.cities[0].center;
		CItem city = World.GetContent(center);
		int owned = city.nbOwned;
		Game.Do("key Delete");
		Game.Do(ClickOn(center));
		// Delete mode is left before the next click, which only selects the city for Ctrl+X.
		Game.Do("key Delete");
		Assert.Same(city, World.GetContent(center));
		Assert.Equal(owned, city.nbOwned);
		Game.Do(ClickOn(center));
		Game.Do("hold LeftControl", "key X", "release LeftControl");
		Assert.NotEqual(GScene3D.ActionModes.Drag, GScene3D.actionMode);
		Game.Do("key Escape");
		Assert.Same(city, World.GetContent(center));
	}

	[Fact] // J30
	public void ClickingABuildingSelectsItAndShowsItsPanel()
	{
		Clear("depot 5");
		int2 spot = FreeLandSpot();
		Build(Item("depot"), spot);
		Unpick();
		Game.Do(ClickOn(spot));
		Assert.Contains(SSingleton<SSelection>.Inst.selection, s => s.coords == spot);
		Assert.True(Game.Scene<SSceneHud_Selection>().Active);
		// Escape is pressed only when the popup is open, and the selection must survive it; only
		// the next Escape empties the selection.
		if (Game.Scene<SScenePopup>().Active)
			Game.Do("key Escape");   // the depot asks for its item first
		Assert.Contains(SSingleton<SSelection>.Inst.selection, s => s.coords == spot);
		Game.Do("key Escape");
		Assert.Empty(SSingleton<SSelection>.Inst.selection);
	}

	[Fact] // J30: a drag with the left button over buildings selects them
	public void ARectangleDragSelectsTheBuildingsInIt()
	{
		Clear("depot 5");
		// FreeLandSpot(2) keeps two rings of free land around a, and b lies exactly two hexes away
		// inside that ring, so both depots fit.
		int2 a = FreeLandSpot(2), b = FreeLandAt(a, 2);
		Build(Item("depot"), a);
		Build(Item("depot"), b);
		Unpick();
		Vector3 pa = Camera.main.WorldToScreenPoint(GHexes.Pos(a)), pb = Camera.main.WorldToScreenPoint(GHexes.Pos(b));
		// The drag runs from 60 pixels below and left of both screen points to 60 above and right,
		// so the rectangle covers both; points at (400,300) and (460,340) give a drag from
		// (340,240) to (520,400).
		string output = Game.OutputOf($"mouse {Mathf.Min(pa.x, pb.x) - 60} {Mathf.Min(pa.y, pb.y) - 60}", "hold Mouse0",
			$"mouse {Mathf.Max(pa.x, pb.x) + 60} {Mathf.Max(pa.y, pb.y) + 60}", "frames 3");
		// RectSelect is checked while the button is still held, after three frames.
		Assert.Equal(GScene3D.ActionModes.RectSelect, GScene3D.actionMode);
		// The outputs of the drag and the release are joined, so the exception check covers both.
		output += Game.OutputOf("release Mouse0", "frames 1");
		Assert.DoesNotContain("Exception", output);
		Assert.Contains(SSingleton<SSelection>.Inst.selection, s => s.coords == a);
		Assert.Contains(SSingleton<SSelection>.Inst.selection, s => s.coords == b);
		Game.Do("key Escape");
	}

	[Fact] // J33
	public void CtrlZUndoesABuildAndCtrlShiftZRedoesIt()
	{
		Clear("depot 5");
		CItem depot = Item("depot");
		int2 spot = FreeLandSpot();
		Build(depot, spot);
		Unpick();
		// The modifier keys are released in the reverse order of holding.
		Game.Do("hold LeftControl", "key Z", "release LeftControl");
		Assert.Null(World.GetContent(spot));
		Game.Do("hold LeftControl", "hold LeftShift", "key Z", "release LeftShift", "release LeftControl");
		Assert.Same(depot, World.GetContent(spot));
	}

	// Roads and lines: the item picked, then a click on each end.
	static void ClickBothEnds(CItem item, int2 start, int2 end)
	{
		PickItem(item);
		Game.Do(ClickOn(start));
		// The end is reached by moving the mouse and waiting two frames before the click.
		Game.Do(MouseOn(end), "frames 2", "click", "frames 1");
		Unpick();
	}

	[Fact] // J34
	public void ClickingTwoHexesBuildsARoadAlongThePath()
	{
		Clear("road 20");
		CItem road = Item("road");
		int2 start = FreeLandSpot();
		// The end lies exactly three hexes from the start.
		int2 end = FreeLandAt(start, 3);
		ClickBothEnds(road, start, end);
		Assert.Same(road, World.GetContent(start));
		Assert.Same(road, World.GetContent(end));
	}

	// A road between two free hexes, then a truck line clicked on both ends.
	static CLine TruckLine(out int2 start, out int2 end)
	{
		// Roads, trucks and stops are given so both ClickBothEnds calls have items to place.
		Clear("road 20", "truck 4", "truckStop 4");
		start = FreeLandSpot();
		end = FreeLandAt(start, 4);
		ClickBothEnds(Item("road"), start, end);
		// Null slots in GWays.lines are not counted, so a new line adds exactly one, and the last
		// non-null entry is that line.
		int lines = GWays.lines.Count(l => l != null);
		ClickBothEnds(Item("truck"), start, end);
		Assert.Equal(lines + 1, GWays.lines.Count(l => l != null));
		return GWays.lines.Last(l => l != null);
	}

	[Fact] // J35
	public void ClickingBothEndsOfARoadMakesALineWithItsTruck()
	{
		CLine line = TruckLine(out int2 start, out int2 end);
		Assert.IsAssignableFrom<CItem_WayStop>(World.GetContent(start));
		Assert.IsAssignableFrom<CItem_WayStop>(World.GetContent(end));
		Assert.NotEmpty(line.vehicles);
		// Sixty frames at the fastest speed are enough for the first truck to be placed.
		Game.Fast(60);
		Assert.True(line.vehicles[0].placed);   // on the loop, waiting at the first stop for the containers to carry
	}

	[Fact] // J36
	public void TheStopPanelAddsATruckInvertsAndRemovesTheLine()
	{
		CLine line = TruckLine(out int2 start, out int2 end);
		Game.Do(ClickOn(start));
		int trucks = line.vehicles.Count;
		// The stop's panel adds a truck, then inverts the line, then destroys it.
		Game.Do("press SSceneHud_Selection.uiSelection.valueModifiable.buttonAdd");
		Assert.Equal(trucks + 1, line.vehicles.Count);
		Game.Do("press SSceneHud_Selection.uiSelection.vehicles.btInverse");
		// After the inversion the hex clicked second is the first stop.
		Assert.Equal(end, line.stops[0].coords);
		int lines = GWays.lines.Count(l => l != null);
		Game.Do("press SSceneHud_Selection.uiSelection.vehicles.btDestroy");
		Assert.Equal(lines - 1, GWays.lines.Count(l => l != null));

		// the selection still holds the stop, now with no line: R (its second action) finds none
		Assert.DoesNotContain("Exception", Game.OutputOf("key R"));
		Game.Do("key Escape");
	}

	// A depot built and selected, and a free spot away from it.
	static (int2 spot, int2 to) SelectedDepot()
	{
		Clear("depot 5");
		int2 spot = FreeLandSpot(2);
		Build(Item("depot"), spot);
		Unpick();
		Game.Do("frames 20", MouseOn(spot), "frames 1", "click", "frames 1");  // not a double click, which selects all the depots
		if (Game.Scene<SScenePopup>().Active)
			Game.Do("key Escape");   // the depot asks for its item first
		Assert.Single(SSingleton<SSelection>.Inst.selection);
		// The target is free land with a free ring around it and lies outside the depot's
		// three-hex range, so nothing placed there touches the depot's surroundings.
		int2 to = HexesNearFocus(c => FreeLand(c) && World.GetNeighborsCoordsRange(c, 1, false).All(FreeLand)
			&& !World.GetNeighborsCoordsRange(spot, 3, true).Contains(c)).First();
		return (spot, to);
	}

	[Fact] // J31
	public void CtrlCDuplicatesTheSelectionWhereThePlayerClicksAndCtrlXMovesIt()
	{
		var (spot, to) = SelectedDepot();
		Game.Do("hold LeftControl", "key C", "release LeftControl");
		Assert.Equal(GScene3D.ActionModes.Duplicate, GScene3D.actionMode);
		Game.Do(ClickOn(to));
		Assert.Same(Item("depot"), World.GetContent(to));
		Assert.Same(Item("depot"), World.GetContent(spot));
		Game.Do("key Escape");
		SSingleton<SSelection>.Inst.UnselectAll();
		Game.Do(ClickOn(spot));
		Game.Do("hold LeftControl", "key X", "release LeftControl");
		Assert.Equal(GScene3D.ActionModes.Drag, GScene3D.actionMode);
		// The move target must lie outside two rings around the copy and have a free ring of its
		// own.
		int2 free = HexesNearFocus(c => FreeLand(c) && !World.GetNeighborsCoordsRange(to, 2, true).Contains(c)
			&& World.GetNeighborsCoordsRange(c, 1, false).All(FreeLand)).First();
		Game.Do(ClickOn(free));
		Assert.Same(Item("depot"), World.GetContent(free));
		Assert.Null(World.GetContent(spot));
	}

	[Fact] // J32
	public void ShiftCExportsTheSelectionAndShiftVImportsIt()
	{
		var (spot, to) = SelectedDepot();
		Game.Do("hold LeftShift", "key C", "release LeftShift");
		Game.Do("key Escape");
		SSingleton<SSelection>.Inst.UnselectAll();
		// The mouse rests on the target for a frame before Shift+V, and the click then places the
		// imported selection.
		Game.Do(MouseOn(to), "frames 1", "hold LeftShift", "key V", "release LeftShift");
		Assert.Equal(GScene3D.ActionModes.Duplicate, GScene3D.actionMode);
		Game.Do(ClickOn(to));
		Assert.Same(Item("depot"), World.GetContent(to));
		Game.Do("key Escape");

		// A TextEditor puts a plain string on the clipboard as another program would, so the
		// import must report an invalid paste.
		var otherProgram = new TextEditor { text = "not a selection" };
		otherProgram.SelectAll();
		otherProgram.Copy();
		string output = Game.OutputOf("hold LeftShift", "key V", "release LeftShift");
		Assert.Contains(SLoc.Get("Message_PasteFromClipboardInvalid"), output);
	}

	[Fact] // J38: the follow button of a truck stop's panel; a depot's shows only in dev mode
	public void TheFollowButtonMakesTheCameraFollowATruckOfTheSelectedStop()
	{
		SelectedDepot();
		// On a depot the press is only logged and starts no cinematic.
		Assert.Contains("Player: button ", Game.OutputOf("press SSceneHud_Selection.uiSelection.buttonFollowCamera.button"));
		Assert.Null(Game.Scene<SSceneCinematic>().Current);
		Game.Do("key Escape");

		CLine line = TruckLine(out int2 start, out _);
		Game.Do(ClickOn(start));
		Game.Do("press SSceneHud_Selection.uiSelection.buttonFollowCamera.button");
		var follow = Assert.IsType<CinematicCameraFollow>(Game.Scene<SSceneCinematic>().Current);
		Assert.Contains(follow.vehicleFollowing, line.vehicles);
		// Stop ends the follow, so later tests find no current cinematic.
		follow.Stop();
		Game.Do("key Escape");
	}

	[Fact] // J29: Backspace deletes what is selected
	public void BackspaceDeletesTheSelectedBuilding()
	{
		var (spot, _) = SelectedDepot();
		Game.Do("key Backspace");
		Assert.Null(World.GetContent(spot));
		// Backspace also empties the selection.
		Assert.Empty(SSingleton<SSelection>.Inst.selection);
	}

	[Fact] // J29: a stop whose line has trucks is deleted only with Shift held
	public void AStopWithTrucksIsDeletedOnlyWithShift()
	{
		TruckLine(out int2 start, out int2 _);
		Game.Do("key Delete");
		string output = Game.OutputOf(ClickOn(start));
		Assert.IsAssignableFrom<CItem_WayStop>(World.GetContent(start));
		// The first delete-mode click on a stop whose line has trucks leaves it in place and
		// prints the need-Shift message.
		Assert.Contains(SLoc.Get("Message_NeedShiftToDestroy"), output);
		Game.Do("hold LeftShift");
		Game.Do(ClickOn(start));
		// Shift is released before Delete, which leaves delete mode.
		Game.Do("release LeftShift", "key Delete");
		// Only the stop's removal is checked, not that the hex is empty.
		Assert.False(World.GetContent(start) is CItem_WayStop);
	}
}
