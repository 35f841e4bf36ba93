/*
 * Resolution dropdown built from Screen.resolutions with duplicates removed. Each entry is scored
 * to choose the default, and entries with the current screen's aspect ratio are marked with an
 * asterisk. Init calls Reset first so the list and defaultValue exist before the saved index is
 * read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class COptionList_Resolution : COptionList
{
	private List<int2> resolutions = new();
	private List<bool> formats = new();

	public int2 GetRes()
	{
		return resolutions[value];
	}

	public override void Apply()
	{
		// Skipped in the launcher. In exclusive full screen it runs only when FrameChangeState is
		// not the current frame number.
		if (!_isInLauncher && (Screen.fullScreenMode != FullScreenMode.ExclusiveFullScreen || SSceneSingleton<SSceneOptions>.Inst.FrameChangeState != Time.frameCount))
		{
			Debug.Log($"- Set Resolution {GetRes().x}x{GetRes().y} mode={Screen.fullScreenMode} dropdown value={value}|{_dropdown.value}");
			Screen.SetResolution(GetRes().x, GetRes().y, Screen.fullScreenMode);
		}
	}

	public override void Init(string codeName_)
	{
		Reset();
		base.Init(codeName_);
	}

	protected override void PopulateList()
	{
		for (var i = 0; i < resolutions.Count; i++)
		{
			_options.Add(resolutions[i].x + " x " + resolutions[i].y + (formats[i] ? " *" : ""));
		}
	}

	public override void Reset()
	{
		base.Reset();
		resolutions.Clear();
		formats.Clear();
		Resolution defaultResolution = Screen.currentResolution;
		string log = SDebug.Tabs + "- Resolutions detected (Screen=" + defaultResolution.width + "x" + defaultResolution.height + " f=" + defaultResolution.refreshRateRatio + ") :";
		int idBest = 0;
		float scoreBest = 0f;
		for (int i = Screen.resolutions.Length - 1; i >= 0; i--) {
			int2 r = new (Screen.resolutions[i].width, Screen.resolutions[i].height);
			if (!resolutions.Contains(r))
			{
				resolutions.Add(r);
				// Aspect ratios are compared to three decimals: both 1920x1080 and 2560x1440 give
				// 1778.
				bool correctFormat = Mathf.Round(1000f * r.x / r.y) == MathF.Round(1000f * defaultResolution.width / defaultResolution.height);
				formats.Add(correctFormat);
				// This local value is a score, not the option's index: +10000 for the exact screen
				// size, +1000 for the matching aspect, plus pixels / 100000. Example: 1920x1080 on
				// a 1920x1080 screen scores 10000 + 1000 + 20.736.
				float value = (r.x == defaultResolution.width && r.y == defaultResolution.height ? 10000 : 0) + (correctFormat ? 1000 : 0) + r.x * r.y / 100000f;
				if (value > scoreBest)
				{
					scoreBest = value;
					idBest = resolutions.Count - 1;
				}
				log += "\n- " + (resolutions.Count - 1) + ": " + r.x + "x" + r.y + " format=" + correctFormat + " score=" + value;
			}
		}
		defaultValue = idBest;
		// Outside the loop, value is the option's index again, clamped so that an index beyond the
		// list becomes the last entry.
		value = Mathf.Clamp(value, 0, resolutions.Count - 1);
		Debug.Log(log + "\n- Best=" + resolutions[defaultValue].x + "x" + resolutions[defaultValue].y + " (" + idBest + ") value=" + value);
	}
}
