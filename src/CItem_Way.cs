/*
 * Way content such as roads, rails and ship lanes, typed by the wayTypes bitmask. Line-built ways
 * use a click to start a drag. Each frame an A* path runs from the start to the mouse and is
 * previewed, and a release builds every node of the path. Building over a way of a different type
 * swaps in the matching crossing item's id. Bridge height is stored per hex as an integer scaled
 * by bridgeHeightStep.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_Way : CItem_Content
{
	public override CCursor GetBuildCursor()
	{
		if (!this._drag)
		{
			return base.GetBuildCursor();
		}
		return GMouse.cursorBuildAnim;
	}

	/// <summary>
	/// Bit overlap: Road (1) and Rails (2) share nothing, while a way with bits 3 shares with both.
	/// </summary>
	public bool HasCommonWayType(CItem_Way otherWay)
	{
		return otherWay != null && (this.wayTypes & otherWay.wayTypes) > 0U;
	}

	public bool CanBeUsedBy(CItem_Vehicle vehicule)
	{
		return vehicule != null && (this.wayTypes & vehicule.wayType) > 0U;
	}

	public override void OnUnselectItemInItemBar()
	{
		this._drag = false;
	}

	public override void OnUnselectItem(int2 coords)
	{
		this._drag = false;
	}

	/// <summary>
	/// Returns the neighbour indices of the two usable neighbouring ways. It returns (6,6) when
	/// there are fewer than two, more than two, or when the pair forms a U-turn. Example: usable
	/// neighbours at 0 and 3 give (0,3).
	/// </summary>
	public ValueTuple<int, int> GetTrainStop_2Dirs(int2 coords, CItem_Vehicle itemVehicle)
	{
		int dir1 = -1;
		int dir2 = -1;
		int neighborsCoords = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, this._neis, false);
		for (int i = 0; i < neighborsCoords; i++)
		{
			CItem_Way way = SSingleton<SWorld>.Inst.GetContent(this._neis[i]) as CItem_Way;
			if (way != null && way.CanBeUsedBy(itemVehicle))
			{
				if (dir1 == -1)
				{
					dir1 = i;
				}
				else if (dir2 == -1)
				{
					dir2 = i;
				}
				else
				{
					dir1 = (dir2 = 6);
				}
			}
		}
		if (dir1 < 0 || dir2 < 0 || SSingleton<SWays_PF>.Inst.IsUTurn(dir1, dir2))
		{
			dir1 = (dir2 = 6);
		}
		return new ValueTuple<int, int>(dir1, dir2);
	}

	public override void Init()
	{
		base.Init();
	}

	public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int indexInSelection)
	{
		bool result = false;
		// Ways not drawn as lines, or multi-hex selections, use the base build behaviour.
		if (!this.isBuiltAsALine || SSingleton<SSelection>.Inst.selection.Count > 1)
		{
			return base.Update_TryToBuild(coords, coordsLastFrame, indexInSelection);
		}
		if (!this._drag && GInputs.action.IsKeyUp() && SSingleton<SMouse>.Inst.IsCursorOnGround(false) && !GHexes.IsMountain(coords))
		{
			this._drag = true;
			// The start frame is stored so the release that begins the drag cannot also finish it
			// in the same frame.
			this._dragLastFrame = Time.frameCount;
			this._dragStartCoords = coords;
			this._dragValid = true;
		}
		if (this._drag)
		{
			if (this._dragStartCoords == coords)
			{
				this._dragNodes.Clear();
				this._dragNodes.Add(coords);
				this._dragNodes.Add(coords);
			}
			// The path is searched again only when the mouse changes hex or shift changes. A
			// mountain hex is tried only if the previous search succeeded.
			if (coords.IsPositive() && (coords != GMouse.mouseWorldCoords_LastFrame || GInputs.shift.IsKeyDown() || GInputs.shift.IsKeyUp()) && (this._lastPfSuccess || !GHexes.IsMountain(coords)))
			{
				bool pathFound = SPF.FindWayAStar(this._dragStartCoords, coords, this, false);
				this._lastPfSuccess = pathFound;
				if (pathFound)
				{
					int2 item = coords;
					this._dragNodes.Clear();
					this._dragNodes.Add(item);
					// Walks pf_ParentDir back from the mouse hex to the start, for at most 10000
					// steps, then reverses the list into start-to-end order.
					for (int i = 0; i < 10000; i++)
					{
						byte parentDir = GHexes.pf_ParentDir[item.x, item.y];
						SSingleton<SWorld>.Inst.GetNeighborsCoords(item, this._neis, true);
						item = this._neis[(int)parentDir];
						this._dragNodes.Add(item);
						if (item == this._dragStartCoords)
						{
							break;
						}
					}
					this._dragNodes.Reverse();
				}
				this._dragValid = pathFound;
			}
			bool isValid = this._dragValid && (this.nbOwned > 0 || GGame.AllFree);
			SSceneSingleton<SScene3D>.Inst.ShowBuildingWay(this._dragNodes, this, GColors.colorValidWay, GColors.colorInvalidWay);
			GScene3D.isLastBuildValid = isValid;
			if (SSingleton<SMouse>.Inst.IsCursorOnGround(false) && GInputs.action.IsKeyUp() && this._dragLastFrame != Time.frameCount && (this.nbOwned > 0 || GGame.AllFree))
			{
				if (this._dragValid)
				{
					for (int j = 0; j < this._dragNodes.Count; j++)
					{
						CItem_Way way = SSingleton<SWorld>.Inst.GetContent(this._dragNodes[j]) as CItem_Way;
						// A node is built when it already holds a way sharing a type, or when
						// items remain in stock or everything is free.
						if (this.HasCommonWayType(way) || this.nbOwned > 0 || GGame.AllFree)
						{
							CItem_Content content = SSingleton<SWorld>.Inst.GetContent(this._dragNodes[j]);
							if (content != null)
							{
								SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(this._dragNodes[j]), SHistory.ActionType.Destroyed);
								// Non-way content being replaced is credited back to its own
								// stock.
								if (!(content is CItem_Way))
								{
									content.nbOwned++;
								}
							}
							this.Build(this._dragNodes[j], 0, true);
							SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(this._dragNodes[j]), SHistory.ActionType.Built);
							result = true;
						}
					}
					GAudio.build.Play(GMouse.mouseWorldCoords);
				}
				// The drag ends on this release whether or not anything was built.
				this._drag = false;
			}
			this._dragLastFrame = Time.frameCount;
		}
		if (!this._drag && SSingleton<SMouse>.Inst.IsCursorOnGround(false))
		{
			this.GenerateItemBuildingMesh(coords, this.IsBuildable(coords, true, false), this, false, indexInSelection);
		}
		return result;
	}

	public override void OnNewlyVisible(List<Transform> hexModelsTrs, int2 coords)
	{
		base.OnNewlyVisible(hexModelsTrs, coords);
		// Bridge height is recomputed when the hex becomes visible, because water may have changed
		// since it was stored.
		if (this.dataBridgeHeight.GetValue(coords) != this.ComputeDataBridgeHeight(coords))
		{
			this.dataBridgeHeight.SetValue(coords, this.ComputeDataBridgeHeight(coords));
			SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.newBridgeHeight | SViewArea.FlagsUpdate.adjustToGround | SViewArea.FlagsUpdate.buoyVisible | SViewArea.FlagsUpdate.allRotations);
		}
	}

	public override void GenerateItemBuildingMesh(int2 coords, bool isValid, CItem item, bool validWithShift = false, int index = 0)
	{
		CColor cColor = isValid ? GColors.colorOK_Alpha : GColors.colorInvalid_Alpha;
		GScene3D.isLastBuildValid = isValid;
		if (!isValid && validWithShift)
		{
			cColor = GColors.colorNeedShift_Alpha;
		}
		if (item.showBuildingPreview && SSingleton<SSelection>.Inst.selection.Count > 0)
		{
			SSceneSingleton<SScene3D>.Inst.uiHex_Way.GenerateWay(coords, cColor, index, item as CItem_Way);
			return;
		}
		base.GenerateItemBuildingMesh(coords, isValid, item, validWithShift, index);
	}

	public void BuildWay(int2 coords)
	{
		this.Build(coords, 0, true);
	}

	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		byte contentId = this.id;
		CItem_Way existingWay = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_Way;
		// Merging applies only to a single selection over an existing way. A shared type means
		// nothing is built. Otherwise the last crossing item that shares a type with both ways
		// supplies the id, as when a road meets a rail.
		if (existingWay != null && !(this is CItem_WayStop) && SSingleton<SSelection>.Inst.selection.Count <= 1)
		{
			if (this.HasCommonWayType(existingWay))
			{
				return;
			}
			for (int i = 0; i < GItems.items.Count; i++)
			{
				CItem_WayCross cross = GItems.items[i] as CItem_WayCross;
				if (cross != null && cross.HasCommonWayType(this) && cross.HasCommonWayType(existingWay))
				{
					contentId = cross.id;
				}
			}
		}
		base.Build(coords, indexInSelection, fx);
		// Written after base.Build so a chosen crossing id replaces this way's own id.
		GHexes.contentId[coords.x, coords.y] = contentId;
		SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords);
		SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.newBridgeHeight | SViewArea.FlagsUpdate.adjustToGround | SViewArea.FlagsUpdate.buoyVisible | SViewArea.FlagsUpdate.allRotations);
		SSingleton<SItems>.Inst.OnChangeContent(this, coords, EModification.replaced);
	}

	public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
	{
		this.SpawnASpecificWay(parentTr, hexModelsTrs, coords);
	}

	protected virtual CAssetModels GetWayModelsToUse(int2 coords)
	{
		return this.models;
	}

	public int ComputeDataBridgeHeight(int2 coords)
	{
		// Water at or below waterDepthMin gives 0. Below 0.5 the result is (water+0.1)*20
		// truncated, so water 0.2 gives 6. From 0.5 up it is 0.4*20 = 8.
		float water = GHexes.water[coords.x, coords.y];
		if (!(water > GWater.waterDepthMin))
		{
			return 0;
		}
		return (int)(((water < 0.5f) ? (water + 0.1f) : 0.4f) * bridgeHeightStep);
	}

	public float GetBridgeHeightFromData(int2 coords)
	{
		// Converts the stored integer back to height, so 6 becomes 0.3.
		return this.dataBridgeHeight.GetValue(coords) / bridgeHeightStep;
	}

	public float ComputeBridgeHeight(int2 coords)
	{
		return this.ComputeDataBridgeHeight(coords) / bridgeHeightStep;
	}

	public void SpawnASpecificWay(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
	{
		Mesh meshToEdit = SSingleton<SWays_Generation>.Inst.SpawnProceduralWay(this, parentTr, hexModelsTrs, coords);
		SSingleton<SWays_Generation>.Inst.GenerateProceduralWayMesh(this, parentTr, hexModelsTrs, coords, meshToEdit, null);
	}

	private int2[] _neis = new int2[8];

	private bool[] _neiHasWay = new bool[6];

	private List<int2> _dragNodes = new List<int2>();

	public CItemData dataBridgeHeight = new CItemData(6, 50);

	public float scaleY = 1f;

	/// <summary>
	/// Scale between stored bridge-height integers and world height.
	/// </summary>
	public const float bridgeHeightStep = 20f;

	public uint wayTypes;

	public bool isBuiltAsALine;

	public bool isRoundabout;

	private bool _drag;

	private int _dragLastFrame;

	private int2 _dragStartCoords;

	private bool _dragValid;

	private bool _lastPfSuccess = false;

	/// <summary>
	/// Values are single bits so they can be combined in wayTypes.
	/// </summary>
	public enum Type
	{
		Road = 1,
		Rails,
		WayShip = 4
	}
}
