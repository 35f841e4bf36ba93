using System;
using System.IO;
using Xunit;

public class PlanetTests
{
	[Fact] // J3
	public void NewPlanetIsGeneratedAndPlayed()
	{
		string output = Game.NewPlanet(2048);
		File.WriteAllText("/tmp/newplanet.log", output);
		Assert.True(GGame.isPlaying, output.Length > 3000 ? output.Substring(output.Length - 3000) : output);
	}
}
