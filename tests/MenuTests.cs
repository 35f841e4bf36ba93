/*
 * Exercises the home menu through the Game test driver, which presses buttons, keys and frames by
 * script and returns the log text or lets the test read a scene's Active flag. The first test
 * starts a separate player process from a script and checks its exit code and log, while the
 * others drive the in-process game from Game.Home. The kiosk test changes shared static state
 * (GGame.isPGW and the trailer's cycleLength) and puts it back in a finally block, so later tests
 * see the normal build.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	[Fact] // J1
	public void StartShowsTheHomeMenuWithTheBuildVersionAndQuitEndsTheProgram()
	{
		// Help is pressed 30 frames after Quit, and the assertions then expect exit code 0 and no
		// "Player:" line in the log.
		var (exitCode, output) = Game.RunPlayer("frames 30\npress SSceneHome.OnClick_Quit\nframes 30\npress SSceneHome.OnClick_Help\n");
		Assert.Equal(0, exitCode);
		Assert.Contains("Init scene SceneHome", output);
		Assert.Contains("[SceneHome] Version 1.0 build 1000", output);
		Assert.Contains("Application.Quit", output);
		Assert.DoesNotContain("Player:", output);
	}

	[Fact] // J2
	public void HomeLinksOpenTheirAddresses()
	{
		string output = Game.OutputOf("press SSceneHome.OnClick_Link_Wiki", "press SSceneHome.OnClick_Link_Twitch");
		Assert.Contains("Application.OpenURL: https://planbterraform.wiki.gg/wiki/Plan_B_Terraform_Wiki", output);
		Assert.Contains("Application.OpenURL: https://www.twitch.tv/gaddygames", output);
	}

	[Fact] // J2
	public void HelpOpensAndCloses()
	{
		Game.Home();
		Game.Do("press SSceneHome.OnClick_Help");
		Assert.True(Game.Scene<SSceneHelp>().Active);
		Game.Do("press SSceneHelp.OnClose");
		Assert.False(Game.Scene<SSceneHelp>().Active);
	}

	[Fact] // J2
	public void CreditsAndWordleShowTheirContent()
	{
		Game.Home();
		Game.Do("press SSceneHome.OnClick_Credits");
		Assert.True(Game.Scene<SSceneCredits>().Active);
		Game.Do("press SSceneCredits.OnClose");
		Assert.False(Game.Scene<SSceneCredits>().Active);
		string output = Game.OutputOf("press SSceneHome.OnClick_Wordle");
		Assert.Contains("Getting best wordle words ...", output);
		Assert.Contains("- Best wordle words", output);
	}

	[Fact] // J54
	public void TheKioskTrailerPlaysAfterFiveIdleSecondsAndAKeyStopsIt()
	{
		Game.Home();
		SSceneTrailer trailer = Game.Scene<SSceneTrailer>();
		// The trailer's cycle length is kept here so the finally block can restore it for other
		// tests.
		long cycle = trailer.cycleLength;
		GGame.isPGW = true;
		trailer.Activate(); // as the kiosk build starts
		trailer.cycleLength = 1;    // every second of the show's cycle may start the trailer
		try
		{
			// The console command sets the trailer's side, which is checked before any playback.
			Game.Console("/right");
			Assert.Equal(SSceneTrailer.Side.Right, trailer.side);
			// Space counts as activity, so 200 frames later the trailer must still be stopped.
			Game.Do("key Space", "frames 200");
			Assert.False(trailer.videoPlayer.isPlaying);
			Game.Do("frames 200");  // 5 s idle
			Assert.True(trailer.videoPlayer.isPlaying);
			// Any key, not only Space, stops a playing trailer.
			Game.Do("key A");
			Assert.False(trailer.videoPlayer.isPlaying);
		}
		finally { GGame.isPGW = false; trailer.cycleLength = cycle; trailer.Deactivate(); }
	}
}
