/*
 * Shows or hides the scene's ambient-occlusion object, and skips this when the scene or the object
 * is missing.
 */
using UnityEngine;

public class COptionBool_ambiantOcclusion : COptionBool
{
	public override void Apply()
	{
		if (SSceneSingleton<SScene3D>.Inst != null && SSceneSingleton<SScene3D>.Inst.ambiantOcclusion != null)
		{
			SSceneSingleton<SScene3D>.Inst.ambiantOcclusion.SetActive(value);
		}
	}
}
