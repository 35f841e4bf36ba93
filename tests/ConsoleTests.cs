/*
 * Checks the in-game console from the home menu: /var shows and sets a variable, unknown commands
 * and plain text are echoed, and UpArrow recalls the last entry. Messages reads the text of every
 * console message, inactive ones included.
 */
using System.Linq;
using Xunit;

public class ConsoleTests
{
	static string[] Messages() => Game.Scene<SSceneConsole>().GetComponentsInChildren<CUiMessageConsole>(true).Select(m => m.text.text).ToArray();

	[Fact] // J52
	public void ConsoleShowsAndSetsVariablesAndRecallsCommands()
	{
		Game.Home();
		Game.Do("key BackQuote", "type /var GMain.userGameSpeed");
		Assert.Equal("GMain.userGameSpeed = " + GMain.userGameSpeed, Messages().Last());
		Game.Do("type /var GMain.userGameSpeed 2", "type /var GMain.userGameSpeed");
		Assert.Equal("GMain.userGameSpeed = 2", Messages().Last());
		Game.Do("type /nosuch");
		Assert.Equal("Command not found: \"nosuch\"", Messages().Last());
		Game.Do("type hello");
		Assert.Equal("hello", Messages().Last());
		Game.Do("key UpArrow");
		Assert.Equal("hello", Game.Scene<SSceneConsole>().input.text);
		Game.Do("key Escape");
		// The speed is set back to 1 for later tests.
		GMain.userGameSpeed = 1;
	}
}
