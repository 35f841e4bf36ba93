using System;
using System.Linq;
using UnityEngine;
using Xunit;

// What the player does on the planet to build: point at hexes, pick items in the item bar and in popups.
public static class Building
{
	public static SWorld World => SSingleton<SWorld>.Inst;

	// The screen point of a hex, where the player puts the mouse.
	public static string MouseOn(int2 c)
	{
		// WorldToScreenPoint gives pixels with depth in z; the mouse action takes whole pixels, so
		// x and y are rounded.
		Vector3 p = Camera.main.WorldToScreenPoint(GHexes.Pos(c));
		return $"mouse {Mathf.RoundToInt(p.x)} {Mathf.RoundToInt(p.y)}";
	}

	/// <summary>
	/// One frame after moving the mouse and one after the click, so the game takes in each step
	/// before the next.
	/// </summary>
	public static string[] ClickOn(int2 c) => new[] { MouseOn(c), "frames 1", "click", "frames 1" };

	// Hexes around the centre (not the centre), on screen, that pass the test.
	public static int2[] HexesNear(int2 center, int range, Func<int2, bool> test) =>
		World.GetNeighborsCoordsRange(center, range, false).Where(c =>
		{
			// The range can yield coordinates off the grid or at the poles; these are dropped
			// before GHexes.Pos is called.
			if (!c.Positive || !GHexes.IsHex(c) || !World.IsOutsideOfPoles(c)) return false;
			Vector3 p = Camera.main.WorldToScreenPoint(GHexes.Pos(c));
			// z > 0 drops hexes behind the camera, on the far side of the planet, whose projection
			// can still fall inside the screen bounds. Hexes must also lie more than 50 pixels
			// inside the bounds 1870 by 1030.
			return p.z > 0 && p.x > 50 && p.x < 1870 && p.y > 50 && p.y < 1030 && test(c);
		}).ToArray();

	/// <summary>
	/// Only hexes within 16 of the camera focus are tried.
	/// </summary>
	public static int2[] HexesNearFocus(Func<int2, bool> test) => HexesNear(GCamera.focusCoords, 16, test);

	/// <summary>
	/// Water under 0.01 counts as dry ground.
	/// </summary>
	public static bool FreeLand(int2 c) => !GHexes.IsMountain(c) && GHexes.water[c.x, c.y] < 0.01f && World.GetContent(c) == null;

	// A free land hex whose neighbours up to the margin are free land too (away from what other tests built).
	public static int2 FreeLandSpot(int margin = 1) => HexesNearFocus(c => FreeLand(c)
		&& World.GetNeighborsCoordsRange(c, margin, false).All(FreeLand)).First();

	// A free land hex at that distance from the start.
	public static int2 FreeLandAt(int2 start, int distance) => HexesNearFocus(c => FreeLand(c)
		&& World.GetNeighborsCoordsRange(start, distance, false).Contains(c)
		&& !World.GetNeighborsCoordsRange(start, distance - 1, true).Contains(c)).First();

	// The planet with nothing picked nor selected, after the console gave the items, the camera on the first city.
	public static void Clear(params string[] gives)
	{
		Game.Planet();
		foreach (string give in gives)
			Game.Console("/give " + give);
		Game.Do("key Alpha1");
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);   // the console's field lets go of the keys
		// Escape only when the pause menu is open, because Escape on the world opens it.
		if (Game.Scene<SScenePause>().Active)
			Game.Do("key Escape");
		Unpick();
		SSingleton<SSelection>.Inst.UnselectAll();
	}

	// Keypad: the group (numbered among the groups of the bar), then the item.
	public static void PickItem(CItem item)
	{
		Game.Do("key Keypad0");
		// The keypad number is the group's 1-based place among the groups shown in the bar. The
		// third shown group gives Keypad3; a group not shown gives -1 + 1 = Keypad0.
		int group = GSceneHud.itemGroupsInBar.Where(g => g.showInItemBar).ToList().IndexOf(item.uiGroup) + 1;
		Game.Do("key Keypad" + group);
		PickInGroup(item);
	}

	static void PickInGroup(CItem item)
	{
		// Rebuilds the group's order as the bar lists it: unlocked or initial items not hidden.
		// The keypad number is the item's 1-based place there.
		var items = GItems.items.Where(i => i != null && i.uiGroup == item.uiGroup && (i.IsItemUnlocked() || GItems.initialItems.Contains(i)) && !i.hiddenInItemBar).ToList();
		Game.Do("key Keypad" + (items.IndexOf(item) + 1));
		Assert.Same(item, GSceneHud.itemInBarSelected);
	}

	// The creative group has no keypad shortcut: the player clicks its button in the item bar, then the item's card.
	public static void PickCreative(CItem item)
	{
		Game.Do("frames 1");   // the bar shows the creative group once creative is on
		Game.Do(Game.PressOn<CUiBarElement>(e => e.ItemGroup == item.uiGroup, "toggle", "true"));
		Game.Do(Game.PressOn<CUiBarElement>(e => e.Item == item, "toggle", "true"));
		Assert.Same(item, GSceneHud.itemInBarSelected);
	}

	public static void Build(CItem item, int2 c)
	{
		PickItem(item);
		Game.Do(ClickOn(c));
		Assert.Same(item, World.GetContent(c));
	}

	// The player clicks the item (or recipe output) in the open pick popup.
	public static void PickInPopup(CItem item)
	{
		Assert.True(Game.Scene<SScenePopup>().Active);
		Game.Do(Game.PressOn<CUiItem>(u => u.item == item && u.transform.IsChildOf(Game.Scene<SScenePopup>().transform), "button"));
	}

	// Escape out of the item's popup and the item bar.
	public static void Unpick()
	{
		// At most 4 Escapes, so a state that Escape does not leave cannot loop forever. The pause
		// check below catches an Escape too many.
		for (int i = 0; i < 4 && (Game.Scene<SScenePopup>().Active || GSceneHud.itemInBarSelected != null || GSceneHud.groupInBarSelected != null); i++)
			Game.Do("key Escape");
		Assert.False(Game.Scene<SScenePause>().Active);
	}

	/// <summary>
	/// Null entries are skipped. First throws on an unknown code name, and the cast throws on the
	/// wrong type.
	/// </summary>
	public static T Item<T>(string codeName) where T : CItem => (T)GItems.items.First(i => i?.codeName == codeName);

	public static CItem Item(string codeName) => Item<CItem>(codeName);
}
