/*
 * Frame-rate cap from the index; index 0 gives -1, which Unity reads as the platform default.
 */
using UnityEngine;

public class COptionList_fpsMax : COptionList
{
	protected override void PopulateList()
	{
		_options.AddRange(new string[] { "∞", "30", "60", "120", "200"});
	}

	public override void Apply()
	{
		Application.targetFrameRate = new int[]{-1, 30, 60, 120, 200 }[value];
	}
}
