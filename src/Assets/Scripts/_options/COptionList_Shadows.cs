/*
 * Sets the sun light's shadows from the index: 0 none, 1 hard, 2 soft.
 */
using UnityEngine;

public class COptionList_Shadows : COptionList
{
	protected override void PopulateList()
	{
		_options.AddRange(new string[] { "No", "Hard", "Soft" });
	}

	public override void Apply()
	{
		SSceneSingleton<SScene3D>.Inst.lightSun.shadows = new LightShadows[] { LightShadows.None, LightShadows.Hard, LightShadows.Soft }[value];
	}
}
