// How the game was launched. Menu: only the opened scene is used (editor test of a single menu scene).
// Game: the whole game, every scene of the build is loaded. A built game has no editor launch setting, so it runs as Game.
public static class LaunchMode
{
	public enum Mode
	{
		Menu,
		Game,
	}

	static Mode _mode = Mode.Game;

	//========================================================================

	public static void InitValueAtPlay()
	{
		_mode = Mode.Game;
	}

	public static Mode GetMode()
	{
		return _mode;
	}
}
