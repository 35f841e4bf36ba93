using System.Linq;
using Xunit;

public class StoryTests
{
	[Fact] // J37
	public void ANewPlanetOpensOnTheIntroWhichEscapeSkips()
	{
		string output = Game.Planet();  // generated, then Escape while a cinematic plays
		Assert.Contains("Play IntroCinematicText", output);
		Assert.Null(Game.Scene<SSceneCinematic>().Current);
		Assert.True(Game.Scene<SSceneHud>().Active);
	}

	[Fact] // J20
	public void AStoryDialogTypesItsTextThenNextCompletesAndClosesIt()
	{
		Game.Planet();
		CDialog welcome = GGame.dialogs[0];
		welcome.isComplete = false; // to be read again (once a level-complete message is gone)
		SSceneDialogV2 dialog = Game.Scene<SSceneDialogV2>();
		for (int i = 0; i < 400 && !(dialog.IsOpen() && dialog.textDialog.text.Length > 0); i++)
			Game.Do("frames 1");
		Assert.True(dialog.IsOpen());
		Assert.NotEqual(welcome.textLocalized, dialog.textDialog.text);   // typed letter by letter
		Game.Do("press SSceneDialogV2.OnClickNext");
		Assert.Equal(welcome.textLocalized, dialog.textDialog.text);
		Game.Do("press SSceneDialogV2.OnClickNext");
		Assert.False(dialog.IsOpen());
		Assert.True(welcome.isComplete);
	}

	[Fact] // J41, J38
	public void TheConsoleRenamesThePlanetAndTheCameraFollowsAHex()
	{
		Game.Planet();
		Game.Console("/renamePlanet Aurora");
		Assert.Equal("Aurora", GPlanet.name);
		int2 c = GGame.cities[0].center;
		Game.Console("/cameraFollow " + c.x + " " + c.y);
		Assert.IsType<CinematicCameraFollow>(Game.Scene<SSceneCinematic>().Current);
		Assert.Equal(c, ((CinematicCameraFollow)Game.Scene<SSceneCinematic>().Current).coordsWatching);
		Game.Scene<SSceneCinematic>().Current.Stop();
	}

	[Fact] // J55
	public void APopupAsksAndEnterConfirms()
	{
		Game.Planet();
		bool confirmed = false;
		Game.Scene<SSceneUIOverlay>().popup.Show("Sure?", "OK", "CANCEL", () => confirmed = true);
		Game.Do("frames 1");
		Assert.True(Game.Scene<SSceneUIOverlay>().popup.goRoot.activeSelf);
		Game.Do("key Return");
		Assert.True(confirmed);
		Assert.False(Game.Scene<SSceneUIOverlay>().popup.goRoot.activeSelf);
	}
}
