/*
 * Tests the options screen, key rebinding, language choice and the mods list, driven through Game.
 * Row finds an option's widget by its index in GOptions.listOptions for the tab, so the
 * container's children must be in that list's order. The tests write PlayerPrefs and mod folders
 * to disk. Each one therefore ends by resetting to default or by deleting its mods: NewMod adds a
 * mod through the mods screen, and DeleteMods removes every listed mod and closes that screen.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OptionsTests
{
	// The widget row of an option in the open tab
	static Transform Row(COption option, GOptions.OptionCategory tab)
	{
		// Array.IndexOf returns -1 when the option is not in that tab's list, and -1 is not a
		// valid child index.
		return Game.Scene<SSceneOptions>().container.GetChild(System.Array.IndexOf(GOptions.listOptions[(int)tab], option));
	}

	/// <summary>
	/// Key buttons are named from one, so slot i = 0 is "Button1".
	/// </summary>
	static Toggle KeyToggle(CInput input, int i) => Row(input, GOptions.OptionCategory.Controls).Find("Button" + (i + 1)).GetComponent<Toggle>();

	[Fact] // J8
	public void AGraphicsOptionAppliesAndIsReadBackAfterClosing()
	{
		Game.Home();
		string output = Game.OutputOf("press SSceneHome.OnClick_Options", "press SSceneOptions.OnClickTab 1");
		// Each list option in tab 1 must have logged the text of its current dropdown entry when
		// the tab opened.
		foreach (COptionList list in GOptions.listOptions[1].OfType<COptionList>())
			Assert.Contains("[SceneOptions] " + list.Dropdown.options[list.value].text, output);   // each list shows its value
		// Setting Dropdown.value directly applies the option at once: vsync index 2 gives
		// vSyncCount 2, and fpsMax index 1 gives a target of 30 frames per second.
		GOptions.vsync.Dropdown.value = 2;
		GOptions.fpsMax.Dropdown.value = 1;
		Assert.Equal(2, QualitySettings.vSyncCount);
		Assert.Equal(30, Application.targetFrameRate);
		Game.Do("press SSceneOptions.OnClose");
		Assert.False(Game.Scene<SSceneOptions>().Active);
		// Closing the screen writes each option to PlayerPrefs under "OPTION_" plus its name.
		Assert.Equal(2, PlayerPrefs.GetInt("OPTION_vsync"));
		// The value is zeroed first, so reading 2 afterwards proves Init loaded it from
		// PlayerPrefs rather than keeping the value in memory.
		GOptions.vsync.value = 0;
		SOptions.Inst.Init();    // as the next start reads them
		Assert.Equal(2, GOptions.vsync.value);
		Assert.Equal(1, GOptions.fpsMax.value);

		// Resetting and closing restores vsync 0 in both QualitySettings and PlayerPrefs, so later
		// tests start from defaults.
		Game.Do("press SSceneHome.OnClick_Options", "press SSceneOptions.OnClickTab 1", "press SSceneOptions.OnClick_ResetToDefault", "press SSceneOptions.OnClose");
		Assert.Equal(0, QualitySettings.vSyncCount);
		Assert.Equal(0, PlayerPrefs.GetInt("OPTION_vsync"));
	}

	[Fact] // J8: the saved options are in force at the next start, before Options is opened
	public void SavedOptionsAreInForceAtTheNextStart()
	{
		Game.Home();
		Game.Do("press SSceneHome.OnClick_Options", "press SSceneOptions.OnClickTab 1");
		GOptions.fullscreen_v2.Dropdown.value = 2;
		Game.Do("press SSceneOptions.OnClose");
		try
		{
			// A second process started on the same data directory must apply the saved fullscreen
			// mode at startup, without opening Options.
			var (_, output) = Game.RunPlayer("frames 5\nquit\n", Game.DataDir);   // the program started again with the same data
			Assert.Contains("- Apply fullscreenmode=ExclusiveFullScreen", output);
		}
		finally { Game.Do("press SSceneHome.OnClick_Options", "press SSceneOptions.OnClickTab 1", "press SSceneOptions.OnClick_ResetToDefault", "press SSceneOptions.OnClose"); }
	}

	[Fact] // J9
	public void TheNextKeyRebindsAndDuplicatesAreFlagged()
	{
		Game.Home();
		Game.Do("press SSceneHome.OnClick_Options", "press SSceneOptions.OnClickTab 2");
		// Turning on the toggle for the first copy key puts input into waiting mode after one
		// frame.
		KeyToggle(GInputs.copy, 0).isOn = true;
		Game.Do("frames 1");
		Assert.True(GInputs.IsWaitingForInputBinding);
		// Copy now uses V, and the next checks expect paste's first key to be flagged as a
		// duplicate, both by CheckDuplicate and by the duplicate text colour.
		Game.Do("key V");
		Assert.Equal(KeyCode.V, GInputs.copy[0]);
		Assert.False(GInputs.IsWaitingForInputBinding);
		Assert.True(Game.Scene<SSceneOptions>().CheckDuplicate(GInputs.paste, 0));
		Assert.Equal(GColors.inputDuplicatedText.ColorGamma, KeyToggle(GInputs.paste, 0).GetComponentInChildren<Text>().color);

		KeyToggle(GInputs.escape, 0).isOn = true;
		// Escape cannot be rebound: the click leaves it bound to Escape and logs the localized
		// refusal message, and the toggle is then turned off by hand.
		string output = Game.OutputOf("frames 1", "click 0");
		Assert.Equal(KeyCode.Escape, GInputs.escape[0]);
		Assert.Contains(SLoc.Get("Message_ImpossibleInputChange"), output);
		KeyToggle(GInputs.escape, 0).isOn = false;

		// Reset to default puts copy back on C before the screen closes.
		Game.Do("press SSceneOptions.OnClick_ResetToDefault", "press SSceneOptions.OnClose");
		Assert.Equal(KeyCode.C, GInputs.copy[0]);
		Assert.False(Game.Scene<SSceneOptions>().Active);
	}

	[Fact] // J10
	public void ChoosingALanguageSwitchesTheColumnAndFallsBackToEnglish()
	{
		Game.Home();
		Game.Do("press SSceneHome.OnClick_Options", "press SSceneOptions.OnClickTab 0");
		int french = GLoc.langages.FindIndex(l => l.steamAPI == "french");
		// The dropdown is set directly rather than through Game.Do, so CaptureLog collects the
		// console output that the language change writes.
		string output = CaptureLog(() => Row(GOptions.language, GOptions.OptionCategory.General).GetComponentInChildren<Dropdown>().value = french);
		Assert.Contains("Language=french", output);
		Assert.Contains("colId=5", output);
		// The item name still reads in English after switching to French, as the fallback the test
		// expects.
		Assert.Equal("Dirt", SLoc.Get("ITEM_NAME_dirt"));
		Game.Do("press SSceneOptions.OnClose");
		Assert.Equal("french", PlayerPrefs.GetString("OPTION_language"));
		// Language and localization are reset so later tests read English strings.
		GOptions.language.Reset();
		SLoc.Localize();
	}

	/// <summary>
	/// Console.Out is swapped for a StringWriter and restored in finally even if the action throws,
	/// so the result holds only what the action wrote.
	/// </summary>
	static string CaptureLog(System.Action action)
	{
		var console = System.Console.Out;
		var output = new StringWriter();
		System.Console.SetOut(output);
		try { action(); }
		finally { System.Console.SetOut(console); }
		return output.ToString();
	}

	static CMod NewMod(string title, string lua = null)
	{
		Game.OwnTheGame();
		Game.Do("press SSceneHome.OnClick_Mods", "press SSceneMods.OnClick_NewMod", "type " + title);
		// Find returns the first mod with that title, so titles must be unique among existing
		// mods.
		CMod mod = GMods.mods.Find(m => m.title == title);
		if (lua != null)
			File.WriteAllText(Path.Combine(mod.path, "mod.lua"), lua);
		return mod;
	}

	static void DeleteMods()
	{
		// The list is copied first because each delete removes the mod from GMods.mods during the
		// loop.
		foreach (CMod mod in GMods.mods.ToList())
			Game.Do(Game.PressOn<CUiMod>(r => r.mod == mod, "OnDelete"), "key Return");   // confirmed in the popup
		Game.Do("press SSceneMods.OnClose");
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);    // the popup's field had the focus
	}

	[Fact] // J12
	public void NewModCreatesTheSkeletonFolder()
	{
		Game.Home();
		CMod mod = NewMod("Skeleton");
		Assert.True(File.Exists(mod.path + "/mod.lua"));
		Assert.Contains("sumneko.lua", File.ReadAllText(mod.path + "/.vscode/extensions.json"));
		Assert.Contains("/Lua", File.ReadAllText(mod.path + "/.vscode/settings.json"));
		// Exactly one row of the mods screen must show the new mod.
		Assert.Single(Game.Scene<SSceneMods>().GetComponentsInChildren<CUiMod>(), ui => ui.mod == mod);
		DeleteMods();
		Assert.False(Directory.Exists(mod.path));
	}

	[Fact] // J11
	public void ModsAreToggledAndReorderedAndListedAgainAtTheNextStart()
	{
		Game.Home();
		CMod a = NewMod("ModA"), b = NewMod("ModB");
		// Mod A is switched off, and mod B is left active.
		Game.Do(Game.PressOn<CUiMod>(r => r.mod == a, "OnToggle", "false"));
		Game.Do(Game.PressOn<CUiMod>(r => r.mod == b, "OnBeginDrag"));    // row B dragged over row A
		Game.Do(Game.PressOn<CUiMod>(r => r.mod == a, "OnPointerEnter"));
		Game.Do(Game.PressOn<CUiMod>(r => r.mod == b, "OnEndDrag"));
		Assert.True(GMods.mods.IndexOf(b) < GMods.mods.IndexOf(a));
		Assert.Contains("Application.OpenURL: file://" + a.path, Game.OutputOf(Game.PressOn<CUiMod>(r => r.mod == a, "OnClickFolder")));

		SMods.Inst.Init();    // the next start, store initialised
		CMod a2 = GMods.mods.Find(m => m.title == "ModA"), b2 = GMods.mods.Find(m => m.title == "ModB");
		Assert.False(a2.active);
		Assert.True(b2.active);
		Assert.True(GMods.mods.IndexOf(b2) < GMods.mods.IndexOf(a2));
		DeleteMods();
	}

	[Fact] // J13
	public void AnActiveModsLuaChangesAnItemOnLoadAndLuaErrorsAreLogged()
	{
		Game.Planet();
		// The Content mod sets depot range to 9 and prints a marker, while the Broken mod indexes
		// a nil local and fails at runtime.
		NewMod("Content", "depot.range = 9\nprint('- content mod')\n");
		NewMod("Broken", "local x = nil\nx.y = 1\n");
		Game.Do("press SSceneMods.OnClose");
		// After F5 and F8, the loop polls in 5-frame steps, up to 400 times, until the game plays
		// again, adding the log of each step.
		string output = Game.OutputOf("key F5", "key F8");
		for (int i = 0; i < 400 && !GGame.isPlaying; i++)
			output += Game.OutputOf("frames 5");
		Assert.Contains("- content mod", output);
		Assert.Contains("- Lua error:", output);
		// The items list may hold null entries, hence the null-conditional access.
		Assert.Equal(9, ((CItem_ContentDepot)GItems.items.Find(it => it?.codeName == "depot")).range);
		Game.Do("press SSceneHome.OnClick_Mods");
		DeleteMods();
	}
}
