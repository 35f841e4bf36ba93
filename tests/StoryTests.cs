using System.Linq;
using Xunit;
using static Building;

public class StoryTests
{
	[Fact] // J37
	public void ANewPlanetOpensOnTheIntroWhichEscapeSkips()
	{
		string output = Game.Planet();  // generated, then Escape while a cinematic plays
		Assert.Contains("Play IntroCinematicText", output);
		// After Escape, no cinematic is left current and the HUD is shown.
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
		// Waits up to 400 frames for the dialog to open with its first letters typed.
		for (int i = 0; i < 400 && !(dialog.IsOpen() && dialog.textDialog.text.Length > 0); i++)
			Game.Do("frames 1");
		Assert.True(dialog.IsOpen());
		Assert.NotEqual(welcome.textLocalized, dialog.textDialog.text);   // typed letter by letter
		// The first Next shows the whole text at once; the second closes the dialog and marks it
		// complete.
		Game.Do("press SSceneDialogV2.OnClickNext");
		Assert.Equal(welcome.textLocalized, dialog.textDialog.text);
		Game.Do("press SSceneDialogV2.OnClickNext");
		Assert.False(dialog.IsOpen());
		Assert.True(welcome.isComplete);
	}

	[Fact] // J41: a city renamed from its panel's button, a landmark named in its panel, the planet from the console
	public void ThePlayerNamesACityALandmarkAndThePlanet()
	{
		Clear("landmark 1");
		CCity city = GGame.cities[0];
		Game.Do(ClickOn(city.center));
		// The two frames let the new name reach the city and the minimap.
		Game.Do("press SSceneHud_Selection.uiSelection.button.button", "press SSceneUIOverlay.popup.inputField Arcadia", "press SSceneUIOverlay.popup.buttonConfirm", "frames 2");
		Assert.Equal("Arcadia", city.name);
		Assert.Contains("Player: ", Game.OutputOf("press SSceneUIOverlay.popup.inputField Ghost", "press SSceneUIOverlay.popup.buttonConfirm"));   // the popup is closed
		Assert.Equal("Arcadia", city.name);
		Assert.Contains(Game.MinimapLabels(), l => l.EndsWith("Arcadia"));
		Clear();    // the popup's field lets go of the keys

		int2 spot = FreeLandSpot();
		Build(Item("landmark"), spot);
		Unpick();
		Game.Do(ClickOn(spot));
		Game.Do("press SSceneHud_Selection.uiSelection.input.input Tower", "frames 2");
		Assert.Contains(Game.MinimapLabels(), l => l.EndsWith("Tower"));
		Game.Do("key Escape");

		Game.Console("/renamePlanet Aurora");
		Assert.Equal("Aurora", GPlanet.name);
	}

	[Fact] // J55
	public void APopupAsksAndEnterConfirms()
	{
		Game.Planet();
		bool confirmed = false;
		// Only the confirm callback sets the flag, so Return is shown to choose OK.
		Game.Scene<SSceneUIOverlay>().popup.Show("Sure?", "OK", "CANCEL", () => confirmed = true);
		Game.Do("frames 1");
		Assert.True(Game.Scene<SSceneUIOverlay>().popup.goRoot.activeSelf);
		Game.Do("key Return");
		Assert.True(confirmed);
		Assert.False(Game.Scene<SSceneUIOverlay>().popup.goRoot.activeSelf);
	}
}
