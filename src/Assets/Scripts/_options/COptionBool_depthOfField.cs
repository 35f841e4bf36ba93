/*
 * Switches the depth-of-field override in the scene's post-process profile, only if the profile
 * contains one.
 */
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class COptionBool_depthOfField : COptionBool
{
	public override void Apply()
	{
		if (SSceneSingleton<SScene3D>.Inst.postProcessVolumeProfile.TryGet<DepthOfField>(out var dof)) {
			dof.active = value;
		}
	}
}
