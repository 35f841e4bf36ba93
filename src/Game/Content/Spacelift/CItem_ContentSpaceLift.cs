/*
 * Space lift factory that can only be placed near the map's middle row. It always runs the recipe
 * chosen by the level, and stops producing once full on levels set to self-destruct it at
 * completion. Its global model moves an elevator back and forth between the station and a point
 * above the hex.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentSpaceLift : CItem_ContentFactory
{
	public CItem_ContentSpaceLiftBroken brokenSpacelift;
	
	private float liftStartTime; 


	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
	{
		// The row must be within 14 of half the map height. For example, with size.y 100, rows 36
		// to 64 are allowed.
		return base.IsBuildable(coords, simulateShift, isRecursiveCall) && Mathf.Abs(coords.y - GWorld.size.y/2) < 15;
	}
	
	public bool IsSpaceLiftFull(int2 coords)
	{
		return GGame.level.spaceLift_AutodestroyWhenLevelComplete && dataProgress.GetValue(coords) >= GetMaxFrame(coords);
	}
	
	public float GetElevatorHeight()
	{
		return SSingleton<SViewGlobal>.Inst.globalsObjects[SSingleton<SSpaceLift>.Inst.coordsOnPlanet].model.GetComponent<CSpaceLiftModel>().elevator.transform.localPosition.magnitude;
	}
	
	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		base.Build(coords, indexInSelection, fx);
		Update01s(coords); // required to updateRecipe for eventual items already in input stack
	}
	
	public override void InitGlobal(int2 coords, GameObject model)
	{
		brokenSpacelift.InitGlobal(coords, model);
		model.GetComponent<CSpaceLiftModel>().ToggleLight(true);
	}
	
	public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
	{
		CRecipe recipe = GetRecipe(coords);
		if(fullReset)
		{
			uiSelection.uiRecipeNew.Set(recipe, false, coords, producesOutputContainers);
		}
		uiSelection.buttonFollowCamera.Set();

		float duration = recipe.duration;
		// Shows progress times multiplicator, divided by duration*10+1. The +1 keeps the divisor
		// above zero when the duration is zero.
		uiSelection.progress.Set("UI_Selection_Progress",
			((float)dataProgress.GetValue(coords)*(float)GetMultiplicator(coords)) / (duration*10f + 1),
			duration);
	}

	public override void Update01s(int2 coords)
	{
		UpdateRecipeIFN(coords);
		if(IsSpaceLiftFull(coords))
			return;
		
		base.Update01s(coords);
	}

	public void UpdateRecipeIFN(int2 coords)
	{
		int recipeIndex = GGame.level.spaceLift_RecipeIndex;
		
		ChangeRecipeIFN(coords, recipeIndex);
	}

	public override void Update_IfGlobal(int2 coords, GameObject model)
	{
		var model2 = model.GetComponent<CSpaceLiftModel>();

		var travelTime = model2.timeTraveling;
		var waitTime = model2.timeWaiting;
		var finalTime = travelTime + waitTime*2;
		// Ping-pong over a cycle of travel time plus two waits. The folded time runs from
		// finalTime down to 0 and back up. Clamping it and subtracting waitTime holds still for
		// waitTime at each end, with a 0..1 ramp in between. For example, with travel 10 and wait
		// 2 the cycle is 14, so at Time 3 the fold is 8 and the result is (8-2)/10 = 0.6.
		var normalizedTime = (Mathf.Clamp(Mathf.Abs((Time.time % finalTime)*2 - finalTime), waitTime, travelTime + waitTime) - waitTime)/travelTime;
		
		model2.elevator.transform.position = Vector3.Lerp(model2.station.transform.position, SSingleton<SWorld>.Inst.GetPosAbove(coords, 0.5f), model2.accelerationCurve.Evaluate(normalizedTime));
	}
}
