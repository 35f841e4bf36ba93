using System.Linq;
using Xunit;

public class StoryTests
{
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
