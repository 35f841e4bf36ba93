using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
	[Fact] // J16
	public void EscapeOpensThePauseMenuWhichPausesTheGame()
	{
		Game.Planet();
		Game.Do("key Escape", "key Escape", "key Escape");
		Assert.True(Game.Scene<SScenePause>().Active);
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

	[Fact] // J48
	public void TheConsolePlacesTheSpaceLift()
	{
		Game.Planet();
		Game.Console("/spaceliftAdd");
		Assert.True(SSpaceLift.Inst.coordsOnPlanet.Positive);
		Assert.Equal(GItems.spaceliftBase.id, GHexes.contentId[SSpaceLift.Inst.coordsOnPlanet.x, SSpaceLift.Inst.coordsOnPlanet.y]);
	}

	[Fact] // J49
	public void AMissileOnACityKillsPeople()
	{
		Game.Planet();
		long killed = GGame.statBombedPop;
		SBomb.Inst.BombCoords(GGame.cities[0].center);
		Game.Fast(300);
		Assert.True(GGame.statBombedPop > killed);
	}

	[Fact] // J51
	public void StatsAreListedByTheConsole()
	{
		Game.Planet();
		Assert.StartsWith("ach_first_container: ", Game.Console("/stats"));
	}
}
