/*
 * Tests saving, autosaving, loading, the load screen, and the refusal of broken or old saves. Save
 * files are named from the planet name, an underscore, a slot name and ".save", inside SaveFolder.
 * WaitLoaded polls in 5-frame steps until the game plays or the log reports a load error, so a
 * failed load returns early. The tests write to the real save folder, and files they create on
 * purpose are deleted in finally blocks.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

public class SaveTests
{
	static string SaveFolder => SSaveUtils.Inst.GetSaveFolder();

	static string WaitLoaded(string output)
	{
		// Polling stops after 400 steps either way, so callers must check isPlaying themselves.
		for (int i = 0; i < 400 && !GGame.isPlaying && !output.Contains("Error loading game"); i++)
			output += Game.OutputOf("frames 5");
		return output;
	}

	[Fact] // J6
	public void F5QuickSavesAndShiftF5SavesUnderTheTypedName()
	{
		Game.Planet();
		string output = Game.OutputOf("key F5");
		Assert.Contains("Planet saved", output);
		Assert.True(File.Exists(Path.Combine(SaveFolder, GPlanet.name + "_QuickSave.save")));

		// Shift with F5 asks for a name, and the typed "Before" becomes the slot; the popup must
		// be closed afterwards.
		Game.Do("hold LeftShift", "key F5", "release LeftShift", "type Before");
		Assert.True(File.Exists(Path.Combine(SaveFolder, GPlanet.name + "_Before.save")));
		Assert.False(SSceneUIOverlay.Inst.popup.goRoot.activeSelf);
	}

	[Fact] // J6: every 300 s of play
	public void TheGameAutoSaves()
	{
		Game.Planet();
		string file = Path.Combine(SaveFolder, GPlanet.name + "_AutoSave1.save");
		// The file is deleted first so that its existence afterwards proves a new autosave.
		File.Delete(file);
		// The private timer is set just under the 300 s period, so 10 frames cross it and trigger
		// AutoSave1.
		typeof(SGame).GetField("_autoSaveTimer", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(SGame.Inst, 299.9f);
		Game.Do("frames 10");
		Assert.True(File.Exists(file));
	}

	[Fact] // J6, J4: what is saved loads back identically
	public void SaveAndQuitThenContinueRestoresTheWorld()
	{
		Game.Planet();
		Game.Fast(60);
		Game.Do("press SSceneHud.OnClick_Pause", "press SScenePause.OnClick_SaveAndQuitToMenu");
		Assert.True(File.Exists(Path.Combine(SaveFolder, GPlanet.name + "_QuitSave.save")));
		// Cast flattens the multidimensional arrays into one sequence, so the whole grids compare
		// element by element after the reload.
		float[] altitudes = GHexes.altitude.Cast<float>().ToArray();
		float[] water = GHexes.water.Cast<float>().ToArray();
		byte[] contents = GHexes.contentId.Cast<byte>().ToArray();
		string[] cities = GGame.cities.Select(c => c.name).ToArray();
		long population = GGame.population;
		string name = GPlanet.name;
		int day = SPlanet.Inst.GetDay();
		double time = GMain.simuPlanetTime;
		// The name is cleared so the equality check after loading proves it came from the save
		// file.
		GPlanet.name = null;

		string output = WaitLoaded(Game.OutputOf("press SSceneHome.OnClick_Play", "press SScenePlay.OnContinue"));
		Assert.True(GGame.isPlaying);
		Assert.Contains("Planet loaded", output);
		Assert.DoesNotContain("Play IntroCinematicText", output);     // no intro
		Assert.Equal(name, GPlanet.name);
		Assert.Equal(altitudes, GHexes.altitude.Cast<float>().ToArray());
		Assert.Equal(water, GHexes.water.Cast<float>().ToArray());
		Assert.Equal(contents, GHexes.contentId.Cast<byte>().ToArray());
		Assert.Equal(cities, GGame.cities.Select(c => c.name).ToArray());
		Assert.Equal(population, GGame.population);
		Assert.Equal(day, SPlanet.Inst.GetDay());
		Assert.InRange(GMain.simuPlanetTime, time, time + 0.5);     // the loaded time, and the few frames played since
	}

	[Fact] // J5
	public void TheLoadScreenListsPlanetsLoadsAndDeletesASave()
	{
		Game.Planet();
		Game.Do("key F5");
		string name = GPlanet.name;
		string output = Game.OutputOf("press SSceneHud.OnClick_Pause", "press SScenePause.OnClick_SaveAndQuitToMenu", "press SSceneHome.OnClick_Play", "press SScenePlay.OnChoose");
		var rows = Game.Scene<SSceneChooseLoad>().saveRef.GetComponentsInChildren<CUiSavePlanetInfos>();
		// The load screen shows one row per planet returned by GetPlanetSavesByDate.
		Assert.Equal(SSaveUtils.Inst.GetPlanetSavesByDate().Count, rows.Length);
		Assert.Contains("[SceneChooseLoad] QuitSave - ", output);    // the row shows its newest save
		Assert.Contains("Application.OpenURL: file://" + SaveFolder, Game.OutputOf("press SSceneChooseLoad.OnFolder"));

		// the planet's QuickSave chosen in its row's dropdown, then deleted, confirmed in the popup
		CUiSavePlanetInfos row = Assert.Single(rows, r => r.textName.text == name);
		// This is the index of the QuickSave entry in the row's dropdown, or -1 if there is none.
		int quick = row.dropdownSaves.options.FindIndex(o => o.text.StartsWith("QuickSave - "));
		Game.Do(Game.PressOn<CUiSavePlanetInfos>(r => r == row, "toggle", "true"));
		Assert.Contains("[SceneChooseLoad] QuickSave - ", Game.OutputOf(Game.PressOn<CUiSavePlanetInfos>(r => r == row, "dropdownSaves", quick.ToString())));
		// Return confirms the delete popup; only the selected QuickSave is removed, and QuitSave
		// stays.
		Game.Do("press SSceneChooseLoad.OnDelete", "key Return");
		Assert.False(File.Exists(Path.Combine(SaveFolder, name + "_QuickSave.save")));
		Assert.True(File.Exists(Path.Combine(SaveFolder, name + "_QuitSave.save")));

		Game.Do(Game.PressOn<CUiSavePlanetInfos>(r => r.textName.text == name, "toggle", "true"));
		output = WaitLoaded(Game.OutputOf("press SSceneChooseLoad.OnPlay"));
		Assert.True(GGame.isPlaying);
		Assert.Equal(name, GPlanet.name);
		Assert.False(Game.Scene<SSceneChooseLoad>().Active);
	}

	[Fact] // J7
	public void ABrokenSaveGivesALoadingErrorAndTheHomeMenu()
	{
		Game.Planet();
		Game.Do("key F5");
		string name = GPlanet.name;
		string broken = Path.Combine(SaveFolder, name + "_Broken.save");
		byte[] data = File.ReadAllBytes(Path.Combine(SaveFolder, name + "_QuickSave.save"));
		// The copy keeps only the first half of the bytes; for example, a 1000-byte save becomes
		// 500 bytes.
		File.WriteAllBytes(broken, data.Take(data.Length / 2).ToArray());
		try
		{
			// The load starts from the pause menu, and a failed load must end on the home scene
			// with no play.
			Game.Do("press SSceneHud.OnClick_Pause", "press SScenePause.OnClick_Load");
			Game.Do(Game.PressOn<CUiSavePlanetInfos>(r => r.textName.text == name, "toggle", "true"));
			string output = WaitLoaded(Game.OutputOf("press SSceneChooseLoad.OnPlay"));
			Assert.Contains("Loading failed", output);
			Assert.False(GGame.isPlaying);
			Assert.True(Game.Scene<SSceneHome>().Active);
		}
		finally { File.Delete(broken); }
	}

	[Fact] // J7: a save of a too old build is refused
	public void ASaveOfAnOldBuildIsRefused()
	{
		Game.Home();
		string old = Path.Combine(SaveFolder, "Oldplanet_QuickSave.save");
		using (var w = new CBinaryWriter(File.Create(old)))
		{
			// A short header is written field by field for a planet named Oldplanet, with "0.9" as
			// its version string.
			w.Write("SAVE FILE"); w.Write("0.9"); w.Write(900); w.Write(0f); w.Write(1); w.Write(0L); w.Write("Oldplanet"); w.Write(1); w.Write(0);
		}
		try
		{
			Game.Do("press SSceneHome.OnClick_Play");
			// Continue is not offered while this old save is in the folder.
			Assert.False(SLoad.Inst.CanContinue());
			Game.Do("press SScenePlay.OnChoose");
			CUiSavePlanetInfos row = Game.Scene<SSceneChooseLoad>().saveRef.GetComponentsInChildren<CUiSavePlanetInfos>().Single(r => r.textName.text == "Oldplanet");
			Assert.Contains("Save of an old version", row.textWarning.text);
			// SetFilename chooses the file directly instead of through its row's toggle.
			string output = WaitLoaded(Game.OutputOf("press SSceneChooseLoad.SetFilename " + old, "press SSceneChooseLoad.OnPlay"));
			Assert.Contains("Loading failed: Save of an old version", output);
			Assert.True(Game.Scene<SSceneHome>().Active);
		}
		finally { File.Delete(old); }
	}
}
