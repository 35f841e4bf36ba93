/*
 * Links a hex to a line from SWays and shows that line's vehicle count, throughput and endpoints
 * in the selection panel. The way model is chosen from the origin/end value stored per hex.
 * Update01s keeps the stored direction valid for vehicles that cannot U-turn, drops a registered
 * vehicle id once that vehicle is dead or heading elsewhere, and replaces the stop with the
 * vehicle's default way when no line remains. SpawnContentModels places the path, or a model
 * chosen by whether the hex is the line's first stop, plus a signal aimed at a neighbour. Floating
 * platforms on water sway while visible.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[MoonSharp.Interpreter.MoonSharpUserData]
public class CItem_WayStop : CItem_Way
{
	public CItem_Vehicle itemVehicle;

	/// <summary>
	/// A stored value of 0 means no vehicle is registered; Update01s writes 0 back whenever the
	/// referenced vehicle is missing, dead or targeting another stop.
	/// </summary>
	public CItemData dataVehicleRegisteredId = new CItemData(18, 262140); // Used to get the reference of the vehicle stopping here
	/// <summary>
	/// Values 0 to 5 index the neighbour array filled in SpawnContentModels; 6 also shows the
	/// U-turn text in the selection panel and a warning in Update01s.
	/// </summary>
	public CItemData dataDirection = new CItemData(3, 6); // 0:access to way ; 6:no way

	public CItemData dataOriginEnd = new CItemData(0b10, 2); // 0: miling (default) ; 1: start (Only in station mode) ; 2: end (Only in station mode)

	public bool hasWayPath = true;
	public CAssetModels modelsSignal;

	public bool IsOrigin(int2 coords) { return dataOriginEnd.GetValue(coords) == 1; }
	/// <summary>
	/// A value of 1 picks modelsAlt and 2 picks modelsAlt2; 0 or any other value falls back to
	/// models.
	/// </summary>
	protected override CAssetModels GetWayModelsToUse(int2 coords)
	{
		int v = dataOriginEnd.GetValue(coords);
		if (v == 1) return modelsAlt;
		if (v == 2) return modelsAlt2;
		return models;
	}

	public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
	{
		CLine line = SSingleton<SWays>.Inst.GetLine(coords);

		if (dataDirection.GetValue(coords) == 6)
			uiSelection.textAdditional.Set(SLoc.Get("Selection_Stop_UTurn", GHexes.GroundData(coords)), true);

		if (line != null)
		{
			// Selection UI
			uiSelection.valueModifiable.Set(SLoc.Get("UI_Selection_Line_NumberOfVehicles", line.vehicles.Count, line.ItemVehicle.nbOwned), itemVehicle.icon.Asset, (int)(line.GetTTotal() / (line.ItemVehicle.totalLength + 0.05f))); // Big offset (delta 0.05) because we don't want a remaining vehicle of 10cm while another train would be produced in few months
			// Adding a vehicle needs at least one owned vehicle unless GGame.AllFree is set.
			uiSelection.valueModifiable.buttonAdd.interactable = line.ItemVehicle.nbOwned > 0 || GGame.AllFree;

			uiSelection.item.Set(line.itemTransported, true, SLoc.Get("Selection_RoadStop_ItemTransported"));
			// The two flags tell whether this hex is stops[0], the start, or stops[1], the end.
			uiSelection.vehicles.Set(line != null, "UI_Selection_Line_Change", "UI_Selection_Line_ChangeStart", "UI_Selection_Line_ChangeEnd", line != null && coords == line.stops[0].coords, line != null && line.stops.Count > 1 && coords == line.stops[1].coords);

			// Additionnal info
			uiSelection.textAdditional.Set(SLoc.Get("Selection_Stop_Additional", GetSpeedComputed(line), Mathf.Round(line.stats.GetAverageYearly())), false, SLoc.Get("Selection_Stop_AdditionalTooltip"), SLoc.Get("Selection_Stop_AdditionalTooltipDesc"));

			// Follow vehicle camera
			uiSelection.buttonFollowCamera.Set();
		}
	}

	/// <summary>
	/// Splits the trip into two passes of one vehicle length at speedMedium, four ramps between
	/// speedMedium and speedMax, and cruising at speedMax. Example: medium 1, max 3, acceleration 1
	/// gives a 2 s ramp covering 4. With length 2 and a total of 100, time = (100 - 4 - 16) / 3 + 4
	/// + 8 ≈ 38.7. The result is daysPerYear × vehicles × stacks × containers / time, capped at
	/// nbContainersPerYearComputedMax.
	/// </summary>
	public float GetSpeedComputed(CLine line)
	{
		float distance = itemVehicle.totalLength;
		float durationForDistance = distance / itemVehicle.speedMedium;

		float durationAccelerate = (itemVehicle.speedMax - itemVehicle.speedMedium) / itemVehicle.acceleration;
		float distanceHalfAccelerate = itemVehicle.speedMedium * durationAccelerate + 0.5f * itemVehicle.acceleration * durationAccelerate * durationAccelerate;

		float time = (line.GetTTotal() - 2 * distance - 4 * distanceHalfAccelerate) / itemVehicle.speedMax + durationForDistance * 2 + durationAccelerate * 4;
		return Mathf.Round(Mathf.Min(GPlanet.daysPerYear * line.vehicles.Count * itemVehicle.nbStacks * itemVehicle.nbContainersPerStack / time, line.itemVehicle.nbContainersPerYearComputedMax)); // days * commands / duration
	}

	/// <summary>
	/// Shared buffer, overwritten by GetNeighborsCoords on each signal spawn.
	/// </summary>
	private int2[] _neis = new int2[7]; // Reusable
	public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
	{
		if (hasWayPath)
		{
			SpawnASpecificWay(parentTr, hexModelsTrs, coords);
		}
		else
		{
			CTransform trCenter = SSingleton<SWorld>.Inst.GetHexTransform(coords, isFloatable);
			CLine line = SSingleton<SWays>.Inst.GetLine(coords);
			// With no path, the line's first stop uses model 0; any other stop, or a hex with no
			// line, uses model 1.
			GameObject go = GameObject.Instantiate(models.GetAt((line != null && line.stops[0].coords == coords ? 0 : 1)).gameObject, trCenter.pos, trCenter.rot, parentTr);
			hexModelsTrs.Add(go.transform);
		}

		// Signal (skipped in old way)
		if (modelsSignal != null)
		{
			int direction = dataDirection.GetValue(coords);
			// A direction of 6 or more spawns no signal.
			if (direction < 6)
			{
				// Find a custom rotation for signal
				SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, false);
				float heightOffset = GetBridgeHeightFromData(coords);
				Vector3 direction_OtherSideHex = SSingleton<SWorld>.Inst.GetPosAbove(_neis[direction], heightOffset);

				// Replicate SWorld position (add offset as wayPath)
				CTransform trCenter = SSingleton<SWorld>.Inst.GetHexTransform(coords, isFloatable);
				// Raising the hex centre by the bridge height places the signal at the same height
				// as the path.
				trCenter.pos += GHexes.upVector[coords.x, coords.y] * heightOffset;
				// The forward axis points at the neighbour in the stored direction, and the hex
				// position serves as the up hint.
				Quaternion rotation = Quaternion.LookRotation(direction_OtherSideHex - trCenter.pos, trCenter.pos);

				// Spawn signal with custom rotation
				GameObject go = GameObject.Instantiate(modelsSignal.GetAt(0).gameObject, trCenter.pos, rotation, parentTr);
				hexModelsTrs.Add(go.transform);
			}
		}
	}

	public override void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
	{
		CLine line = SSingleton<SWays>.Inst.GetLine(coords);
		// Removes the whole line before base.Destroy clears the hex.
		if (line != null)
			SSingleton<SWays>.Inst.RemoveLine(line); // If it's a start, end ot produit producer or consumer
		base.Destroy(coords, dumpContainers, fx);
	}

	public override void Update01s(int2 coords)
	{
		base.Update01s(coords);

		// U Turn control
		if (!itemVehicle.canUTurn)
		{
			(int trInverted, int tlInverted) = GetTrainStop_2Dirs(coords, itemVehicle);
			int directionInverted = dataDirection.GetValue(coords);

			// When the stored direction matches neither allowed direction, it switches to
			// trInverted, or to 6 if that is negative. The hex is then refreshed so the signal and
			// overlay follow.
			if (directionInverted != trInverted && directionInverted != tlInverted)
			{
				dataDirection.SetValue(coords, trInverted < 0 ? 6 : trInverted);
				SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.ModelsOnly | SViewArea.FlagsUpdate.OverlayData);
			}

			// Display warning for current hex
			if (dataDirection.GetValue(coords) >= 6)
				SSingleton<SWarnings>.Inst.ShowWarning("Selection_Stop_UTurn", coords);
		}

		// If line does not know the registered vehicle
		int v = dataVehicleRegisteredId.GetValue(coords);
		if (v != 0)
		{
			CVehicle vehicle = SSingleton<SWays>.Inst.GetVehicle(v);
			// GetVehicle may return null for an unknown id, so the log uses null-conditional
			// access.
			if (vehicle == null || vehicle.GetStopObjective() != coords || !vehicle.alive)
			{
				Debug.Log($"- Unregister vehicle id={vehicle?.id} objective={vehicle?.GetStopObjective()} alive={vehicle?.alive}");
				dataVehicleRegisteredId.SetValue(coords, 0);
			}
		}

		// Check if no line (destroy as stop or still here because of tunnel)
		CLine line = SSingleton<SWays>.Inst.GetLine(coords);
		// Without a line, Destroy runs with its default arguments and the default way is rebuilt
		// on the hex. With a line, the warning uses the same per-vehicle margin as the selection
		// capacity.
		if (line == null)
		{
			Destroy(coords);
			itemVehicle.wayDefault?.BuildWay(coords);
		}
		else
		{
			// Check if too many vehicles to launch it
			if (line.vehicles.Count * (line.ItemVehicle.totalLength + 0.05f) > line.GetTTotal())
				SSingleton<SWarnings>.Inst.ShowWarning("Warning_TooManyVehicles", coords);
		}
	}

	public override bool Update_IfSelected(int2 coords, int indexInSelection)
	{
		CLine line = SSingleton<SWays>.Inst.GetLine(coords);
		if (line != null)
			SSceneSingleton<SScene3D>.Inst.ShowLine(line, CUiLine.Type.LineSelected, false);

		// Inputs
		if (GInputs.itemAction.IsKeyUp() && SSingleton<SSelection>.Inst.selection.Count == 1)
			SSceneSingleton<SSceneHud_Selection>.Inst.uiSelection.item.uiItem.button.onClick.Invoke();
		// Pressing this key on the start stop locates the end; on any other stop it locates the
		// start.
		if (GInputs.itemAction2.IsKeyDown() && line != null)
		{
			if (line.stops[0].coords == coords)
				SSceneSingleton<SSceneHud_Selection>.Inst.uiSelection.vehicles.btLocateEnd.onClick.Invoke();
			else
				SSceneSingleton<SSceneHud_Selection>.Inst.uiSelection.vehicles.btLocateStart.onClick.Invoke();
		}
		return base.Update_IfSelected(coords, indexInSelection);
	}

	public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
	{
		int v = dataVehicleRegisteredId.GetValue(coords);
		// A debug line joins the stop to its registered vehicle's position in the scene view.
		CVehicle vehicle = SSingleton<SWays>.Inst.GetVehicle(v);
		if (vehicle != null)
			Debug.DrawLine(GHexes.Pos(coords), vehicle.GetPos(vehicle.t), Color.red);

		base.Update_IfVisible(coords, modelsTrs, updateAtBuild);

		// Oscillation : boat platform
		CLine line = SSingleton<SWays>.Inst.GetLine(coords);
		// Only floatable stops on water deeper than waterDepthMin sway, and only when the line has
		// more than one stop.
		if (isFloatable && GHexes.water[coords.x, coords.y] > GWater.waterDepthMin && line != null)
		{
			if (line.stops?.Count > 1)
			{
				Transform modelTr = modelsTrs[0];
				// Dividing by 3 slows the sway, and the x·7 + y·3 term keeps neighbouring
				// platforms out of phase.
				float time = (Time.time / 3) + 0.5f + coords.x * 7 + coords.y * 3;    // Speed + different offset per hex (2+3)
				float amplitude = 30;
				// Three noise samples at offsets 0, 15 and 41 give separate tilt angles within
				// about ±15 degrees, which rotate the hex up vector.
				modelTr.up = Quaternion.Euler(
					(Mathf.PerlinNoise1D(time + 0) * 2 - 1) * (amplitude / 2),
					(Mathf.PerlinNoise1D(time + 15) * 2 - 1) * (amplitude / 2),
					(Mathf.PerlinNoise1D(time + 41) * 2 - 1) * (amplitude / 2)) * GHexes.upVector[coords.x, coords.y];
				// Each frame moves the model 20% of the way back toward the hex surface point.
				modelTr.localPosition = Vector3.Lerp(modelTr.localPosition, SSingleton<SWorld>.Inst.GetPosAbove(coords, 0), 0.2f);
			}
		}
	}
}
