/*
 * Shield building that keeps the IsHexProtectedByShield flag set on every hex within range of it.
 * Building registers it with SBomb and flags its circle. Destroying it unregisters it and clears
 * its circle, then re-flags the circles of shields close enough to overlap, so hexes they still
 * cover stay protected.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentShield : CItem_Content
{
	public float range = 95;

	private List<int2> coordsList = new List<int2>();

	public override void OnLoadDynamic(int2 coords)
	{
		SSingleton<SBomb>.Inst.UpdateShieldList(coords, true);
	}
	
	public override void InitGlobal(int2 coords, GameObject model)
	{
		model.transform.GetChild(0).GetComponent<MeshRenderer>().material = SSingleton<SBomb>.Inst.shieldMaterial;
		model.transform.GetChild(1).GetComponent<LineRenderer>().material = SSingleton<SBomb>.Inst.laserMaterial;
		base.InitGlobal(coords, model);
	}
	
	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		SSingleton<SBomb>.Inst.UpdateShieldList(coords, true);

		SetProtectedFlagInRange(coords, true);

		base.Build(coords, indexInSelection, fx);
	}
	
	public override void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
	{
		SSingleton<SBomb>.Inst.UpdateShieldList(coords, false);
		
		SetProtectedFlagInRange(coords, false);

		// Two circles of radius range overlap when their centres are closer than twice the range,
		// and the extra 5 adds margin. With range 95, shields within 200 units are re-flagged.
		for (int i = 0; i < SSingleton<SBomb>.Inst.shieldsCoords.Count; i++)
		{
			var shieldsCoord = SSingleton<SBomb>.Inst.shieldsCoords[i];

			if(Vector3.Distance(GHexes.Pos(coords), GHexes.Pos(shieldsCoord)) < (range + 5f)*2f)
			{
				SetProtectedFlagInRange(shieldsCoord, true);
			}
		}

		base.Destroy(coords, dumpContainers, fx);
	}

	public void SetProtectedFlagInRange(int2 coords, bool state)
	{
        Debug.Log("- SetProtectedFlagInRange coords=" + coords + " state=" + state);

        // Reuses the coordsList buffer on every call instead of allocating a new list.
        SSingleton<SWorld>.Inst.GetNeighboorsCoordsCircle(coords, range, coordsList);
		for(int i=0; i<coordsList.Count; i++)
		{
			GHexes.SetFlag(coordsList[i], GHexes.Flag.IsHexProtectedByShield, state);
		}
	}

	public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
	{
		base.Update_IfVisible(coords, modelsTrs, updateAtBuild);
    }
}
