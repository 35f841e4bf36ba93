/*
 * Checks the HUD and game controls on the shared planet: the pause menu, the levels screen, infos,
 * hiding the UI, camera keys, the minimap, console stats, missiles, the dev-mode bird and speed
 * keys, and the space lift site. Each test calls Game.Planet, which makes a planet only when none
 * is played and skips the intro and dialogs. Dev-mode tests turn the mode off in a finally.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
	[Fact] // J16
	public void EscapeOpensThePauseMenuWhichPausesTheGame()
	{
		Game.Planet();
		Game.Do("key Escape");
		Assert.True(Game.Scene<SScenePause>().Active);
		// The time is read after pausing, and ten frames must leave it unchanged.
		double t = GMain.simuPlanetTime;
		Game.Do("frames 10");
		Assert.Equal(t, GMain.simuPlanetTime);
		Game.Do("press SScenePause.OnClick_Resume");
		Assert.False(Game.Scene<SScenePause>().Active);
	}

	[Fact] // J19
	public void LevelsScreenTogglesAndTheConsoleLevelsUp()
	{
		Game.Planet();
		Game.Do("press SSceneHud.OnClick_Levels");
		Assert.True(Game.Scene<SSceneLevels>().Active);
		Game.Do("press SSceneHud.OnClick_Levels");
		Assert.False(Game.Scene<SSceneLevels>().Active);
		int level = GGame.level.levelNumber;
		Game.Console("/level up");
		Assert.Equal(level + 1, GGame.level.levelNumber);
	}

	[Fact] // J21
	public void F1TogglesTheInfos()
	{
		Game.Planet();
		bool open = Game.Scene<SSceneHud_Infos>().panel.activeSelf;
		Game.Do("key F1");
		Assert.NotEqual(open, Game.Scene<SSceneHud_Infos>().panel.activeSelf);
	}

	[Fact] // J24
	public void F10HidesTheUi()
	{
		Game.Planet();
		Game.Do("key F10");
		Assert.True(GGame.hideUI);
		Game.Do("key F10");
		Assert.False(GGame.hideUI);
	}

	[Fact] // J25
	public void ArrowKeysMoveTheCamera()
	{
		Game.Planet();
		var before = GCamera.focusPosition;
		Game.Do("hold D", "frames 30", "release D");
		Assert.NotEqual(before.alpha, GCamera.focusPosition.alpha);
	}

	[Fact] // J48: the site is placed as the level whose objective is the space lift begins
	public void TheSpaceLiftSiteIsPlacedAsItsLevelBegins()
	{
		// Home leaves the played planet, so Planet makes a new one without a site.
		Game.Home();
		Game.Planet();  // a new planet: no site yet (another test places one with /spaceliftAdd)
		// The level before the one whose objective is the space lift recipe; AtLevel plays from
		// there and restores the earlier level afterwards.
		CLevel before = GGame.levels.First(l => SGame.Inst.GetLevel(l.levelNumber + 1)?.objective is CCondition_FinishSpaceLiftRecipe);
		Game.AtLevel(before.levelNumber, () =>
		{
			Assert.True(SSpaceLift.Inst.coordsOnPlanet.Negative);
			Game.Console("/level up");
			Game.Do("frames 2");
			int2 site = SSpaceLift.Inst.coordsOnPlanet;
			Assert.True(site.Positive);
			// Two frames after levelling up, the site hex holds the lift base and the minimap
			// labels it.
			Assert.Equal(GItems.spaceliftBase.id, GHexes.contentId[site.x, site.y]);
			Assert.Contains(Game.MinimapLabels(), l => l == SLoc.Get("ITEM_NAME_spacelift"));
		});
	}

	[Fact] // J49
	public void AMissileOnACityKillsPeople()
	{
		Game.Planet();
		long killed = GGame.statBombedPop;
		SBomb.Inst.BombCoords(GGame.cities[0].center);
		// After 300 fast frames on the first city, the bombed-population count must have grown.
		Game.Fast(300);
		Assert.True(GGame.statBombedPop > killed);
	}

	[Fact] // J51
	public void StatsAreListedByTheConsole()
	{
		Game.Planet();
		Assert.StartsWith("ach_first_container: ", Game.Console("/stats"));
	}

	[Fact] // J39
	public void TheBirdFollowedInDevModeIsFlownWithEAndLeftWithEscape()
	{
		Game.Planet();
		Game.Console("/var GGame.debugDevMode true");
		AnimalInfos birds = GEnvironmentFX.animals.First(a => a.canFly);
		float o2 = birds.o2Minimum;
		// The minimum is restored in the finally together with dev mode.
		birds.o2Minimum = 0;    // oxygen enough for birds
		try
		{
			// B enters animal mode, E takes control of the bird, W moves it, and Escape leaves.
			Game.Do("frames 2", "key B");
			Assert.Equal(GScene3D.ActionModes.Animal, GScene3D.actionMode);
			Transform bird = SSingleton<SEnvironmentFXAnimals>.Inst.bird.gameObject.transform;
			Game.Do("key E");
			Assert.IsType<CinematicAnimalControl>(Game.Scene<SSceneCinematic>().Current);
			Assert.True(GGame.isAnimalMode);
			Vector3 from = bird.position;
			Game.Do("hold W", "frames 30", "release W");
			Assert.NotEqual(from, bird.position);
			Game.Do("key Escape");
			Assert.False(GGame.isAnimalMode);
			Assert.Null(Game.Scene<SSceneCinematic>().Current);
		}
		finally { birds.o2Minimum = o2; Game.Console("/var GGame.debugDevMode false"); }
	}

	[Fact] // J53
	public void DevModeSpeedsThePlanetWithPageUpAndTheConsoleShowsDepotPriorities()
	{
		Game.Planet();
		Game.Console("/var GGame.debugDevMode true");
		try
		{
			// PageUp sets the time scale to 10 only while held.
			Game.Do("hold PageUp", "frames 1");
			Assert.Equal(10, GMain.simuPlanetTime_Scale);
			Game.Do("release PageUp", "frames 1");
			Assert.Equal(1, GMain.simuPlanetTime_Scale);
			bool priorities = SSceneDebug.Inst.debugPriority;
			// /debugprio flips the priority display and prints its new value.
			Assert.Equal("Show depots priority:" + !priorities, Game.Console("/debugprio"));
			Assert.Equal(!priorities, SSceneDebug.Inst.debugPriority);
		}
		finally { Game.Console("/var GGame.debugDevMode false"); }
	}

	[Fact] // J22
	public void TheHudTogglesTheMinimapWhichLabelsTheCities()
	{
		Game.Planet();
		Game.Do("press SSceneHud.OnToggle_Minimap false");
		Assert.False(Game.Scene<SSceneHud_Minimap>().Active);
		// Labels are read two frames after the minimap is turned back on.
		Game.Do("press SSceneHud.OnToggle_Minimap true", "frames 2");
		Assert.True(Game.Scene<SSceneHud_Minimap>().Active);
		Assert.Contains(Game.MinimapLabels(), l => l.EndsWith(GGame.cities[0].name));
	}
}
