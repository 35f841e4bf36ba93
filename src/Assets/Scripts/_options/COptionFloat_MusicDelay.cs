/*
 * Shows the slider as a count of 20 steps and turns it into seconds at 60 per step.
 */
using UnityEngine;

public class COptionFloat_MusicDelay : COptionFloat
{
	public override void RefreshUI()
	{
		_slider.value = value;
		_textValue.text = SLoc.Get("Option_musicDelayTime", Mathf.RoundToInt(value*20));
	}

	public float GetValueInSeconds()
	{
		// Example: 0.5 rounds to 10 steps, so 600 seconds.
		return Mathf.Round(value*20) * 60;
	}
}
