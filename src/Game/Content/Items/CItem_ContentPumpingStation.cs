/*
 * Pumping station that runs the factory tick only while its hex's water depth lies strictly
 * between the wet minimum and the drowning level and its output stack is not full. Each such tick
 * also drains a fixed amount of water from its hex into a global pumped total. Outside that band
 * it only shows a drowned or no-water warning. A per-hex animation step, updated ten times a
 * second while visible, sets the height of the water model.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentPumpingStation : CItem_ContentFactory
{
	public CItemData dataAnimationStep = new CItemData(8, 255);
	
	private float _pumpSpeed = 1f /180000f;

	public override void Update01s(int2 coords)
	{
		if(IsExtracting(coords))
		{
			base.Update01s(coords);
			// Each tick drains _pumpSpeed/10, which is 1/1,800,000. The hex is only drained while
			// it holds more than that, so this subtraction always leaves a positive depth.
			float val = _pumpSpeed/10f;
			
			if(GHexes.water[coords.x, coords.y] > val)
			{
				GHexes.water[coords.x, coords.y] -= val;
				GWater.waterPumped += val;
			}
		}
		else
		{
			if(GHexes.water[coords.x, coords.y] > waterLevelStopBuildings)
			{
				SSingleton<SWarnings>.Inst.ShowWarning("Warning_BuildingDrowned", coords, 2f, 0.8f);
			}
			else if(GHexes.water[coords.x, coords.y] < GWater.waterWetDepthMin)
			{
				SSingleton<SWarnings>.Inst.ShowWarning("Warning_PumpingStationNoWater", coords, 2f, 0.8f);
			}
		}
	}
	
	public override string GetBuildFailedInfosMessageId(int2 coords)
	{
		string baseMessageId = base.GetBuildFailedInfosMessageId(coords);
		if(!string.IsNullOrEmpty(baseMessageId))
			return baseMessageId;
				
		if(GHexes.water[coords.x, coords.y] < GWater.waterWetDepthMin)
			return "Message_NotEnoughWater";
		
		return null;
	}
	
	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
	{
		return base.IsBuildable(coords, simulateShift, isRecursiveCall) && GHexes.water[coords.x, coords.y] >= GWater.waterWetDepthMin;
	}
	
	private bool IsExtracting(int2 coords)
	{
		return GHexes.water[coords.x, coords.y] < waterLevelStopBuildings && 
                GHexes.water[coords.x, coords.y] > GWater.waterWetDepthMin && 
                !GetStack(coords,0).Full_AfterGiven;
	}
	
	public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
	{
		base.SpawnContentModels(parentTr, hexModelsTrs, coords);
		RefreshWaterPos(coords, hexModelsTrs);
	}
	
	public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
	{
		base.Update_IfVisible(coords, modelsTrs, updateAtBuild);

		if(SMisc.CheckSimuUnitsTime(0.1f)) // refresh 10/s
		{
			bool outputFull = GetStack(coords,0).Full_AfterGiven;
			
			int delta;
			if(GHexes.water[coords.x, coords.y] < waterLevelStopBuildings && GHexes.water[coords.x, coords.y] > GWater.waterWetDepthMin)
			{
				// The step rises by 2 while the output is full or progress is under 80% of its
				// max, and otherwise falls by 6. Outside the water band it falls by 2. The result
				// is clamped to 0..valueMax, so at valueMax a +2 has no effect.
				if(outputFull || dataProgress.GetValue(coords) < dataProgress.valueMax*0.8f)
					delta = +2;
				else
					delta = -6;
			}
			else
			{
				delta = -2;
			}
			
			int newValue = Mathf.Clamp(dataAnimationStep.GetValue(coords)+delta, 0, dataAnimationStep.valueMax);
			dataAnimationStep.SetValue(coords, newValue);

			RefreshWaterPos(coords, modelsTrs);
		}
	}

	void RefreshWaterPos(int2 coords, List<Transform> modelsTrs)
	{			
		int frame = dataAnimationStep.GetValue(coords);
		Transform waterTr = modelsTrs[0].GetChild(0);
		// Maps step 0..valueMax linearly onto local height 0.25..0.6, so a step of half valueMax
		// puts the water at 0.425.
		float newWaterLocalPosY = SMisc.Remap(frame, 0f, (float)dataAnimationStep.valueMax, 0.25f, 0.6f);
		waterTr.localPosition = new Vector3(waterTr.localPosition.x, newWaterLocalPosY, waterTr.localPosition.z);
	}
}
