/*
 * Window-mode dropdown with three localized labels. Value 0 maps to windowed, 1 to borderless
 * full-screen window, and any other value to exclusive full screen. Inside the launcher the value
 * is only kept, not applied.
 */
using UnityEngine;

public class COptionList_Fullscreen2 : COptionList
{
	protected override void PopulateList()
	{
		for (int i = 0; i < 3; i++)
		{
			_options.Add(SLoc.Get("Option_Fullscreen_" + i));
		}
	}

	public override void Apply()
	{
		if (!_isInLauncher)
		{
			Debug.Log("- Apply fullscreenmode=" + GetMode());
			Screen.fullScreenMode = GetMode();
		}
	}

	public FullScreenMode GetMode()
	{
		switch (value)
		{
			case 0: return FullScreenMode.Windowed;
			case 1: return FullScreenMode.FullScreenWindow;

		}
		return FullScreenMode.ExclusiveFullScreen;
	}
}
