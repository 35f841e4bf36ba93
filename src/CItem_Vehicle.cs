/*
 * Lets the player draw a vehicle line between two stops with a click, a drag and a release, then
 * creates the line. Update_TryToBuild runs every frame. Before a drag, stop 0 follows the hovered
 * hex, and a release on a valid start begins the drag. During the drag, stop 1 follows the way
 * nearest the mouse and the path is recomputed. A release on a complete line turns both end hexes
 * into stops, records them in the build history, creates the line and picks the transported item.
 * ModifyLine enters the same drag state from an existing line. The unselect handlers discard the
 * in-progress state held in _buildLine, _modifiedLine, _drag and _isReverse.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_Vehicle : CItem
{
	public CPoolModels<CVehicle> PoolVehicles { get; set; }

	/// <summary>
	/// Stop item bound to this vehicle; assigned in Init.
	/// </summary>
	public CItem_WayStop ItemStop
	{
		get
		{
			return this._itemStop;
		}
	}

	/// <summary>
	/// Dropping the line here makes the next Update_TryToBuild start a fresh line.
	/// </summary>
	public override void OnUnselectItemInItemBar()
	{
		this._drag = false;
		this._buildLine = null;
	}

	public override void OnUnselectItem(int2 coords)
	{
		this._drag = false;
		this._buildLine = null;
	}

	/// <summary>
	/// Starts directly in drag mode, with stop 0 already placed. _modifiedLine is passed on to
	/// GetWayNearMouse and CreateLine, and isReverse inverts the finished line just before it is
	/// created.
	/// </summary>
	public void ModifyLine(int2 coordsOrigin, bool isReverse, CLine modifiedLine)
	{
		this._buildLine = new CLine(coordsOrigin, modifiedLine.ItemVehicle);
		this._modifiedLine = modifiedLine;
		this.SetStop(0, coordsOrigin);
		this._drag = true;
		this._isReverse = isReverse;
	}

	public override void Init()
	{
		base.Init();
		// Takes the first CItem_WayStop in GItems.items whose itemVehicle is this vehicle; at
		// least one must exist or the [0] index throws.
		this._itemStop = (GItems.items.FindAll((CItem x) => x is CItem_WayStop && ((CItem_WayStop)x).itemVehicle == this)[0] as CItem_WayStop);
		this.PoolVehicles = new CPoolModels<CVehicle>(this.codeName);
		// Worked case: wagonLength 0.5, nbStacks 4, frontTargetDist 0.2 gives 0.5*4+0.2 = 2.2;
		// with containerShipStack set, the stack count is taken as 1, giving 0.7.
		this.totalLength = this.wagonLength * (float)(this.containerShipStack ? 1 : this.nbStacks) + this.frontTargetDist;
		this.achievementRef = (CStat<bool>.Find("ach_first_" + this.codeName) as CAchievement);
	}

	/// <summary>
	/// Vehicles with a wayDefault need a hex holding a way whose type bits they share, with water
	/// no deeper than wayWaterMax. Vehicles without one use the hex path flag when pathfinding, and
	/// otherwise need water of at least 0.02 on a hex that is empty or holds a way.
	/// </summary>
	public bool IsValidWay(int2 coords, bool isFindingPath = false)
	{
		if (this.wayDefault != null)
		{
			CItem_Way way = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_Way;
			return way != null && way.CanBeUsedBy(this) && GHexes.water[coords.x, coords.y] <= this.wayWaterMax;
		}
		if (isFindingPath)
		{
			return GHexes.HasFlag(coords, GHexes.Flag.IsContainershipPathClear);
		}
		if (GHexes.water[coords.x, coords.y] < 0.02f)
		{
			return false;
		}
		CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coords);
		return content == null || content is CItem_Way;
	}

	/// <summary>
	/// Called each frame while the item is selected. It returns true when the hovered hex has
	/// content, except a stop hex outside a drag and outside the frame just after one.
	/// </summary>
	public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int indexInSelection)
	{
		int2 endCoords = int2.negative;
		CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coords);
		// A new line starts with no transported item and no link to an existing line.
		if (this._buildLine == null)
		{
			this._buildLine = new CLine(coords, this);
			this._buildLine.itemTransported = null;
			this._modifiedLine = null;
			this._isReverse = false;
		}
		if (!this._drag)
		{
			// An invalid start clears stops and nodes so nothing is previewed as buildable. On
			// release the message names the vehicle and its way, or water when wayDefault is null.
			if (!this.IsValidWay(coords, true))
			{
				GScene3D.isLastBuildValid = false;
				this._buildLine.stops.Clear();
				this._buildLine.nodes.Clear();
				if (GInputs.action.IsKeyUp())
				{
					string vehicleName = this.localizedName;
					CItem_Way wayDefault = this.wayDefault;
					SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_VehicleInvalidWay", new object[]
					{
						vehicleName,
						((wayDefault != null) ? wayDefault.localizedName : null) ?? SLoc.Get("ITEM_NAME_water")
					}), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
				}
			}
			else
			{
				GScene3D.isLastBuildValid = true;
				this.SetStop(0, coords);
				if (GInputs.action.IsKeyUp())
				{
					// Dragging may begin only from a valid start that is not already a stop or a
					// crossing; otherwise the message below explains the refusal.
					if (this.IsStartStopValid() && !(content is CItem_WayStop) && !(content is CItem_WayCross))
					{
						this._drag = true;
					}
					else
					{
						CItem_Way way = content as CItem_Way;
						if ((way != null && !way.CanBeUsedBy(this)) || content is CItem_WayStop || content is CItem_WayCross)
						{
							string vehicleName2 = this.localizedName;
							CItem_Way wayDefault2 = this.wayDefault;
							SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_VehicleInvalidWay", new object[]
							{
								vehicleName2,
								((wayDefault2 != null) ? wayDefault2.localizedName : null) ?? SLoc.Get("ITEM_NAME_water")
							}), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
						}
						else if (!this.IsStartStopValid())
						{
							SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_VehicleDeadEndAndIntersection", new object[]
							{
								this._itemStop.localizedName,
								this.wayDefault.localizedName
							}), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
						}
					}
				}
			}
		}
		else
		{
			int2 startCoords = this._buildLine.stops[0].coords;
			// When no way is found near the mouse, the returned coords are negative and SetStop
			// removes stop 1. A release then reports that two stops are needed.
			endCoords = SSingleton<SWays_PF>.Inst.GetWayNearMouse(this._buildLine, this._modifiedLine);
			this.SetStop(1, endCoords);
			SSingleton<SWays_PF>.Inst.ComputePath_PF(this._buildLine, endCoords);
			this._buildLine.ComputePath_Positions(false);
			// Three failure messages, checked in order: a missing second stop, a dead end for a
			// vehicle that cannot U-turn, and a general failure.
			if (GInputs.action.IsKeyUp() && !this._buildLine.IsComplete())
			{
				if (this._buildLine.stops.Count <= 1)
				{
					SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_VehicleNeed2Stops"), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
				}
				else if (!this.canUTurn && !this._buildLine.CheckTrainStopValidity(1))
				{
					SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_VehicleDeadEndAndIntersection", new object[]
					{
						this._itemStop.localizedName,
						this.wayDefault.localizedName
					}), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
				}
				else
				{
					SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(this.canUTurn ? SLoc.Get("Message_VehicleInvalidWay", new object[]
					{
						this.localizedName,
						((this.wayDefault != null) ? this.wayDefault.localizedName : null) ?? SLoc.Get("ITEM_NAME_water")
					}) : SLoc.Get("Message_VehicleCantUTurn", new object[]
					{
						this.localizedName
					}), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
				}
			}
			if (GInputs.action.IsKeyUp() && this._buildLine.IsComplete())
			{
				// Each end hex is logged as Destroyed before BuildWay and as Built after it, so
				// the history holds both states of each hex.
				SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(startCoords), SHistory.ActionType.Destroyed);
				SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(this._buildLine.stops[1].coords), SHistory.ActionType.Destroyed);
				this._itemStop.BuildWay(startCoords);
				this._itemStop.BuildWay(this._buildLine.stops[1].coords);
				SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(startCoords), SHistory.ActionType.Built);
				SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(this._buildLine.stops[1].coords), SHistory.ActionType.Built);
				// The line is inverted only now, after the stop coordinates above were read in
				// drawing order.
				if (this._isReverse)
				{
					this._buildLine.Inverse();
				}
				// In duplicate mode, the line at the first selected hex is passed to CreateLine as
				// the line to copy.
				CLine line = (GScene3D.actionMode == GScene3D.ActionModes.Duplicate) ? SSingleton<SWays>.Inst.GetLine(SSingleton<SSelection>.Inst.GetSelectionFirstCoords()) : null;
				Debug.Log(string.Concat(new object[]
				{
					"- Create line stop0=",
					startCoords,
					" (",
					SSingleton<SWorld>.Inst.GetContent(startCoords),
					") stop1=",
					this._buildLine.stops[1].coords,
					" (",
					SSingleton<SWorld>.Inst.GetContent(this._buildLine.stops[1].coords),
					") _modifiedLine=",
					this._modifiedLine,
					(this._modifiedLine != null && this._modifiedLine.itemTransported != null) ? (" (" + this._modifiedLine.itemTransported.codeName + ")") : "",
					" copiedLine=",
					line,
					(line != null && line.itemTransported != null) ? (" (" + line.itemTransported.codeName + ")") : ""
				}));
				CLine line2 = SSingleton<SWays>.Inst.CreateLine(this._buildLine, this._modifiedLine, line);
				SSceneSingleton<SSceneHud_ItemsBars>.Inst.TryCancel(false);
				SSingleton<SSelection>.Inst.Select(endCoords, false, SSelection.Type.ADD, true);
				SSceneSingleton<SSceneHud_Selection>.Inst.RefreshSelectionPanel(true);
				// A line left without cargo takes the single item found by FindItemAuto, or opens
				// the item picker at the start hex when none or several are found.
				if (line2.itemTransported == null)
				{
					CItem item = this.FindItemAuto(startCoords, line2.stops[1].coords);
					if (item != null)
					{
						SSingleton<SWays>.Inst.GetLine(startCoords).SetItemTransported(item);
					}
					else
					{
						SSceneSingleton<SScenePopup>.Inst.ShowItemsPickUp(startCoords);
					}
				}
				// Clearing the state here makes the next frame begin a new line from scratch.
				this._buildLine = null;
				this._modifiedLine = null;
				this._drag = false;
			}
		}
		if (this._buildLine != null)
		{
			// Blue when the path is complete, or when only a valid start stop exists; red
			// otherwise.
			CUiLine.Type type = this._buildLine.IsComplete() || (this._buildLine.stops.Count == 1 && this.IsStartStopValid()) ? CUiLine.Type.Blue : CUiLine.Type.Red;
			SSceneSingleton<SScene3D>.Inst.ShowLine(this._buildLine, type, this._isReverse);
		}
		bool result = content != null && (!(content is CItem_WayStop) || this._drag || this._dragLastFrame);
		// Keeping last frame's drag flag lets the frame after a drag ends still return true on a
		// stop hex.
		this._dragLastFrame = this._drag;
		return result;
	}

	/// <summary>
	/// Scans depots in the range-1 neighbourhood of both ends and reads the item of each depot's
	/// first stack. It returns that item only when every depot agrees, and null when there is no
	/// depot or when two differ. Example: both depots hold A gives A; one holds A and the other B
	/// gives null.
	/// </summary>
	private CItem FindItemAuto(int2 start, int2 end)
	{
		CItem result = null;
		// Reused buffer; it is cleared first so neighbours from an earlier call are not counted.
		this._bufferNeis.Clear();
		this._bufferNeis.AddRange(SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(start, 1, false, null, null));
		this._bufferNeis.AddRange(SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(end, 1, false, null, null));
		for (int i = 0; i < this._bufferNeis.Count; i++)
		{
			CItem_ContentDepot depot = SSingleton<SWorld>.Inst.GetContent(this._bufferNeis[i]) as CItem_ContentDepot;
			if (depot != null)
			{
				CStack stack = depot.GetStack(this._bufferNeis[i], 0);
				if (result != stack.item)
				{
					if (result != null)
					{
						return null;
					}
					result = stack.item;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Vehicles that can U-turn accept any start; the others need stop 0 to pass the line's stop
	/// check.
	/// </summary>
	private bool IsStartStopValid()
	{
		return this.canUTurn || this._buildLine.CheckTrainStopValidity(0);
	}

	/// <summary>
	/// Only appends or edits the last stop. With one stop, SetStop(1, (5,3)) appends stop 1, a
	/// later positive call moves it, and a negative one removes it, leaving one stop again. An
	/// index past Count+1 changes nothing.
	/// </summary>
	private void SetStop(int stopIndex, int2 stopCoords)
	{
		if (this._buildLine.stops.Count == stopIndex && stopCoords.Positive)
		{
			this._buildLine.stops.Add(new CLine.Stop(stopCoords));
		}
		if (this._buildLine.stops.Count == stopIndex + 1)
		{
			if (stopCoords.Negative)
			{
				this._buildLine.stops.RemoveAt(stopIndex);
				return;
			}
			this._buildLine.stops[stopIndex].coords = stopCoords;
		}
	}

	/// <summary>
	/// Bitmask tested against CItem_Way.wayTypes.
	/// </summary>
	public uint wayType;

	/// <summary>
	/// Null means the vehicle travels on water, in IsValidWay and in the messages.
	/// </summary>
	public CItem_Way wayDefault;

	public int nbStacks;

	public int nbContainersPerStack;

	public bool canUTurn = true;

	public CAssetSoundLooped sound;

	public CAssetSound soundDeparture;

	public float speedMax;

	public float speedMedium = 0.6f;

	public float speedLow = 0.3f;

	public float acceleration;

	public float accelerationBraking;

	public float distSideWay;

	public bool rideOnNeighbors;

	public float distStopRegistration = 2f;

	public int nbContainersPerYearComputedMax = 100;

	public float durationWagonLoad = 1f;

	public float durationLoadWait = 1f;

	public float altitudeAboveWay = 0.01f;

	public Vector3 containerOffset = new Vector3(0f, 0.071f, 0.13f);

	public float wagonLength;

	public float frontTargetDist;

	public float totalLength;

	public float uTurnDistance = 2f;

	public CItem_WayShip wayShip;

	public bool isVisibleIntermediary;

	public bool containerShipStack;

	public float sinkStacksEmpty;

	public float sinkStacksFull;

	private CLine _buildLine;

	private CLine _modifiedLine;

	private bool _isReverse;

	private bool _drag;

	private bool _dragLastFrame;

	private CItem_WayStop _itemStop;

	/// <summary>
	/// Deepest water a way hex may have for this vehicle to use it.
	/// </summary>
	public float wayWaterMax = 0.5f;

	public CAchievement achievementRef;

	public float rerouteCooldown = 2f;

	private int2[] _neis = new int2[7];

	private List<int2> _allStopsReachable = new List<int2>();

	/// <summary>
	/// Scratch list owned by FindItemAuto.
	/// </summary>
	private List<int2> _bufferNeis = new List<int2>();
}
