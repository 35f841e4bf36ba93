/// <summary>
/// Holds a static launch mode that starts as Game and that InitValueAtPlay sets back to Game.
/// </summary>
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
