/*
 * Generates and plays planets through Game.Planet, then checks generated contents, the licence
 * check, the mountains option, Lua error handling, game speed keys, the HUD and the charts. The
 * unpaid-copy test swaps SStore's private static instance by reflection and restores it in
 * finally. The mountains test regenerates the planet several times, each time saving and quitting
 * first, and finishes on the middle option.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class PlanetTests
{
	[Fact] // J3, J14
	public void NewPlanetHasCitiesAndOreFieldsAndIsPlayed()
	{
		string output = Game.Planet();
		Assert.True(GGame.isPlaying);
		Assert.Contains("Loading complete", output);
		Assert.True(GGame.cities.Count >= 1);
		Assert.True(Game.Scene<SScene3D>().Active && Game.Scene<SSceneHud>().Active && Game.Scene<SSceneHud_ItemsBars>().Active);
		// The pattern requires a count that starts with a nonzero digit, so a locate result of 0
		// items fails.
		Assert.Matches(@"over [1-9]\d* items in total", Game.Console("/locate iron"));
		Assert.Matches(@"over [1-9]\d* items in total", Game.Console("/locate city0"));
	}

	[Fact] // J3: the licence check stays in force
	public void AnUnpaidCopyCannotGenerateAPlanet()
	{
		// The private static _inst field is replaced with a new SSteam, which the test treats as
		// an unpaid copy, and the original object is restored afterwards.
		FieldInfo store = typeof(SStore).GetField("_inst", BindingFlags.NonPublic | BindingFlags.Static);
		object owned = store.GetValue(null);
		store.SetValue(null, new SSteam());
		try
		{
			// Starting a new planet is given 400 frames, and the log must report a load error
			// instead of play.
			string output = Game.OutputOf("press SSceneHome.OnClick_Play", "press SScenePlay.OnNew", "press SSceneNewPlanet.OnClick_Start", "frames 400");
			Assert.Contains("Error loading game", output);
			Assert.False(GGame.isPlaying);
		}
		finally { store.SetValue(null, owned); }
	}

	[Fact] // J3: the mountains choice, from "Very few" to "Very many", on the same seed
	public void TheMountainsChoiceGivesFewerOrMoreMountains()
	{
		Game.Planet();
		var mountains = new System.Collections.Generic.Dictionary<int, int>();
		foreach (int option in new[] { 0, 4, 2 })   // the usual planet comes last: the next tests play it
		{
			Game.Do("press SSceneHud.OnClick_Pause", "press SScenePause.OnClick_SaveAndQuitToMenu");
			// The option index is passed as the argument to the mountains handler, and each
			// generation waits up to 400 steps of 5 frames.
			Game.Do("press SSceneHome.OnClick_Play", "press SScenePlay.OnNew", "press SSceneNewPlanet.OnClick_OptionMountains " + option, "press SSceneNewPlanet.OnClick_Start");
			for (int i = 0; i < 400 && !GGame.isPlaying; i++)
				Game.Do("frames 5");
			Assert.Equal(option, GPlanetOptions.mountains.value);
			// The number after "over" in the locate output is the mountain count; for example,
			// "over 12 items" gives 12.
			mountains[option] = int.Parse(System.Text.RegularExpressions.Regex.Match(Game.Console("/locate mountain"), @"over (\d+)").Groups[1].Value);
		}
		// The message prints the whole dictionary when the counts are not strictly increasing.
		Assert.True(mountains[0] < mountains[2] && mountains[2] < mountains[4], string.Join(", ", mountains));
	}

	[Fact] // J14
	public void AMistakeInALuaFileIsReportedAndTheGameGoesOn()
	{
		Game.Planet();
		string file = Path.Combine(Game.DataDir, "broken.lua");
		// Adding 1 to nil is a Lua runtime error, so the file fails when run.
		File.WriteAllText(file, "SWorld_LuaGeneration.GenerateCities(nil + 1)");
		var log = new System.Collections.Generic.List<string>();
		// Unity log messages are collected only while DoFile runs, and the handler is detached
		// right after.
		Application.LogCallback collect = (m, s, t) => log.Add(m);
		Application.logMessageReceived += collect;
		SLua.Inst.DoFile(file);
		Application.logMessageReceived -= collect;
		Assert.Contains(log, l => l.StartsWith("- Lua error:"));
		Assert.True(GGame.isPlaying);
	}

	[Fact] // J15
	public void SpeedKeysSetTheGameSpeedAndPlanetTimeFollowsIt()
	{
		Game.Planet();
		// F2 sets speed 1, and 60 frames are expected to advance planet time by about 1.0; the
		// precision argument compares to one decimal place.
		Game.Do("key F2");
		double t0 = GMain.simuPlanetTime;
		Game.Do("frames 60");
		Assert.Equal(1f, GMain.userGameSpeed);
		Assert.Equal(1.0, GMain.simuPlanetTime - t0, 1);
		Game.Do("key F4");
		Assert.Equal(5f, GMain.userGameSpeed);
		t0 = GMain.simuPlanetTime;
		Game.Do("frames 60");
		Assert.Equal(5.0, GMain.simuPlanetTime - t0, 1);
		// Space pauses at speed 0 and freezes planet time, and a second Space returns to the
		// previous speed of 5.
		Game.Do("key Space");
		Assert.Equal(0f, GMain.userGameSpeed);
		t0 = GMain.simuPlanetTime;
		Game.Do("frames 30");
		Assert.Equal(t0, GMain.simuPlanetTime);
		Game.Do("key Space");
		Assert.Equal(5f, GMain.userGameSpeed);
		Game.Do("key F3");
		Assert.Equal(2.5f, GMain.userGameSpeed);
		Game.Do("press SSceneHud.btsSpeed[1] true + SSceneHud.OnToggle_Speed 1");  // the HUD's speed toggle and the handler the scene wires to it
		Assert.Equal(1f, GMain.userGameSpeed);
	}

	[Fact] // J17
	public void HudShowsDateTemperatureAndPopulationOfThePlanet()
	{
		Game.Planet();
		var hud = Game.Scene<SSceneHud>();
		Game.Fast(20);
		string date = hud.textDate.text;
		Assert.Contains(SPlanet.Inst.GetYear().ToString(), date);
		Assert.Equal(SMisc.FormatNumberRegional(GGame.population), hud.textPopulation.text);
		Assert.Equal(string.Format(SLoc.Get("GlobalInfos_Temperature"), SPlanet.Inst.GetTemperatureAveragePlanet()), hud.textTemperature.text);
		Game.Do("frames 60");
		// The date text must change within 60 more frames.
		Assert.NotEqual(date, hud.textDate.text);
	}

	[Fact] // J18
	public void ChartsOpenAndTheirDailySeriesGrowEachDay()
	{
		Game.Planet();
		Game.Do("press SSceneHud.OnClick_Chart");
		Assert.True(Game.Scene<SSceneCharts>().Active);
		int days = GPlanet.dailyTemperature.Count;
		Game.Fast(60);
		// Fast(60) is expected to add 4 to 6 daily entries, and both daily series stay the same
		// length.
		Assert.InRange(GPlanet.dailyTemperature.Count - days, 4, 6);
		Assert.Equal(GPlanet.dailyTemperature.Count, GPlanet.dailySF6.Count);
		Game.Do("press SSceneCharts.OnClickClose");
		Assert.False(Game.Scene<SSceneCharts>().Active);
	}
}
