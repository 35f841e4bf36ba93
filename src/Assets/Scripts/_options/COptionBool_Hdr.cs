/*
 * Turns HDR on or off in the active URP asset. If the active pipeline is not URP, it logs an error
 * and changes nothing.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class COptionBool_Hdr : COptionBool
{
	public override void Apply()
	{
		var urp = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
		if (!urp)
		{
			Debug.LogError("URP not found");
			return;
		}
		urp.supportsHDR = value;
	}
}
