/*
 * Terrain-shaping tool item that previews and applies altitude changes on the hex world. Each
 * frame Update_TryToBuild reads input according to BuildMode and collects anchor points, each a
 * hex with a target height. ComputeAltitudePreviewPoint or ComputeAltitudePreviewLine then writes
 * target heights into GHexes.altitudePreview for hexes within EffectRadius, optionally smoothed by
 * ComputeSmooth, and ComputeBorder_Radius blends BorderRadius rings back toward the existing
 * terrain. SetAltitudePreview keeps costDynamite (total lowering) and costPileOfDirt (total
 * raising) in step, IsBuildable checks them against owned items, and ApplyPreview copies the
 * preview into GHexes.altitude. float.MinValue in altitudePreview marks a hex with no preview, and
 * _hexPreviewed lists the hexes ClearPreview resets to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

[MoonSharpUserData]
public class CItem_TerrainTool : CItem_Content
{
	/// <summary>
	/// Scratch list reused by the preview passes: it holds the straight path of each line segment,
	/// then the center hexes as the seed list that ComputeBorder_Radius grows in place.
	/// </summary>
	private List<int2> _neisBufferList = new List<int2>();

	/// <summary>
	/// Hexes inside the effect radius of the current preview; smoothing and the border pass start
	/// from them, and a non-empty list is what TryCancel treats as an active preview.
	/// </summary>
	private List<int2> _centerHexes = new List<int2>();

	/// <summary>
	/// Every hex whose altitudePreview has been set; ClearPreview resets these to float.MinValue
	/// and ApplyPreview writes them into the terrain.
	/// </summary>
	private List<int2> _hexPreviewed = new List<int2>();

	private List<int> _neisIndicesBufferList = new List<int>();

	/// <summary>
	/// Neighbor buffer for GetNeighborsCoords, which returns how many entries it filled.
	/// </summary>
	private int2[] _neisBufferArray = new int2[7];

	/// <summary>
	/// Anchors of the current edit as (hex, target altitude). Point mode uses one, Line two,
	/// MultiLine any number.
	/// </summary>
	private List<(int2, float)> anchorPoints = new List<(int2, float)>();

	/// <summary>
	/// Pool of overlay labels, one per anchor, created on demand and reused across frames.
	/// </summary>
	private List<Text> labels = new List<Text>();

	/// <summary>
	/// Added to an anchor hex's terrain altitude to give its target height; reset to 0 when the
	/// edit ends.
	/// </summary>
	public float upOffset;

	/// <summary>
	/// Sum of terrain minus preview over previewed hexes that are lowered.
	/// </summary>
	public float costDynamite;

	/// <summary>
	/// Sum of preview minus terrain over previewed hexes that are raised or unchanged.
	/// </summary>
	public float costPileOfDirt;
	public CItem	 	itemDynamite	 	= null;
	public CItem		itemPileOfDirt		= null;
	public CAssetSound  soundOnStartModify  = null;
	public CAssetSound  soundOnMove  		= null;
	public CAssetSound  soundOnApply 		= null;
	
	/// <summary>
	/// Set by any setting change so the next Update_TryToBuild rebuilds the preview even without
	/// mouse movement.
	/// </summary>
	private bool isDirty = false;
	public enum BuildModeType
	{
		Point,
		Line,
		MultiLine,
		Subtractive
	}

	/// <summary>
	/// Persisted in PlayerPrefs, default Point; setting it also calls Reset, dropping anchors,
	/// preview and costs.
	/// </summary>
	public BuildModeType BuildMode
	{
		get
		{
			return (BuildModeType)PlayerPrefs.GetInt("TerrainTool.buildMode", (int)BuildModeType.Point);
		}
		set
		{
			isDirty = true;
			PlayerPrefs.SetInt("TerrainTool.buildMode", (int)value);
			Reset();
		}
	}
	
	public enum EffectModeType
	{
		Flatten,
		Ramp,
		Smooth
	}

	/// <summary>
	/// Persisted in PlayerPrefs, default Flatten.
	/// </summary>
	public EffectModeType EffectMode
	{
		get
		{
			return (EffectModeType)PlayerPrefs.GetInt("TerrainTool.effectMode", (int)EffectModeType.Flatten);
		}
		set
		{
			isDirty = true;
			PlayerPrefs.SetInt("TerrainTool.effectMode", (int)value);
		}
	}

	/// <summary>
	/// True when center hexes are reshaped by ComputeSmooth instead of being set to a target
	/// height; Ramp in Point mode, which only ever has one anchor, takes this path too.
	/// </summary>
	public bool IsEffectSmooth()
	{
		return EffectMode == EffectModeType.Smooth || (BuildMode == BuildModeType.Point && EffectMode == EffectModeType.Ramp);
	}

	/// <summary>
	/// Persisted, default 2; previews use a neighbor range of EffectRadius-1 around the anchor or
	/// line.
	/// </summary>
	public int EffectRadius
	{
		get
		{
			return PlayerPrefs.GetInt("TerrainTool.effectRadius", 2);
		}
		set
		{
			isDirty = true;
			PlayerPrefs.SetInt("TerrainTool.effectRadius", value);
		}
	}

	/// <summary>
	/// Persisted, default 3: number of rings over which ComputeBorder_Radius blends back to the
	/// terrain.
	/// </summary>
	public int BorderRadius
	{
		get
		{
			return PlayerPrefs.GetInt("TerrainTool.borderRadius", 3);
		}
		set
		{
			isDirty = true;
			PlayerPrefs.SetInt("TerrainTool.borderRadius", value);
		}
	}

	/// <summary>
	/// Drops the whole edit state, offset and costs included, without applying anything.
	/// </summary>
	public void Reset()
	{
		ClearPreview();
		upOffset = 0f;
		costDynamite = 0f;
		costPileOfDirt = 0f;
		_neisBufferList.Clear();
		_hexPreviewed.Clear();
		_centerHexes.Clear();
		anchorPoints.Clear();
	}

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
		uiSelection.terrainTool.Set(this);

		base.FillSelectionUI(fullReset, coords, uiSelection);
    }

    /// <summary>
    /// isDirty makes the next frame rebuild the preview at the new height.
    /// </summary>
    public void ChangeOffsetFromShortcut(float value)
	{
		isDirty = true;
		upOffset += value;
	}

    /// <summary>
    /// Point: press places the anchor, holding and moving paints more hexes at the first anchor's
    /// height, release applies. Line: first release places the start, hovering previews a segment
    /// to the mouse, a release elsewhere applies. MultiLine: each release on a new hex adds an
    /// anchor; validate or a release on an existing anchor applies. Every branch ends by redrawing
    /// the gizmo.
    /// </summary>
    public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int indexInSelection)
	{
		if (BuildMode == BuildModeType.Point)
		{
			if (GInputs.action.IsKeyDown())
			{
				if (coords.Positive)
				{
					// Costs restart from zero for a new stroke before the first point preview adds
					// to them.
					costDynamite = 0f;
					costPileOfDirt = 0f;
					AddAnchor(coords);
					ComputeAltitudePreviewPoint(coords);
					soundOnStartModify.Play(int2.negative);
				}
			}
			else if (GInputs.action.IsKey())
			{
				// Recomputed only when the hovered hex changes or a setting changed; nothing is
				// cleared in between, so _centerHexes keeps growing along the mouse path.
				if ((GScene3D.mouseMovedHex && coords.Positive) || isDirty)
				{
					soundOnMove.Play(int2.negative);
					ComputeAltitudePreviewPoint(coords);
					isDirty = false;
				}
			}
			else if (GInputs.action.IsKeyUp())
			{
				// Applies only when IsBuildable allows; Cancel runs either way to end the stroke.
				if(IsBuildable(coords)) ApplyPreview();
				Cancel();
			}
		}
		else if (BuildMode == BuildModeType.Line)
		{
			// Flatten pins every anchor to the first anchor's terrain altitude plus the current
			// upOffset, so an offset change reaches anchors already placed.
			if (EffectMode == EffectModeType.Flatten && anchorPoints.Count > 0)
			{
				float altitude = GHexes.altitude[anchorPoints[0].Item1.x, anchorPoints[0].Item1.y] + upOffset;
				for (int i = 0; i < anchorPoints.Count; i++)
				{
					anchorPoints[i] = new (anchorPoints[i].Item1, altitude);
				}
			}
			if (anchorPoints.Count > 0)
			{
				// && binds tighter than ||, so isDirty alone also triggers a rebuild.
				if (GScene3D.mouseoverCoords.Positive && GScene3D.mouseMovedHex && GScene3D.mouseoverCoords != anchorPoints.Last().Item1 || isDirty)
				{
					ClearPreview();
					// The hovered hex is added as a temporary end anchor so the segment to it can
					// be previewed.
					bool validFinalCoords = AddAnchor(coords);
					// Count 1 means the hover is on the start anchor itself; the start's first
					// neighbor is added as the end so there is still a segment to preview.
					if (anchorPoints.Count == 1)
					{
						SSingleton<SWorld>.Inst.GetNeighborsCoords(anchorPoints.First().Item1,_neisBufferArray);
						validFinalCoords = AddAnchor(_neisBufferArray[0]);;
					}
					soundOnMove.Play(int2.negative);
					ComputeAltitudePreviewLine();
					// Only the anchor list is trimmed; the preview already written to GHexes
					// stays.
					if (validFinalCoords) anchorPoints.RemoveAt(anchorPoints.Count - 1); //Remove second anchor if hover the first one
					isDirty = false;
				}
			}
			if (GInputs.action.IsKeyUp())
			{
				// First click places the start anchor and previews a one-hex segment to its first
				// neighbor.
				if (anchorPoints.Count == 0)
				{
					soundOnStartModify.Play(int2.negative);
					ClearPreview();
					AddAnchor(coords);
					bool validFinalCoords = false;
					if (anchorPoints.Count == 1)
					{
						SSingleton<SWorld>.Inst.GetNeighborsCoords(anchorPoints.First().Item1,_neisBufferArray);
						validFinalCoords = AddAnchor(_neisBufferArray[0]);;
					}
					ComputeAltitudePreviewLine();
					if (validFinalCoords) anchorPoints.RemoveAt(anchorPoints.Count - 1); //Remove second anchor if hover the first one
				}
				else if (anchorPoints.Last().Item1 != GScene3D.mouseoverCoords)
				{
					// Reached on a release away from the last anchor; applies if affordable, then
					// clears like Cancel.
					if(IsBuildable(coords)) ApplyPreview();
					ClearPreview();
					anchorPoints.Clear();
					upOffset = 0f;
				}
			}
		}
		else if (BuildMode == BuildModeType.MultiLine)
		{
			if (EffectMode == EffectModeType.Flatten && anchorPoints.Count > 0)
			{
				float altitude = GHexes.altitude[anchorPoints[0].Item1.x, anchorPoints[0].Item1.y] + upOffset;
				for (int i = 0; i < anchorPoints.Count; i++)
				{
					anchorPoints[i] = new (anchorPoints[i].Item1, altitude);
				}
			}

			if (anchorPoints.Count > 0)
			{
				if (GScene3D.mouseoverCoords.Positive && GScene3D.mouseMovedHex && GScene3D.mouseoverCoords != anchorPoints.Last().Item1 || isDirty)
				{
					ClearPreview();
					bool validFinalCoords = AddAnchor(coords);
					if (anchorPoints.Count == 1)
					{
						SSingleton<SWorld>.Inst.GetNeighborsCoords(anchorPoints.First().Item1,_neisBufferArray);
						validFinalCoords = AddAnchor(_neisBufferArray[0]);
					}
					soundOnMove.Play(int2.negative);
					ComputeAltitudePreviewLine();
					if (validFinalCoords) anchorPoints.RemoveAt(anchorPoints.Count - 1); //Remove second anchor if hover the first one
					isDirty = false;
				}
			}

			// A release on a hex that is already an anchor ends the edit instead of adding it.
			bool isTerminateByClickingAnOldPoint = false;
			if (GInputs.action.IsKeyUp())
			{
				for (int i = 0; i < anchorPoints.Count; i++)
				{
					if (anchorPoints[i].Item1 == GScene3D.mouseoverCoords)
					{
						isTerminateByClickingAnOldPoint = true;
						break;
					}
				}
				if (!isTerminateByClickingAnOldPoint)
				{
					// Otherwise the released hex becomes a lasting anchor and the preview is
					// rebuilt through all anchors.
					soundOnStartModify.Play(int2.negative);
					ClearPreview();
					AddAnchor(coords);
					ComputeAltitudePreviewLine();
				}
			}
			if(GInputs.validate.IsKeyUp() || isTerminateByClickingAnOldPoint)
			{
			    if(IsBuildable(coords)) ApplyPreview();
			    Cancel();
			}
		}
		
		// Affordability is passed as validity, so the gizmos turn red when items are short.
		GenerateItemBuildingMesh(coords, IsBuildable(coords,true), this);
		return true;
	}

	/// <summary>
	/// Cancel preview if any
	/// </summary>
	public override void OnSelectItemInItemBar()
	{
		base.OnSelectItemInItemBar();
		Cancel();
	}

	/// <summary>
	/// Clear preview
	/// </summary>
	public override void OnUnselectItemInItemBar()
	{
		base.OnUnselectItemInItemBar();
		ClearPreview();
	}

	/// <summary>
	/// Example: costDynamite 2.7 and costPileOfDirt 5.2 need at least 2 dynamite and 5 - 2 = 3
	/// dirt; free mode skips the check.
	/// </summary>
	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false) 
	{
		return GGame.AllFree || (itemDynamite.nbOwned >= Mathf.Floor(costDynamite) &&
		                        itemPileOfDirt.nbOwned >= Mathf.Floor(costPileOfDirt) - Mathf.Floor(costDynamite));
	}

	/// <summary>
	/// Returns whether a preview was active and so cancelled.
	/// </summary>
	public override bool TryCancel()
	{
		bool canCancel = _centerHexes.Count != 0;
		if (canCancel) Cancel();
		return canCancel;
	}
	
	/// <summary>
	/// Ends the edit without applying; ClearPreview also zeroes both costs and hides labels.
	/// </summary>
	public void Cancel()
	{
		ClearPreview();
		anchorPoints.Clear();
		upOffset = 0f;
	}

	/// <summary>
	/// With no anchors yet, the hovered hex is previewed as a temporary point and cleared again at
	/// the end; in Line and MultiLine the hovered hex is appended as a temporary anchor for drawing
	/// and removed afterwards.
	/// </summary>
	public override void GenerateItemBuildingMesh(int2 coords, bool isValid, CItem item, bool validWithShift = false, int index = 0)
	{
		GScene3D.isLastBuildValid = isValid;
		// Nothing is drawn on the frame the action key is released; only the validity flag is
		// updated.
		if (GInputs.action.IsKeyUp()) return;
		var pendingCleanPreview = anchorPoints.Count == 0;
		bool newCoordsWasAdded = false;
		if (anchorPoints.Count == 0)
		{
			costDynamite = 0;
			costPileOfDirt = 0;
			AddAnchor(coords);
			ComputeAltitudePreviewPoint(coords);
		}
		else if(BuildMode != BuildModeType.Point)
		{
			newCoordsWasAdded = AddAnchor(coords);
		}
		for (int i = 0; i < anchorPoints.Count; i++)
		{
			var c = anchorPoints[i].Item1;
			// Anchors are tagged Center, overriding the InEffectRadius tag the preview passes gave
			// them.
			GHexes.altitudePreviewHexType[c.x, c.y] = GHexes.TerrainPreviewHexType.Center;
		}
		CColor gizmoColorClampOk	= new(0f, 1f, 0f, 1f);
		CColor gizmoColorCenter		= new(1f, 0.92f, 0.16f, 1f);
		CColor gizmoColorEffectRadius= new(0f, 0.5f, 0f, 1f);
		CColor gizmoColorOut		= new(1f, 0f, 0f, 1f);
		SSceneSingleton<SScene3D>.Inst.uiHex_TerrainPreview.GenerateTerrainPreview(anchorPoints, 
			isValid ? gizmoColorClampOk : gizmoColorOut, 
			isValid ? gizmoColorCenter : gizmoColorOut, 
			isValid ? gizmoColorEffectRadius : gizmoColorOut);

		// Destroyed labels compare equal to null in Unity and are dropped so indices line up with
		// anchors.
		labels.RemoveAll(x => x == null);
		for (int i = 0; i < anchorPoints.Count; i++)
		{
			var c = anchorPoints[i].Item1;
			if (labels.Count <= i) labels.Add(UnityEngine.Object.Instantiate(SSceneSingleton<SScene3D_Overlay>.Inst.uiLabelRef, SSceneSingleton<SScene3D_Overlay>.Inst.uiLabelsParent));
			Text label = labels[i];

			Vector3 worldPos = GHexes.UpVector(c).normalized * (GHexes.altitudePreview[c.x, c.y] + GWorld.worldRadius);
			// Shown only when a camera exists, the point's dot with the camera forward is
			// negative, and zoom is Far or closer.
			bool isVisible = GCamera.camTransform != null && Vector3.Dot(worldPos, GCamera.camTransform.forward) < 0 && SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Far);
			label.gameObject.SetActive(isVisible);
			if (isVisible)
			{
				Vector2 screenPos = Camera.main.WorldToScreenPoint(worldPos);
				RectTransformUtility.ScreenPointToLocalPointInRectangle(SSceneSingleton<SScene3D_Overlay>.Inst.uiLabelsParent, screenPos, null, out Vector2 localPoint);
				label.transform.localPosition = localPoint;
				// Altitudes are shown times 100 with format "#": terrain 0.42 and preview 0.5 read
				// "42m -> 50m"; a zero value prints nothing before "m". Smooth mode shows only the
				// current altitude.
				if (GHexes.altitudePreview[c.x, c.y] != GHexes.altitude[c.x, c.y] && !IsEffectSmooth()) label.text = $"{GHexes.altitude[c.x, c.y] * 100f:#}m -> {GHexes.altitudePreview[c.x, c.y] * 100f:#}m";
				else label.text = $"{GHexes.altitude[c.x, c.y] * 100f:#}m";
				label.color = Color.white;
				label.fontSize = 14;
			}
		}
		// The temporary point preview is discarded, but labels stay visible for this frame.
		if (pendingCleanPreview)
		{
			ClearPreview(false);
			anchorPoints.Clear();
		}
		else
		{
			// Undoes the hovered-hex anchor when AddAnchor reported a change.
			if(BuildMode != BuildModeType.Point && newCoordsWasAdded) anchorPoints.RemoveAt(anchorPoints.Count - 1);
		}
	}

	/// <summary>
	/// Every hex starts with the no-preview marker the preview code tests for.
	/// </summary>
	public override void Init()
	{
		base.Init();
		for (int y = 0; y < GWorld.size.y; y++)
		{
			for (int x = 0; x < GWorld.size.x; x++)
			{
				GHexes.altitudePreview[x, y] = float.MinValue;
			}
		}
		labels.Clear();
	}

	/// <summary>
	/// Return false if coordsModified == lastAnchor.coords or lastAnchor.coords already contains (useful to remove shickering when pointing on same hex)
	/// </summary>
	private bool AddAnchor(int2 coords)
	{
		// Target height is terrain plus upOffset, except in Flatten where all anchors share the
		// first anchor's height. A repeated hex is updated in place, returning true when its
		// height changed.
		float height = GHexes.altitude[coords.x, coords.y] + upOffset;
		if (EffectMode == EffectModeType.Flatten && anchorPoints.Count > 0)
			height = anchorPoints[0].Item2;
		for (int i = 0; i < anchorPoints.Count; i++)
		{
			if (anchorPoints[i].Item1 == coords)
			{
				if(anchorPoints[i].Item2 == height) return false;
				anchorPoints[i] = new (anchorPoints[i].Item1, height);
				return true;
			}
		}
		anchorPoints.Add(new (coords, height));
		return true;
	}

	/// <summary>
	/// Uses the first anchor's terrain altitude plus upOffset, not the stored anchor height, for
	/// every hex within EffectRadius-1 of coords, then adds the border.
	/// </summary>
	private void ComputeAltitudePreviewPoint(int2 coords)
	{
		var coordsAnchor = anchorPoints.Count > 0 ? anchorPoints.First().Item1 : coords;
		float height = GHexes.altitude[coordsAnchor.x, coordsAnchor.y] + upOffset; //The height will be the one set by the Point or the First Anchor

		int radiusEffect = EffectRadius;
		var neis = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords,radiusEffect-1, true);
		for (int i = 0; i < neis.Count; i++)
		{
			var c = neis[i];
			float currentHeight = height;
			// An unpreviewed hex is new to the stroke; a previewed hex tagged other than
			// InEffectRadius joins the center set, while one already tagged InEffectRadius is in
			// it already.
			if (GHexes.altitudePreview[c.x, c.y] == float.MinValue)
			{
				_hexPreviewed.Add(c);
				_centerHexes.Add(c);
			}
			else if(GHexes.altitudePreviewHexType[c.x, c.y] != GHexes.TerrainPreviewHexType.InEffectRadius) _centerHexes.Add(c);
			if (!IsEffectSmooth()) SetAltitudePreview(c, currentHeight);
			GHexes.altitudePreviewHexType[c.x, c.y] = GHexes.TerrainPreviewHexType.InEffectRadius;
		}
		// Smoothing resets and reshapes all center hexes and recomputes both costs from scratch.
		if (IsEffectSmooth()) ComputeSmooth(_centerHexes);
		
		_neisBufferList.Clear();
		_neisBufferList.AddRange(_centerHexes);
		// _hexPreviewed is rebuilt from the center hexes; the border pass appends its rings again.
		_hexPreviewed.Clear();
		_hexPreviewed.AddRange(_centerHexes);
		ComputeBorder_Radius(_neisBufferList, BorderRadius);
	}

	/// <summary>
	/// Builds a corridor along straight hex paths between consecutive anchors, ramping altitude
	/// linearly from one anchor's height to the next.
	/// </summary>
	private void ComputeAltitudePreviewLine()
	{
		int radiusEffect = EffectRadius;
		_centerHexes.Clear();
		for (int a = 0; a < anchorPoints.Count - 1; a++)
		{
			// Overwrites _neisBufferList with the path hexes from anchor a to anchor a+1.
			SPF.FindStraightPath(anchorPoints[a].Item1, anchorPoints[a + 1].Item1, ref _neisBufferList);
			int2 lineStart = _neisBufferList.First();
			int2 lineEnd = _neisBufferList.Last();
			SDebug.DrawHexa(lineStart, Color.red);
			SDebug.DrawHexa(lineEnd, Color.red);

			float altAnchorA = anchorPoints[a].Item2;
			float altAnchorB = anchorPoints[a + 1].Item2;
			Vector3 posStart = GWorld.worldRadius * GHexes.upVector[lineStart.x, lineStart.y];
			Vector3 posEnd = GWorld.worldRadius * GHexes.upVector[lineEnd.x, lineEnd.y];
			float distBetweenStartAndEnd = Vector3.Distance(posStart, posEnd);
			List<int2> neis = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(_neisBufferList, radiusEffect-1, true);
			int versionForThisRange = ++GWorld.hexesVersionCounter;
			for (int i = 0; i < neis.Count; i++)
			{ 
				var c = neis[i];
				Vector3 posCurrent = GWorld.worldRadius * GHexes.upVector[c.x, c.y];
				bool hasToIgnore = false;
				// At the first and last anchors, hexes behind the start or past the end (negative
				// dot with the segment direction) are excluded; inner anchors keep them so
				// consecutive segments join.
				if (a == 0)
				{
					float startDotCurrent = Vector3.Dot(posEnd - posStart, posCurrent - posStart);
					hasToIgnore |= startDotCurrent < 0;
				}
				if (a == anchorPoints.Count - 2)
				{
					float endDotCurrent = Vector3.Dot(posStart - posEnd, posCurrent - posEnd);
					hasToIgnore |= endDotCurrent < 0;
				}

				// An excluded hex with no preview is tagged Outside at its own altitude; it is
				// marked negative and removed below so it is not added to _hexPreviewed.
				if (hasToIgnore)
				{
					if (GHexes.altitudePreview[c.x, c.y] == float.MinValue)
					{ 
						GHexes.altitudePreviewHexType[c.x, c.y] = GHexes.TerrainPreviewHexType.Outside;
						GHexes.altitudePreview[c.x, c.y] = GHexes.altitude[c.x, c.y];
					}
					neis[i] = int2.negative;
					continue;
				}

				GHexes.version[c.x, c.y] = versionForThisRange;

				Vector3 projectPos;
				// Projects the hex onto the segment, clamped to its ends. Example: anchors at
				// altitude 1 and 3 and a hex projecting halfway gives Lerp(1, 3, 0.5) = 2.
				if (Vector3.Dot(posEnd - posStart, posCurrent - posEnd) > 0f) projectPos = posEnd;
				else if (Vector3.Dot(posStart - posEnd, posCurrent - posStart) > 0f) projectPos = posStart;
				else projectPos = posEnd + Vector3.Project(posCurrent - posEnd, posStart - posEnd);
				float distanceStartCenter = Vector3.Distance(projectPos, posStart);
				float currentAlt = Mathf.Lerp(altAnchorA, altAnchorB, distanceStartCenter / distBetweenStartAndEnd);

				if (GHexes.altitudePreview[c.x, c.y] == float.MinValue) _centerHexes.Add(c);
				// Where segments overlap, a hex is written if it has no preview, if its tag ranks
				// after InEffectRadius in the enum, or if the new altitude is closer to the
				// terrain than the one set, so the smaller change wins.
				if (GHexes.altitudePreview[c.x, c.y] == float.MinValue || 
				    GHexes.altitudePreviewHexType[c.x, c.y] > GHexes.TerrainPreviewHexType.InEffectRadius ||
				    (GHexes.altitudePreviewHexType[c.x, c.y] == GHexes.TerrainPreviewHexType.InEffectRadius && Mathf.Abs(GHexes.altitudePreview[c.x, c.y]-GHexes.altitude[c.x, c.y]) > Mathf.Abs(currentAlt-GHexes.altitude[c.x, c.y]))) 
				{
					GHexes.altitudePreviewHexType[c.x, c.y] = GHexes.TerrainPreviewHexType.InEffectRadius;
					if (!IsEffectSmooth()) SetAltitudePreview(c, currentAlt);
					// Written directly too, which in smooth mode stores the value without touching
					// the costs.
					GHexes.altitudePreview[c.x, c.y] = currentAlt;
				}
			}
			neis.RemoveAll(x => x.Negative); //Remove tag negative
			_hexPreviewed.AddRange(neis);
		}

		if (IsEffectSmooth()) ComputeSmooth(_centerHexes);
		
		_neisBufferList.Clear();
		_neisBufferList.AddRange(_centerHexes);
		ComputeBorder_Radius(_neisBufferList, BorderRadius);
	}

	/// <summary>
	/// Breadth-first pass outward from coordsList, extended in place while iterating. pf_ParentDir
	/// holds the ring number and pf_G the preview height carried from the seed hex; version stamps
	/// stop a hex being reached twice.
	/// </summary>
	public void ComputeBorder_Radius(List<int2> coordsList, int borderRadius)
	{
		//Save state
		var versionForThisRange = ++GWorld.hexesVersionCounter;
		for (int i = 0; i < coordsList.Count; i++)
		{
			GHexes.version[coordsList[i].x, coordsList[i].y] = versionForThisRange;
			GHexes.pf_ParentDir[coordsList[i].x, coordsList[i].y] = 0;
			GHexes.pf_G[coordsList[i].x, coordsList[i].y] = GHexes.altitudePreview[coordsList[i].x, coordsList[i].y];
		}

		for (int j = 0; j < coordsList.Count; j++)
		{
			var c = coordsList[j];
			byte d = GHexes.pf_ParentDir[c.x, c.y];
			float pathG = GHexes.pf_G[c.x, c.y];

			if (d > borderRadius) continue;
			int neisCount = SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neisBufferArray);
			for (int i = 0; i < neisCount; i++)
			{
				var neiCoords = _neisBufferArray[i];
				if (GHexes.version[neiCoords.x, neiCoords.y] == versionForThisRange) continue;
				GHexes.version[neiCoords.x, neiCoords.y] = versionForThisRange;
				GHexes.pf_ParentDir[neiCoords.x, neiCoords.y] = (byte) (d + 1);
				GHexes.pf_G[neiCoords.x, neiCoords.y] = pathG;
				// For borderRadius 3: ring 1 gives 0.333 + 0.1*sin(60°) ≈ 0.42, ring 2 ≈ 0.75,
				// ring 3 exactly 1, the terrain altitude. Ring 4 exceeds 1 and Lerp clamps it,
				// also giving the terrain.
				float pct = (d + 1) / (float)borderRadius;
				pct += 0.1f * Mathf.Sin(pct * Mathf.PI);
				SetAltitudePreview(neiCoords, Mathf.Lerp(pathG, GHexes.altitude[neiCoords.x, neiCoords.y], pct));
				// Rings 1 to borderRadius are Border; the next ring is Outside and is not
				// expanded, since its ring number exceeds borderRadius.
				GHexes.altitudePreviewHexType[neiCoords.x, neiCoords.y] = d >= borderRadius ? GHexes.TerrainPreviewHexType.Outside : GHexes.TerrainPreviewHexType.Border;
				coordsList.Add(neiCoords);
				_hexPreviewed.Add(neiCoords);
			}
		}
	}

	/// <summary>
	/// Relaxes the given hexes starting from their terrain altitude for at most 49 passes, then
	/// recomputes both costs over these hexes alone.
	/// </summary>
	public void ComputeSmooth(List<int2> hexes)
	{
		costDynamite = 0f;
		costPileOfDirt = 0f;
		var iterationVersion = ++GWorld.hexesVersionCounter;
		for (int i = 0; i < hexes.Count; i++)
		{
			var hex = hexes[i];
			GHexes.altitudePreview[hex.x, hex.y] = GHexes.altitude[hex.x, hex.y];
			GHexes.version[hex.x, hex.y] = iterationVersion;
		}
		int iteration;
		for (iteration = 1; iteration < 50; iteration++)
		{
			bool done = true;
			for (int i = 0; i < hexes.Count; i++)
			{
				var c = hexes[i];
				var currentHeight = GHexes.altitudePreview[c.x, c.y];
				var avgHeight = 0f;
				float count = 0;
				float minHeight = float.MaxValue, maxHeight = float.MinValue;
				int nbNeis = SSingleton<SWorld>.Inst.GetNeighborsCoords(c, _neisBufferArray);
				for (int j = 0; j < nbNeis; j++)
				{
					var neiCoords = _neisBufferArray[j];
					// Neighbors outside the set are ignored, so edge hexes are pulled only by
					// hexes inside it.
					if (GHexes.version[neiCoords.x, neiCoords.y] != iterationVersion) continue;
					count++;
					var neiHeight = GHexes.altitudePreview[neiCoords.x, neiCoords.y];
					// The loop stops early once no hex differs from any in-set neighbor by more
					// than 0.3.
					if (Mathf.Abs(neiHeight - currentHeight) > 0.3f) done = false;
					minHeight = Mathf.Min(minHeight, neiHeight);
					maxHeight = Mathf.Max(maxHeight, neiHeight);
					avgHeight += neiHeight;
				}

				if (count > 0)
				{
					float newHeight;
					// A spread over 0.5 takes the neighbor average; otherwise the hex is clamped
					// to within 0.25 of both extremes. Example: neighbors 1.0 and 1.4 with the hex
					// at 2.0 clamp to 1.25. Updates are in place, so later hexes in a pass see
					// them.
					if (maxHeight > minHeight + 0.5f) newHeight = avgHeight / count;
					else newHeight = Mathf.Clamp(GHexes.altitudePreview[c.x, c.y], maxHeight - 0.25f, minHeight + 0.25f);
					GHexes.altitudePreview[c.x, c.y] = newHeight;
				}
			}

			if (done) break;
		}
		
		for (int i = 0; i < hexes.Count; i++)
		{
			var c = hexes[i];
			if (GHexes.altitudePreview[c.x, c.y] < GHexes.altitude[c.x, c.y]) costDynamite += GHexes.altitude[c.x, c.y] - GHexes.altitudePreview[c.x, c.y];
			else costPileOfDirt += GHexes.altitudePreview[c.x, c.y] - GHexes.altitude[c.x, c.y];
		}
	}
	/// <summary>
	/// Removes the hex's previous contribution, if it had a preview, before adding the new one.
	/// Example: terrain 2.0, old preview 1.5, new 2.4 takes 0.5 off costDynamite and adds 0.4 to
	/// costPileOfDirt.
	/// </summary>
	private void SetAltitudePreview(int2 coords, float altitude)
	{
		if (GHexes.altitudePreview[coords.x, coords.y] != float.MinValue)
		{
			if (GHexes.altitudePreview[coords.x, coords.y] < GHexes.altitude[coords.x, coords.y]) costDynamite -= GHexes.altitude[coords.x, coords.y] - GHexes.altitudePreview[coords.x, coords.y];
			else costPileOfDirt -= GHexes.altitudePreview[coords.x, coords.y] - GHexes.altitude[coords.x, coords.y];
		}
		GHexes.altitudePreview[coords.x, coords.y] = altitude;
		if (GHexes.altitudePreview[coords.x, coords.y] < GHexes.altitude[coords.x, coords.y]) costDynamite += GHexes.altitude[coords.x, coords.y] - GHexes.altitudePreview[coords.x, coords.y];
		else costPileOfDirt += GHexes.altitudePreview[coords.x, coords.y] - GHexes.altitude[coords.x, coords.y];
	}

	/// <summary>
	/// With removeLabels false, labels and cost totals are kept.
	/// </summary>
	private void ClearPreview(bool removeLabels = true)
	{
		for (int i = 0; i < _hexPreviewed.Count; i++)
		{
			var c = _hexPreviewed[i];
			GHexes.altitudePreview[c.x, c.y] = float.MinValue;
		}
		_hexPreviewed.Clear();
		if (removeLabels)
		{
			costDynamite = 0f;
			costPileOfDirt = 0f;
			for (int i = 0; i < labels.Count; i++)
			{
				labels[i].gameObject.SetActive(false);
			}
		}
		_centerHexes.Clear();
	}
	
	/// <summary>
	/// Charges the floored costs unless free mode; each hex is recorded in the build history before
	/// its altitude is overwritten.
	/// </summary>
	private void ApplyPreview()
	{
		soundOnApply?.Play(int2.negative);
		if(!GGame.AllFree)
		{
			itemDynamite	.nbOwned -= Mathf.FloorToInt(costDynamite);
			itemPileOfDirt	.nbOwned -= Mathf.FloorToInt(costPileOfDirt) - Mathf.FloorToInt(costDynamite);
		}
		// Update altitude
		for (int i = 0; i < _hexPreviewed.Count; i++)
		{
			var c = _hexPreviewed[i];
			SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(c), SHistory.ActionType.Modified);
			GHexes.altitude[c.x, c.y] = GHexes.altitudePreview[c.x, c.y];
			SSingleton<SWorld_Generation>.Inst.Recompute1Hex_PosFromAltitude(c);
		}
		// Runs only after every hex has its new altitude and position.
		for (int i = 0; i < _hexPreviewed.Count; i++)
		{
			var c = _hexPreviewed[i];
			SSingleton<SWorld_Generation>.Inst.Recompute1Hex_AltitudeData(c,false,true,true);
			SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(c);
			SSingleton<SViewWorld>.Inst.OnAltitudeTxChange(c);
			SSingleton<SViewWater>.Inst.UpdateWaterAltitudeChanged(c);
			SSingleton<SViewArea>.Inst.OnChangeHex(c);
		}
		SSingleton<SWorld_Generation>.Inst.Recompute_Mountains7Hexa(_hexPreviewed);
	}

	/// <summary>
	/// Up vector scaled by world radius plus the given altitude.
	/// </summary>
	private Vector3 GetPosAlt(int2 coords, float alt)
	{
		return GHexes.upVector[coords.x, coords.y] * (alt + GWorld.worldRadius);
	}

	/// <summary>
	/// Same, using the hex's preview altitude.
	/// </summary>
	private Vector3 GetPosPreview(int2 coords)
	{
		return GHexes.upVector[coords.x, coords.y] * (GHexes.altitudePreview[coords.x,coords.y] + GWorld.worldRadius);
	}
}
