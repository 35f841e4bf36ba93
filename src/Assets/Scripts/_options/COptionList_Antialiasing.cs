/*
 * Sets the MSAA sample count on the URP asset from the dropdown index: 0 gives 1 sample, 1 gives 2
 * and 2 gives 8. If URP is not active, it logs an error instead.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class COptionList_Antialiasing : COptionList
{
	protected override void PopulateList()
	{
		_options.AddRange(new string[] { "No", "x2", "x8" });
	}

	public override void Apply()
	{
		var urp = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
		if (!urp)
		{
			Debug.LogError("URP not found");
			return;
		}
		// This array has to stay aligned with the three labels added in PopulateList.
		urp.msaaSampleCount = new int[] { 1, 2, 8 }[value];
	}
}
