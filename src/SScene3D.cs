/*
 * Runs the 3D scene's per-frame interaction. Each OnUpdate reads the mouse and input state, hides
 * the transient UI meshes, then branches on GScene3D.actionMode (None, WaitingForActionRelease,
 * Animal, Build, Delete, Drag, Duplicate, RectSelect) to select, build, destroy, move, copy or
 * box-select hex contents. Modes change inside that branch and through ResetAction and TryCancel;
 * ResetAction also commits the pending build history. Refresh_UISelectionAndMouseover redraws the
 * selection hexes and mouseover lines and hexes from the shared selection and
 * GScene3D.mouseoverLines. RectSelection builds the screen quad that OnRenderObject draws and that
 * the RectSelect flood fill tests hexes against.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;
using System;

public class SScene3D : SSceneSingleton<SScene3D>
{
	/// <summary>
	/// Serializable so its material can be set in the inspector. The lists are hidden because they
	/// are rebuilt at runtime: coordsOpen is the flood-fill queue, and coordsFound holds the hexes
	/// that passed the quad test and may be added to the selection.
	/// </summary>
	[System.Serializable]
	public class RectSelection
	{
		public enum Mode
		{
			Rect, ParallelogramA, ParallelogramB
		}

		public Material material;

		[HideInInspector] public Mode mode;
		/// <summary>
		/// Copy of the selection taken when rect mode opens. TryCancel restores it, and shift or
		/// ctrl rect selections start again from it every frame.
		/// </summary>
		[HideInInspector] public List<SSelection.SelectedContent> selectionBefore;
		[HideInInspector] public List<int2> coordsFound = new List<int2>();
		[HideInInspector] public List<int2> coordsOpen = new List<int2>();
		/// <summary>
		/// Reused buffer that GetCorners returns, so every caller gets the same array and its
		/// contents change on the next call.
		/// </summary>
		Vector2[] corners = new Vector2[4];

		// Here the corners are just the screen viewport [0,1] so it is decoupled from resolution and can be called in Update
		public Vector2[] GetCorners()
		{
			// Mouse start and end pos: corners unsorted
			Vector2 start = SScene3D.Inst._actionStartMousePosition;
			// The other corner is the press position stored by OnUpdate or ResetAction, in screen
			// pixels like Input.mousePosition.
			Vector2 end = (Vector2)Input.mousePosition;

			// Sort start end so that start is always lower than end
			if (start.y > end.y)
				SMisc.Reverse(ref start, ref end);

			// Compute the opposite end
			float heightDiff = end.y - start.y;
			// -1 while itemAction is held, +1 while itemAction2 is held, 0 when both or neither
			// are held. Non-zero values slant the box into a parallelogram.
			int semicolonSide = ((GInputs.itemAction.IsKey()) ? -1 : 0) + ((GInputs.itemAction2.IsKey()) ? 1 : 0);

			// tan(30°) is about 0.577. With heightDiff 100 px and side +1, the offset is about
			// 57.7 px, so the sides lean 30° from vertical. With side 0 the offset is 0 and the
			// shape stays a rectangle.
			float semicolonOffset = Mathf.Tan(30 * Mathf.Deg2Rad) * heightDiff * semicolonSide;

			// With offset 0, peak becomes (start.x, end.y) and bottom becomes (end.x, start.y),
			// which are the two missing rectangle corners. Otherwise the top corner is pushed
			// along by the offset and the bottom corner is pushed back by it.
			Vector2 peak = start + new Vector2(semicolonOffset, heightDiff);
			Vector2 bottom = end + new Vector2(-semicolonOffset, -heightDiff);

			// Sort corners
			if (start.x > bottom.x)
				SMisc.Reverse(ref start, ref bottom);

			// After both swaps, start and bottom share the lower y, with start on the left. End
			// and peak share the upper y, with end on the left. So the corners come out as
			// lower-left, lower-right, upper-left, upper-right.
			if (end.x > peak.x)
				SMisc.Reverse(ref end, ref peak);

			// Dividing by the screen size maps pixels into the [0,1] viewport space used by
			// GL.LoadOrtho and Camera.WorldToViewportPoint.
			Vector2 dimensions = new Vector2(Screen.width, Screen.height);

			// Convert to viewport coordinates
			corners[0] = start / dimensions;
			corners[1] = bottom / dimensions;
			corners[2] = end / dimensions;
			corners[3] = peak / dimensions;

			return corners;
		}

		/// <summary>
		/// Tests a viewport point against the current quad after pushing each corner outward by a
		/// third of the hex width horizontally and a quarter vertically. This lets hexes whose
		/// centres sit just outside the dragged edges still count. The corners are read again on
		/// each call, so the quad follows the live mouse position.
		/// </summary>
		public bool IsInRect (Vector2 p, int2 coords, float hexagonWidth)
		{
			Vector2[] c = GetCorners();

			Vector3 p3D = p;
			Vector2 marginForHexagons = new Vector2(hexagonWidth / 3, hexagonWidth / 4);
			// A (lower-left) moves left and down, B (lower-right) moves right and down, C
			// (upper-left) moves left and up, and D (upper-right) moves right and up.
			Vector3 cornerA = new Vector3(c[0].x - marginForHexagons.x, c[0].y - marginForHexagons.y, 0);
			Vector3 cornerB = new Vector3(c[1].x + marginForHexagons.x, c[1].y - marginForHexagons.y, 0);
			Vector3 cornerC = new Vector3(c[2].x - marginForHexagons.x, c[2].y + marginForHexagons.y, 0);
			Vector3 cornerD = new Vector3(c[3].x + marginForHexagons.x, c[3].y + marginForHexagons.y, 0);

			Vector3 ap = p3D - cornerA;
			Vector3 bp = p3D - cornerB;
			Vector3 cp = p3D - cornerC;
			Vector3 dp = p3D - cornerD;

			// Read these by what they subtract, not by their names. The edges run A→C, C→D, D→B,
			// B→A: up the left side, across the top, down the right side and back along the
			// bottom, which is clockwise in viewport space.
			Vector3 cornerBcornerA = cornerC - cornerA;
			Vector3 cornerDcornerC = cornerD - cornerC;
			Vector3 cornerBcornerD = cornerB - cornerD;
			Vector3 cornerAcornerB = cornerA - cornerB;

			// For a clockwise quad, an inside point lies to the right of every edge, which gives a
			// negative z in cross(edge, point − edgeStart). Example: edge (0,1) with the point at
			// (1,0) from its start gives 0·0 − 1·1 = −1. A point exactly on an edge gives 0 and is
			// rejected.
			bool pInAB = Vector3.Cross(cornerBcornerA, ap).z < 0;
			bool pInCD = Vector3.Cross(cornerDcornerC, cp).z < 0;
			bool pInDB = Vector3.Cross(cornerBcornerD, dp).z < 0;
			bool pInBA = Vector3.Cross(cornerAcornerB, bp).z < 0;

			return pInAB && pInCD && pInDB && pInBA;
		}
	}
	public GameObject uiMeshesParent;
	public UIWay uiWay_Building;
	public CUiLine uiLinePrefab;
	public CUiLine uiLineSecondaryPrefab;
	public Transform uiLinesMouseoverParent;
	public Transform uiLinesSelectionParent;
	/// <summary>
	/// Pool of secondary mouseover lines. GetFreeUiLine_MouseoverSecondary grows it on demand, and
	/// HideMouseOverUI deactivates its members instead of destroying them.
	/// </summary>
	List<CUiLine> _uiLinesMouseoverSecondary = new List<CUiLine>();
	public CUiLine _uiLinesMouseoverPrimary;
	/// <summary>
	/// These line instances, and the primary mouseover line, are created in OnInit. OnUpdate
	/// dereferences them, so it depends on OnInit having run first.
	/// </summary>
	CUiLine _uiLineBuilding;
	CUiLine _uiLineSelection;
	public UILinks uiLinks;
	public UIHex uiHex_Selection;
	public UIHex uiHex_MouseOver;
	public UIHex uiHex_ItemBuilding;
	public UIHex uiHex_TerrainPreview;
	public UIHex uiHex_DepotRange;
	public UIHex uiHex_DamPump;
	public UIHex uiHex_Way;
	public UIHex uiHex_NonStandardHex;
	public UITransparentBuilding uiTransparentBuilding;
	public GameObject fxBuildItem;
	public GameObject fxDestroyItem;
	public GameObject fxDynamite;
	public GameObject fxPileOfDirt;
	public GameObject fxCable;
	public GameObject fxBombExplosion;
	public AnimationCurve fxVehicleSpeed;
	public AnimationCurve bomb;
	public AnimationCurve bomb2;
	public Light lightSun;

	public UnityEngine.Rendering.Universal.ScriptableRendererFeature ambiantOcclusion;
	public UnityEngine.Rendering.VolumeProfile postProcessVolumeProfile;
	[Header("----- Debug and misc -----")]
	public bool waterAtStartInEditor;
	public Vector3 debugVector3;

	/// <summary>
	/// Hash of the mouseover lines from the last refresh. Comparing against it lets hover refreshes
	/// be skipped while nothing under the cursor changes.
	/// </summary>
	int _hashMouseoverLines;
	/// <summary>
	/// Hex of the last action-key release, negative until the first release. It is paired with
	/// _lastActionKeyUpTime to detect double clicks.
	/// </summary>
	int2 _lastActionMouseCoords = int2.negative;
	/// <summary>
	/// Set on each action press and by ResetAction. A drag starts once the key has been held longer
	/// than GScene3D.dragTrigger_PressDuration after this time.
	/// </summary>
	float _actionStartTime;
	float _lastActionKeyUpTime;
	/// <summary>
	/// Screen pixel position of the press. Rect mode opens once the mouse moves farther than
	/// rectTrigger_PressDistance from it, and GetCorners uses it as the fixed corner.
	/// </summary>
	Vector2 _actionStartMousePosition = Vector2.zero;

	/// <summary>
	/// Keeps hover refreshes firing on the frame after the cursor leaves an animal, so its
	/// highlight gets cleared.
	/// </summary>
	bool _animalHoveredLastFrame;

	public Texture rectTexture;

	// Methods
	#region Methods
	public void RefreshMouseOver ()
	{
		// Public entry point so other code can force the selection and mouseover meshes to redraw.
		Refresh_UISelectionAndMouseover();
	}

	/// <summary>
	/// Draws one hex outline on the mouseover mesh or the selection mesh. Negative coords hide the
	/// whole chosen mesh instead of drawing. index is passed through to Generate so several hexes
	/// can share one mesh.
	/// </summary>
	public void ShowHex (int2 coords, bool isMouseOver, bool isToDelete = false, bool isToDeleteIfShift = false, int index = 0)
	{
		UIHex hex;
		if (isMouseOver)
			hex = uiHex_MouseOver;
		else
			hex = uiHex_Selection;

		// isToDelete takes priority over isToDeleteIfShift. When neither is set the value is null,
		// and the default over or selected colour is used below.
		CColor? hexColor = isToDelete ? GColors.colorDestroy : (isToDeleteIfShift ? (CColor?)GColors.colorNeedShift : null);

		if (coords.Negative)
		{
			hex.SetActiveAllGO(false);
			return;
		}
		
		// Mouseover hexes are drawn at 0.6 alpha; selection hexes pass 0.
		float alpha = (isMouseOver) ? .6f : 0f;

		// Color
		CColor thisColor = hexColor ?? ((isMouseOver) ? GColors.hexOver : GColors.hexSelected);

		CItem_Content item = SSingleton<SWorld>.Inst.GetContent(coords);
		int isBuilding = 0;
		// Seven-hex contents, and hexes belonging to a CItem_ContentNei, are drawn in building
		// mode. For the latter, coords are moved to the building's centre so the outline covers
		// the whole building rather than one piece.
		if (item != null && item.is7Hex)
			isBuilding = 1;
		else
		{
			CItem_ContentNei content = item as CItem_ContentNei;
			if (content != null)
			{
				isBuilding = 1;
				coords = content.Get7HexCenter(coords);
			}
		}

		hex.Generate(coords, alpha, thisColor, index, isBuilding);
	}

	/// <summary>
	/// A null line is ignored. Build and BuildingInvalid types reuse the single building line;
	/// every other type reuses the single selection line.
	/// </summary>
	public void ShowLine (CLine line, CUiLine.Type type, bool isReverse = false)
	{
		if (line == null)
			return;

		((type == CUiLine.Type.Build || type == CUiLine.Type.BuildingInvalid) ? _uiLineBuilding : _uiLineSelection).Reset(line, type, isReverse);
	}

	public void ShowBuildingWay (List<int2> hexes, CItem_Way itemWay, CColor colorOK, CColor colorKO)
	{
		uiWay_Building.Update(hexes, itemWay, colorOK, colorKO);
	}

	public void AddUiLink (int2 coordStart, int2 coordEnd, CColor color)
	{
		uiLinks.AddLink(coordStart, coordEnd, color);
	}

	/// <summary>
	/// Returns the first pooled line that is inactive in the hierarchy, or instantiates a new one
	/// under the mouseover parent and adds it to the pool. The pool is only ever grown here.
	/// </summary>
	CUiLine GetFreeUiLine_MouseoverSecondary()
	{
		for (int i = 0; i < _uiLinesMouseoverSecondary.Count; i++)
		{
			if (!_uiLinesMouseoverSecondary[i].gameObject.activeInHierarchy)
				return _uiLinesMouseoverSecondary[i];
		}

		CUiLine uiLine = UnityEngine.Object.Instantiate(uiLineSecondaryPrefab, uiLinesMouseoverParent);
		uiLine.name = "LineMouseover";
		_uiLinesMouseoverSecondary.Add(uiLine);

		return uiLine;
	}
	#endregion


	// Engine methods
	#region Engine methods
	protected override void Awake ()
	{
		base.Awake();
		// The skybox camera is looked up by GameObject name and kept disabled until OnInit turns
		// it on.
		GScene3D.camSkybox = GameObject.Find("Camera skybox").GetComponent<Camera>();
		GScene3D.camSkybox.enabled = false;
	}

	protected override void OnInit ()
	{
		// Clone skybox material to prevent shared modif
		RenderSettings.skybox = Instantiate(RenderSettings.skybox);

		
		// The skybox camera is enabled only after the skybox material has been cloned above.
		GScene3D.camSkybox.enabled = true;

		GScene3D.fxParentGO = GameObject.Find("FX").transform;

		// Instantiate UI lines
		_uiLineBuilding = UnityEngine.Object.Instantiate(uiLinePrefab, uiLinesSelectionParent);
		_uiLineBuilding.name = "LineBuilding";

		_uiLineSelection = UnityEngine.Object.Instantiate(uiLinePrefab, uiLinesSelectionParent);
		_uiLineSelection.name = "LineSelection";
		
		_uiLinesMouseoverPrimary = UnityEngine.Object.Instantiate(uiLinePrefab, uiLinesMouseoverParent);
		_uiLinesMouseoverPrimary.name = "LineMouseoverPrimary";
	}

	protected override void OnActivate ()
	{
		GScene3D.camSkybox.gameObject.SetActive(false);
		GScene3D.camSkybox.gameObject.SetActive(true);

		// Every activation starts with an empty selection.
		SSingleton<SSelection>.Inst.selection.Clear();

		base.OnActivate();
	}



	// Make sure to use it even when canceled for any reason (in settings for exemple)
	public void ResetAction ()
	{
		// The unselect sound plays only when leaving Animal, Delete, Drag or Duplicate.
		if (GScene3D.actionMode == GScene3D.ActionModes.Animal
			|| GScene3D.actionMode == GScene3D.ActionModes.Delete
			|| GScene3D.actionMode == GScene3D.ActionModes.Drag
			|| GScene3D.actionMode == GScene3D.ActionModes.Duplicate)
		{
			SSounds.Inst.PlayUnselectNextFrame();
		}
		// If the action key is still down, the mode waits for its release. Otherwise that release
		// would reach the None branch and be handled as a click that selects or unselects.
		GScene3D.actionMode = (GInputs.action.IsKey()) ? GScene3D.ActionModes.WaitingForActionRelease : GScene3D.ActionModes.None;
		// Restarting the timer and origin keeps a key still held from instantly counting as a long
		// press or a rect drag.
		_actionStartTime = Time.realtimeSinceStartup;
		_actionStartMousePosition = Input.mousePosition;
		// Commits whatever the finished action added to the history's pending entry.
		SSingleton<SHistory>.Inst.historyBuild.AddDoing();
	}

	// Return true if caller should exit
	public override bool TryCancel (bool isEscape = false)
	{
		// Drag restores the cut contents and clears the item bar. RectSelect puts back the
		// selection from before the drag. Both report true. In every other mode the selection is
		// cleared, and the return is true only if something was selected and no bar item was
		// chosen.
		if (GScene3D.actionMode == GScene3D.ActionModes.Drag)
		{
			SSingleton<SSelection>.Inst.CancelCut();

			SSingleton<SSelection>.Inst.UnselectAll();

			ResetAction();

			// Unselect item bar if any
			SSceneSingleton<SSceneHud_ItemsBars>.Inst.UnselectItemBar();

			return true;
		}
		else if (GScene3D.actionMode == GScene3D.ActionModes.RectSelect)
		{
			SSingleton<SSelection>.Inst.selection = rectSelection.selectionBefore;
			Refresh_UISelectionAndMouseover();
			ResetAction();
			return true;
		}
		else
		{
			bool hadSelection = SSingleton<SSelection>.Inst.selection.Count > 0;

			if (GSceneHud.itemInBarSelected != null)
				hadSelection = false;

			SSingleton<SSelection>.Inst.UnselectAll();

			Refresh_UISelectionAndMouseover();

			ResetAction();

			return hadSelection;
		}
	}

	protected override void OnUpdate ()
	{
		// Scene UI meshes are hidden only when both hideUI and hideUI_includeScene3D are set.
		bool enableGUI = (!GGame.hideUI || !GGame.hideUI_includeScene3D);
		if (uiMeshesParent.activeSelf != enableGUI)
			uiMeshesParent.SetActive(enableGUI);

		SSingleton<SSelection>.Inst.hasChangedLastFrame = SSingleton<SSelection>.Inst.controlHasChanged.IsChanged(SSingleton<SSelection>.Inst.GetHash());

		// Detect mouseover
		bool isCursorOnGround = SSingleton<SMouse>.Inst.IsCursorOnGround();
		// mouseoverCoords is negative when the cursor is off the ground, while mouseWorldCoords
		// keeps the raw hit. Build, Drag and Duplicate use the first; RectSelect and drag pickup
		// use the second.
		GScene3D.mouseoverCoords = ((isCursorOnGround)) ? GMouse.mouseWorldCoords : int2.negative;
		int2 mouseoverCoords = GScene3D.mouseoverCoords;
		int2 mouseWorldCoords = GMouse.mouseWorldCoords;
		Vector2 mousePosition = Input.mousePosition;

		// Detect mouse movement
		GScene3D.mouseMovedHex = GScene3D.mouseoverCoordsLastFrame != mouseoverCoords;

		// UI : prepare selection and remove mouseover
		CItem mouseoverItem = SSingleton<SWorld>.Inst.GetContentOrGround(mouseoverCoords);
		CItem_Content mouseoverItemContent = mouseoverItem as CItem_Content;
		CItem_Way mouseoverItemWay = mouseoverItem as CItem_Way;

		CItem itemInBarSelected = GSceneHud.itemInBarSelected;

		bool hasReleasedActionKeyUpDouble = false;
		// Transient meshes are hidden every frame, and the mode branches below re-enable what they
		// need for this frame.
		uiWay_Building.lineRenderer.gameObject.SetActive(false);

		_uiLineBuilding.mainTr.gameObject.SetActive(false);
		_uiLineSelection.mainTr.gameObject.SetActive(false);
		uiLinks.SetActiveAllGO(false);
		uiTransparentBuilding.SetActiveAllGO();
		uiHex_ItemBuilding.SetActiveAllGO(false);
		uiHex_DepotRange.SetActiveAllGO(false);
		uiHex_DamPump.SetActiveAllGO(false);
		uiHex_Way.SetActiveAllGO(false);
		uiHex_NonStandardHex.SetActiveAllGO(false);
		uiHex_TerrainPreview.SetActiveAllGO(false);
		GScene3D.mouseoverLines.Clear();

		if (GInputs.action.IsKeyDown())
		{
			_actionStartTime = Time.realtimeSinceStartup;
			_actionStartMousePosition = Input.mousePosition;
		}

		// A double click is a release within 0.25 s of the previous release on the same hex.
		// Example: releases at 10.00 s and 10.20 s on (5,7) differ by 0.2 < 0.25, so the flag is
		// set. Moving to another hex between them cancels it.
		if (GInputs.action.IsKeyUp())
		{
			if (Mathf.Abs(_lastActionKeyUpTime - Time.realtimeSinceStartup) < .25f && _lastActionMouseCoords == mouseoverCoords)
				hasReleasedActionKeyUpDouble = true;

			_lastActionKeyUpTime = Time.realtimeSinceStartup;
			_lastActionMouseCoords = mouseoverCoords;
		}

		// Update selected contents
		for (int i = 0; i < SSingleton<SSelection>.Inst.selection.Count; i++)
		{
			SSelection.SelectedContent selected = SSingleton<SSelection>.Inst.selection[i];
			if (selected.coords.Positive && GScene3D.actionMode != GScene3D.ActionModes.Drag && GScene3D.actionMode != GScene3D.ActionModes.Duplicate)
			{
				CItem_Content content = SSingleton<SWorld>.Inst.GetContent(selected.coords);
				if (content != null && content.IsSelectable(selected.coords))
					content.Update_IfSelected(selected.coords, i);
			}
		}

		// In dev mode the scroll wheel changes the range used by range building, clamped at 0. For
		// example, a delta of 1.2 is rounded up and adds 2.
		if (GScene3D.isRangeBuilding && GGame.debugDevMode)
		{
			Refresh_UISelectionAndMouseover();
			GScene3D.debugCtrlRange = Mathf.Max(GScene3D.debugCtrlRange + Mathf.CeilToInt(Input.mouseScrollDelta.y), 0);
		}

		// Build & destroy
		#region ComputeActions
		if (GScene3D.actionMode == GScene3D.ActionModes.None)
		{
			if (Input.GetKeyDown(KeyCode.B) && GGame.debugDevMode && !SSingleton<SScenesManager>.Inst.IsFocusOnInputField())
			{
				SSceneSingleton<SSceneCinematic>.Inst.cameraFollow.PlayFromAnimal(SSingleton<SEnvironmentFXAnimals>.Inst.bird.gameObject.transform);
				GScene3D.actionMode = GScene3D.ActionModes.Animal;
				SSingleton<SSelection>.Inst.UnselectAll();
			}

			// Setting the mode here does not run the Build or Delete branch this frame, because
			// this if/else chain has already taken the None branch.
			if (itemInBarSelected != null)
				GScene3D.actionMode = GScene3D.ActionModes.Build;
			else if (SSceneSingleton<SSceneHud_ItemsBars>.Inst.IsDeleteOn())
				GScene3D.actionMode = GScene3D.ActionModes.Delete;

			// Double click on a selectable content : select all visible contents of the same type
			bool doRectSelection = (hasReleasedActionKeyUpDouble && mouseoverItemContent != null && mouseoverItemContent.IsSelectable(mouseoverCoords) && !mouseoverItemContent.preventDrag);
			// Double click: gathers every hex in the view area whose projected centre lies inside
			// the viewport and whose content is the same object as the one under the mouse. Ctrl
			// removes those hexes from the selection; otherwise they are added.
			if (doRectSelection)
			{
				// Unselect all if no shift
				if (!GInputs.shift.IsKey() && !GInputs.ctrl.IsKey())
					SSingleton<SSelection>.Inst.UnselectAll();

				// Get all building of the same type in view
				rectSelection.coordsFound.Clear();
				RectArea viewRect = SSingleton<SViewArea>.Inst.Rect;
				for (int column = 0; column < viewRect.width; column++)
				{
					(int x, int start, int end) = viewRect.GetColumn(column);
					for (int y = start; y < end; y++)
					{
						int2 c = new int2(x, y);
						Vector3 pos = GHexes.Pos(c);
						Vector2 viewport = GCamera.camera.WorldToViewportPoint(pos);

						bool isViewportMatch = (viewport.x >= 0 && viewport.x <= 1 && viewport.y >= 0 && viewport.y <= 1);
						// The match is by reference, so hexes count as the same type only when
						// GetContent returns the very same instance.
						bool isSameType = (SSingleton<SWorld>.Inst.GetContent(c) == mouseoverItemContent);
						bool isAddable = SSingleton<SSelection>.Inst.CanAddToMultiSelection(c);
						bool valid = isAddable && isSameType && isViewportMatch;
						
						if (valid)
							rectSelection.coordsFound.Add(c);
					}
				}
				
				// If ctrl : remove from selection
				if (GInputs.ctrl.IsKey())
				{
					SSingleton<SSelection>.Inst.Unselect(rectSelection.coordsFound);
				}
				// Else add to selection
				else
				{
					SSingleton<SSelection>.Inst.Select(rectSelection.coordsFound, true, SSelection.Type.ADD);
				}
			}
			// If pressing opens a drag or a rect view
			else if (GInputs.action.IsKey())
			{
				// Drag
				bool canDragSelection = Time.realtimeSinceStartup - _actionStartTime > GScene3D.dragTrigger_PressDuration;

				if (canDragSelection)
				{
					int2 containerCoords = mouseWorldCoords;
					CItem_Content content = mouseoverItemContent;

					// For a piece of a multi-hex building, the selection test and the drag work
					// from the building's centre hex.
					if (content as CItem_ContentNei != null)
					{
						containerCoords = (content as CItem_ContentNei).Get7HexCenter(mouseWorldCoords);
						content = SSingleton<SWorld>.Inst.GetContent(containerCoords);
					}

					// An already selected hex drags the whole selection when CanDragSelection
					// allows it. Otherwise a message names the single item or reports several.
					if (SSingleton<SSelection>.Inst.IsSelected(containerCoords))
					{
						// Auto selection is a mouseover selection, the player should be at least shiftier to modify it's selection like this
						if (SSingleton<SSelection>.Inst.CanDragSelection())
						{
							SSingleton<SSelection>.Inst.ComputeSelectionData();
							SSingleton<SSelection>.Inst.CutSelection();
							GScene3D.actionMode = GScene3D.ActionModes.Drag;
						}
						else if (SSingleton<SSelection>.Inst.selection.Count == 1)
						{
							SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CantMoveOne", SSingleton<SSelection>.Inst.selection[0].item.localizedName), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
						}
						else
						{
							SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CantMoveMany"), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
						}
					}
					else if (content != null && content.IsSelectable(containerCoords))
					{
						// Auto selecting will modifying the auto selected and not the shifted, no matter they do, we dont have much choice here to be consistant
						if (!content.preventDrag)
						{
							SSingleton<SSelection>.Inst.UnselectAll();
							SSingleton<SSelection>.Inst.Select(containerCoords, true, SSelection.Type.ADD, true);
							SSingleton<SSelection>.Inst.ComputeSelectionData();
							SSingleton<SSelection>.Inst.CutSelection();

							GScene3D.actionMode = GScene3D.ActionModes.Drag;
						}
						else
						{
							SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CantMoveOne", content.localizedName), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
						}
					}
				}

				// Open rect view
				bool openRectView = (_actionStartMousePosition - mousePosition).magnitude > GScene3D.rectTrigger_PressDistance && GScene3D.actionMode != GScene3D.ActionModes.Drag;
				if (openRectView)
				{
					rectSelection.selectionBefore = new List<SSelection.SelectedContent>(SSingleton<SSelection>.Inst.selection);
					GScene3D.actionMode = GScene3D.ActionModes.RectSelect;
				}
			}
			else if (isCursorOnGround)
			{
				// Hovering a way fills GScene3D.mouseoverLines, and the refresh below draws them.
				if (mouseoverItemWay != null)
					SSingleton<SWays>.Inst.SetMouseoverLinesAtCoord(mouseoverCoords, GScene3D.mouseoverLines);

				// Animal mouseover
				int hash = GetHash(GScene3D.mouseoverLines);

				bool animalHoveredThisFrame = Physics.Raycast(UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit animalRaycast, Mathf.Infinity, LayerMask.GetMask("Animals"));

				// Refresh selection or mouseover mesh
				bool hasChanged = hash != _hashMouseoverLines || GMouse.mouseWorldCoords != GMouse.mouseWorldCoords_LastFrame || animalHoveredThisFrame || _animalHoveredLastFrame;
				if (hasChanged)
				{
					_hashMouseoverLines = hash;
					Refresh_UISelectionAndMouseover();
				}
				_animalHoveredLastFrame = animalHoveredThisFrame;
				
				// On release: an animal starts camera follow; a selectable item is handled by
				// modifier, where none replaces the selection and plays a select sound, shift adds
				// and ctrl removes; anything else clears the selection.
				if (GInputs.action.IsKeyUp())
				{
					if (animalHoveredThisFrame)
					{
						SSingleton<SSelection>.Inst.UnselectAll();

						// Camera follow
						SSceneSingleton<SSceneCinematic>.Inst.cameraFollow.PlayFromAnimal(animalRaycast.collider.transform);
						GScene3D.actionMode = GScene3D.ActionModes.Animal;
					}
					else if (mouseoverItem != null && mouseoverItem.IsSelectable(mouseoverCoords))
					{
						if (!GInputs.shift.IsKey() && !GInputs.ctrl.IsKey())
						{
							SSingleton<SSelection>.Inst.UnselectAll();
							SSingleton<SSelection>.Inst.Select(mouseoverCoords, false, SSelection.Type.ADD, true);

							CItem item = SSingleton<SSelection>.Inst.selection[0].item;
							CAssetSound sound = item.soundOnSelect;
							if (sound == null)
								sound = item.uiGroup?.soundOnSelect;
							sound?.Play();
						}

						if (GInputs.shift.IsKey())
						{
							SSingleton<SSelection>.Inst.Select(mouseoverCoords, false, SSelection.Type.ADD, true);
						}
						else if (GInputs.ctrl.IsKey())
						{
							SSingleton<SSelection>.Inst.Unselect(mouseoverCoords, true);
						}
					}
					else
						SSingleton<SSelection>.Inst.UnselectAll();
				}

				SelectAndCopy(mouseoverCoords, mouseoverItemContent);
			}

			bool shitfingInput = GInputs.shift.IsKey();
			bool controllingInput = GInputs.ctrl.IsKey();

			// Copy needs ctrl or shift, and shift is passed on to the clipboard copy. Only with
			// ctrl does the copy go on to Duplicate mode for placing copies.
			if (GInputs.copy.IsKeyDown() && SSingleton<SSelection>.Inst.CanCopySelection() && SSingleton<SSelection>.Inst.selection.Count > 0 && (controllingInput || shitfingInput))
			{
				SSingleton<SSelection>.Inst.ComputeSelectionData();
				SSingleton<SSelection>.Inst.CopySelectionToClipboard(shitfingInput);

				if (controllingInput)
					GScene3D.actionMode = GScene3D.ActionModes.Duplicate;
			}

			// Ctrl+cut cuts the selection, copies it to the clipboard and enters Drag, subject to
			// the same CanDragSelection check as a drag.
			if (GInputs.cut.IsKeyDown() && SSingleton<SSelection>.Inst.selection.Count > 0 && controllingInput)
			{
				if (SSingleton<SSelection>.Inst.CanDragSelection())
				{
					SSingleton<SSelection>.Inst.ComputeSelectionData();
					SSingleton<SSelection>.Inst.CutSelection();
					SSingleton<SSelection>.Inst.CopySelectionToClipboard(false);
					GScene3D.actionMode = GScene3D.ActionModes.Drag;
				}
				else if (SSingleton<SSelection>.Inst.selection.Count == 1)
				{
					SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CantMoveOne", SSingleton<SSelection>.Inst.selection[0].item.localizedName), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
				}
				else
				{
					SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CantMoveMany"), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
				}
			}
			
			// Paste clears the selection first and enters Duplicate only when the clipboard
			// produced a selection.
			if (GInputs.paste.IsKeyDown() && (shitfingInput || controllingInput))
			{
				SSingleton<SSelection>.Inst.UnselectAll();

				if (SSingleton<SSelection>.Inst.CreateSelectionFromClipboard(shitfingInput))
					GScene3D.actionMode = GScene3D.ActionModes.Duplicate;
			}

			// Make selection always mouseover
			if (GScene3D.actionMode != GScene3D.ActionModes.None)
			{
				Refresh_UISelectionAndMouseover();
			}
		}
		else if (GScene3D.actionMode == GScene3D.ActionModes.WaitingForActionRelease)
		{
			// Only the release of the action key leads back to None, so that release frame is
			// never handled as a click.
			if (GInputs.action.IsKeyUp())
				GScene3D.actionMode = GScene3D.ActionModes.None;
		}
		else if (GScene3D.actionMode == GScene3D.ActionModes.Animal)
		{
			// Releasing itemAction while the camera follows an animal hands that animal to
			// animalControl. The mode returns to None once neither cinematic is playing.
			if (SSceneSingleton<SSceneCinematic>.Inst.cameraFollow.animalFollowing != null && GInputs.itemAction.IsKeyUp())
			{
				SSceneSingleton<SSceneCinematic>.Inst.animalControl.PlayFromAnimal(SSceneSingleton<SSceneCinematic>.Inst.cameraFollow.animalFollowing);
				SSceneSingleton<SSceneCinematic>.Inst.cameraFollow.animalFollowing = null;
			}

			// Done
			if (!(SSceneSingleton<SSceneCinematic>.Inst.cameraFollow.IsPlaying() || SSceneSingleton<SSceneCinematic>.Inst.animalControl.IsPlaying()))
			{
				GScene3D.actionMode = GScene3D.ActionModes.None;
			}
		}
		else if (GScene3D.actionMode == GScene3D.ActionModes.Build)
		{
			// Build mode never keeps a selection. The bar item receives both the current and the
			// last-frame hex, so it can act on the move between frames.
			if (SSingleton<SSelection>.Inst.selection.Count > 0)
				SSingleton<SSelection>.Inst.UnselectAll();

			// Build
			if (isCursorOnGround && SSingleton<SWorld>.Inst.IsOutsideOfPoles(GScene3D.mouseoverCoords) && itemInBarSelected != null)
			{
				itemInBarSelected.Update_TryToBuild(GScene3D.mouseoverCoords, GScene3D.mouseoverCoordsLastFrame);
			}

			// Hide mouseover mesh and Ui (previous mouseover still need to be froze while mouseover become undestriable color)
			Refresh_UISelectionAndMouseover();

			// Leaving Build happens as soon as the bar item is deselected.
			if (itemInBarSelected == null)
			{
				ResetAction();
			}
		}
		else if (GScene3D.actionMode == GScene3D.ActionModes.Delete)
		{
			if (SSingleton<SSelection>.Inst.selection.Count > 0)
				SSingleton<SSelection>.Inst.UnselectAll();

			// Hide mouseover mesh and Ui (previous mouseover still need to be froze while mouseover become undestriable color)
			if (GInputs.ctrl.IsKeyDown() || GInputs.ctrl.IsKeyUp())
				Refresh_UISelectionAndMouseover();

			// Destroy
			if (isCursorOnGround)
			{
				// Highlight way links
				if (mouseoverItemWay != null)
					SSingleton<SWays>.Inst.SetMouseoverLinesAtCoord(mouseoverCoords, GScene3D.mouseoverLines);

				// Refresh mouseover because it may have changed
				int hash = GetHash(GScene3D.mouseoverLines);
				if (hash != _hashMouseoverLines || GMouse.mouseWorldCoords != GMouse.mouseWorldCoords_LastFrame)
				{
					_hashMouseoverLines = hash;
					Refresh_UISelectionAndMouseover();
				}
			}

			// The range is debugCtrlRange while range building and 0 otherwise, meaning only the
			// hovered hex. Every hex in range resolves to its building centre and is destroyed on
			// press, or while the key is held and the mouse crosses into a new hex. Each
			// destruction is recorded in history.
			SSingleton<SWorld>.Inst.ApplyOnNeighbors(mouseoverCoords, (GScene3D.isRangeBuilding) ? GScene3D.debugCtrlRange : 0, true, (i, coord, _) =>
			{
				// We need to recompute the coords of container (rotation etc) but we need to stay on the base button which is the hex at coords,
				// So that we can loop over the shape of the car polygon for example, without messing up with how containers are orientated and located
				CItem_ContentNei container = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetDeletableContent(coord) as CItem_ContentNei;
				if (container != null)
					coord = container.Get7HexCenter(coord);

				CItem_Content content = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetDeletableContent(coord);
				CItem_Content forbiddenContent = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetDeletableContent(coord, true);

				// Destroy content
				if (content != null)
				{
					// Only destroy if holding action while moving over hexes, or on action press
					if ((GInputs.action.IsKey() && GScene3D.mouseMovedHex) || GInputs.action.IsKeyDown())
					{
						if (!content.preventDestroy)
						{
							SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(coord), SHistory.ActionType.Destroyed);
							content.Destroy(coord);

							// With refunds on, each destroyed content adds one back to its owned
							// count.
							if (GItems.refundItemsOnDestroy)
								content.nbOwned++;
						}
					}
				}

				// On press, a hex holding only content that the shifted lookup returns shows the
				// need-shift message instead of being destroyed.
				if (GInputs.action.IsKeyDown() && content == null && forbiddenContent != null)
				{
					SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_NeedShiftToDestroy"), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
				}
			});

			// Turning the delete toggle off leaves the mode.
			if (!SSceneSingleton<SSceneHud_ItemsBars>.Inst.IsDeleteOn())
				ResetAction();
		}
		else if (GScene3D.actionMode == GScene3D.ActionModes.Drag)
		{
			// Shortcut actions
			if (GInputs.itemAction.IsKeyDown())
				SSingleton<SSelection>.Inst.Mirror();

			if (GInputs.itemAction2.IsKeyDown())
				SSingleton<SSelection>.Inst.Rotate();

			if (GScene3D.mouseoverCoords.Positive)
			{
				// Build
				int imax = SSingleton<SSelection>.Inst.selection.Count;
				for (int i = 0; i < imax; i++)
				{
					SSelection.SelectedContent selected = SSingleton<SSelection>.Inst.selection[i];
					CItem_Content content = selected.item as CItem_Content;
					if (content != null)
					{
						int2 coords = SSingleton<SSelection>.Inst.GetCoordsTranslated(selected.relativeCoords, GScene3D.mouseoverCoords);
						if (SSingleton<SWorld>.Inst.IsOutsideOfPoles(coords))
						{
							bool isBuilding = content.IsBuildable(coords);
							bool isBuildingWith = content.IsBuildable(coords, true);
							content.GenerateItemBuildingMesh(coords, isBuilding, content, isBuildingWith, i);
						}
					}
				}

				// On release, each content is built at its target. If that fails or the target is
				// inside a pole, it is rebuilt at its original hex, so a failed drop returns
				// content to where it came from.
				if (GInputs.action.IsKeyUp())
				{
					for (int i = 0; i < SSingleton<SSelection>.Inst.selection.Count; i++)
					{
						SSelection.SelectedContent selection = SSingleton<SSelection>.Inst.selection[i];
						CItem_Content content = selection.item as CItem_Content;
						if (content != null)
						{
							// Get original coords (in case cant build here then build in the original position)
							int2 coordsFrom = selection.coords;
							selection.coords = int2.negative;
							int2 coordsTo = SSingleton<SSelection>.Inst.GetCoordsTranslated(selection.relativeCoords, GScene3D.mouseoverCoords);
							int2 stackHash = int2.negative;
							bool built = false;
							if (SSingleton<SWorld>.Inst.IsOutsideOfPoles(coordsTo))
							{
								built = content.Build_IFP(coordsTo, i, ref stackHash);
							}

							if (!built)
							{
								coordsTo = coordsFrom;
								built = content.Build_IFP(coordsTo, i, ref stackHash);
							}

							// If built back or there, set data
							if (built)
							{
								// Stacks are cloned before being stored on the world hex, while
								// contentData receives the selection entry's data object itself.
								CStacks stacksCopy = selection.stacks?.Clone();
								GHexes.stacks[coordsTo.x, coordsTo.y] = stacksCopy;
								GHexes.contentData[coordsTo.x, coordsTo.y] = selection.data;

								// Stacks data
								CItem_ContentStock contentHasStock = content as CItem_ContentStock;
								if (contentHasStock != null)
									contentHasStock.RefreshStacksInfos(coordsTo, stacksCopy);

								// History
								SSelection.SelectedContent selected = new SSelection.SelectedContent(selection);
								selected.coordsFrom = coordsFrom;
								selected.coords = coordsTo;
								SSingleton<SHistory>.Inst.historyBuild.doing.Add(selected, SHistory.ActionType.Dragged);
							}

							// OnDrag is called even when neither build succeeded; in that case
							// coordsTo equals coordsFrom.
							content.OnDrag(coordsFrom, coordsTo);
						}
					}

					// After the drop the selection is cleared, and ResetAction commits the drag's
					// history entry.
					SSingleton<SSelection>.Inst.UnselectAll();

					ResetAction();
				}

				// Refresh non standard hex selection
				DrawNonStandardHexInSelection(GScene3D.mouseoverCoords);
			}
		}
		else if (GScene3D.actionMode == GScene3D.ActionModes.Duplicate)
		{
			// Soft lock
			if (SSingleton<SSelection>.Inst.selection.Count == 0)
			{
				TryCancel();
			}
			// Duplicate
			else if (GScene3D.mouseoverCoords.Positive)
			{
				// Shortcut actions
				if (GInputs.itemAction.IsKeyDown())
					SSingleton<SSelection>.Inst.Mirror();

				if (GInputs.itemAction2.IsKeyDown())
					SSingleton<SSelection>.Inst.Rotate();

				// Build
				int imax = SSingleton<SSelection>.Inst.selection.Count;
				for (int i = 0; i < imax; i++)
				{
					SSelection.SelectedContent selected = SSingleton<SSelection>.Inst.selection[i];
					CItem_Content content = selected.item as CItem_Content;
					if (content != null)
					{
						int2 coords = SSingleton<SSelection>.Inst.GetCoordsTranslated(selected.relativeCoords, GScene3D.mouseoverCoords);
						int2 coordsLastFrame = SSingleton<SSelection>.Inst.GetCoordsTranslated(selected.relativeCoords, GScene3D.mouseoverCoordsLastFrame);

						// Both this frame's and last frame's target hexes must be outside the
						// poles before each copy is given the chance to build.
						if (SSingleton<SWorld>.Inst.IsOutsideOfPoles(coords) && SSingleton<SWorld>.Inst.IsOutsideOfPoles(coordsLastFrame))
						{
							content.Update_TryToBuild(coords, coordsLastFrame, i);
						}
					}
				}

				// Refresh non standard hex selection
				DrawNonStandardHexInSelection(GScene3D.mouseoverCoords);
				
				// Quicly select with keyboard
				SelectAndCopy(mouseoverCoords, mouseoverItemContent);
			}
		}
		else if (GScene3D.actionMode == GScene3D.ActionModes.RectSelect)
		{
			// Rect selection runs only while the cursor hits a world hex and the camera is at
			// Intermediary zoom or closer.
			if (mouseWorldCoords.Positive && SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Intermediary))
			{
				// Bumping the global counter gives a fresh visit stamp, so visited hexes need no
				// clearing between frames. The fill starts from hexes within 2 of the mouse hex,
				// which is a corner of the quad, and spreads breadth-first through neighbours
				// whose centres fall inside the enlarged quad.
				int tick = GWorld.hexesVersionCounter = GWorld.hexesVersionCounter + 1;
				rectSelection.coordsFound.Clear();
				rectSelection.coordsOpen.Clear();
				rectSelection.coordsOpen.AddRange(SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(mouseWorldCoords, 2));
				while (rectSelection.coordsOpen.Count > 0)
				{
					int2 coord = rectSelection.coordsOpen[0];
					// Taking from the front gives breadth-first order.
					rectSelection.coordsOpen.RemoveAt(0);
					int neighborsCount = SSingleton<SWorld>.Inst.GetNeighborsCoords(coord, _neis);
					// The hex width is estimated in viewport units as the horizontal gap between
					// this hex and the first neighbour that GetNeighborsCoords wrote, so the
					// margin scales with zoom.
					float hexagonWidth = (GCamera.camera.WorldToViewportPoint(GHexes.Pos(_neis[0])) - GCamera.camera.WorldToViewportPoint(GHexes.Pos(coord))).x;

					for (int i = 0; i < neighborsCount; i++)
					{
						int2 n = _neis[i];
						// Invalid, negative or already stamped hexes are skipped. Stamping before
						// the inside test means a hex that fails it is not tested again this
						// frame.
						if (GHexes.IsHex(n) && !n.Negative && GHexes.Version(n) != tick)
						{
							GHexes.version[n.x, n.y] = tick;
							Vector3 pos = GHexes.Pos(n);
							Vector2 p = GCamera.camera.WorldToViewportPoint(pos);

							if (rectSelection.IsInRect(p, n, hexagonWidth))
							{
								rectSelection.coordsOpen.Add(n);

								// Hexes inside the quad keep the fill going even when they cannot
								// be multi-selected; they are just not collected.
								if (SSingleton<SSelection>.Inst.CanAddToMultiSelection(n))
									rectSelection.coordsFound.Add(n);
							}
						}
					}
				}

				// The selection is rebuilt from scratch every frame. Shift or ctrl starts again
				// from the saved selection and then adds or removes the found hexes; with no
				// modifier, the found hexes replace it.
				SSingleton<SSelection>.Inst.UnselectAll();

				if (GInputs.shift.IsKey() || GInputs.ctrl.IsKey())
					SSingleton<SSelection>.Inst.Select(rectSelection.selectionBefore);

				if (GInputs.shift.IsKey())
				{
					SSingleton<SSelection>.Inst.Select(rectSelection.coordsFound, true, SSelection.Type.ADD);
				}
				else if (GInputs.ctrl.IsKey())
				{
					SSingleton<SSelection>.Inst.Unselect(rectSelection.coordsFound);
				}
				else
				{
					SSingleton<SSelection>.Inst.Select(rectSelection.coordsFound, true, SSelection.Type.REPLACE);
				}

				// The returned centre anchors the outline of hexes without the standard neighbour
				// count.
				int2 center = SSingleton<SSelection>.Inst.ComputeSelectionData();
				DrawNonStandardHexInSelection(center);
			}

			// Releasing the key keeps the selection the quad produced and leaves the mode.
			if (GInputs.action.IsKeyUp())
			{
				ResetAction();
			}
		}
		#endregion

		// Every release of the action key commits the pending history, whatever mode handled it.
		if (GInputs.action.IsKeyUp())
		{
			SSingleton<SHistory>.Inst.historyBuild.AddDoing();
		}

		// Ctrl+undo clears the selection and resets the mode before changing history; adding shift
		// redoes instead.
		if (GInputs.ctrl.IsKey() && GInputs.undo.IsKeyDown())
		{
			SSingleton<SSelection>.Inst.UnselectAll();
			ResetAction();

			if (GInputs.shift.IsKey())
				SSingleton<SHistory>.Inst.historyBuild.Redo();
			else
				SSingleton<SHistory>.Inst.historyBuild.Undo();
		}

		// Range building turns on only if ctrl is pressed while in Duplicate, Build or Delete.
		// Releasing ctrl in any mode turns it off.
		if (GInputs.ctrl.IsKeyDown())
		{
			if (GScene3D.actionMode == GScene3D.ActionModes.Duplicate || GScene3D.actionMode == GScene3D.ActionModes.Build || GScene3D.actionMode == GScene3D.ActionModes.Delete)
				GScene3D.isRangeBuilding = true;
		}

		if (GInputs.ctrl.IsKeyUp())
		{
			GScene3D.isRangeBuilding = false;
		}

		// Save existing coords mouseover for next frame
		GScene3D.mouseoverCoordsLastFrame = mouseoverCoords;
	}

	// Draw the rect selection shape
	void OnRenderObject ()
	{
		// Draws only during play, in RectSelect mode, and when not paused in a menu.
		if (!GGame.isPlaying || GScene3D.actionMode != GScene3D.ActionModes.RectSelect || SMain.Inst.IsPausedInMenu())
			return;

		Vector2[] corners = rectSelection.GetCorners();
		GL.PushMatrix();
		rectSelection.material.SetPass(0);
		// LoadOrtho maps (0,0)–(1,1) to the screen, matching the viewport-space corners.
		GL.LoadOrtho();
		GL.Begin(GL.TRIANGLES);
		// Two triangles cover the quad: lower-right, lower-left, upper-left, then upper-right,
		// lower-right, upper-left.
		GL.Vertex3(corners[1].x, corners[1].y, 0);
		GL.Vertex3(corners[0].x, corners[0].y, 0);
		GL.Vertex3(corners[2].x, corners[2].y, 0);
		GL.Vertex3(corners[3].x, corners[3].y, 0);
		GL.Vertex3(corners[1].x, corners[1].y, 0);
		GL.Vertex3(corners[2].x, corners[2].y, 0);
		GL.End();
		GL.PopMatrix();
	}

	/// <summary>
	/// Folds each line's index and id into a running value through SMisc.RandomInt, starting from
	/// 0. An empty list gives 0. The result is only compared with the previous frame's value.
	/// </summary>
	int GetHash (List<CLine> lines)
	{
		int hash = 0;
		for (int i = 0; i < lines.Count; i++)
			hash = SMisc.RandomInt(hash, i, lines[i].id);

		return hash;
	}

	/// <summary>
	/// When the selectAndCopy key goes down over selectable content, that content becomes the only
	/// selection and the mode becomes Duplicate. A way stop also selects its vehicle item in the
	/// bar; any other content must be unlocked first.
	/// </summary>
	void SelectAndCopy (int2 mouseCoords, CItem_Content mouseoverItemContent)
	{
		bool coordsDown = GInputs.selectAndCopy.IsKeyDown();

		if (coordsDown && mouseoverItemContent != null && mouseoverItemContent.IsSelectable(mouseCoords))
		{
			if (mouseoverItemContent is CItem_WayStop)
			{
				SSingleton<SSelection>.Inst.UnselectAll();
				SSingleton<SSelection>.Inst.Select(mouseCoords, true, SSelection.Type.ADD, true);
				GScene3D.actionMode = GScene3D.ActionModes.Duplicate;

				// Select vehicle
				SSceneSingleton<SSceneHud_ItemsBars>.Inst.SelectItem((mouseoverItemContent as CItem_WayStop).itemVehicle);
			}
			else if (mouseoverItemContent.IsItemUnlocked(true))
			{
				SSingleton<SSelection>.Inst.UnselectAll();
				SSingleton<SSelection>.Inst.Select(mouseCoords, true, SSelection.Type.ADD, true);
				GScene3D.actionMode = GScene3D.ActionModes.Duplicate;
			}
		}
	}

	void Refresh_UISelectionAndMouseover ()
	{
		int2 mouseoverCoords = GScene3D.mouseoverCoords;
		// Selection hexes are hidden first, then redrawn from the selection, except in Duplicate
		// and Drag, where the preview meshes show the selection instead.
		uiHex_Selection.SetActiveAllGO(false);

		// Selection
		// No need to call this in Destroy, selection mouseover has not changed, shift don't influence anything (either a mouseover or a group selection)
		if (SSingleton<SSelection>.Inst.selection.Count > 0 && GScene3D.actionMode != GScene3D.ActionModes.Duplicate && GScene3D.actionMode != GScene3D.ActionModes.Drag)
		{
			for (int i = 0; i < SSingleton<SSelection>.Inst.selection.Count; i++)
				ShowHex(SSingleton<SSelection>.Inst.selection[i].coords, false, false, false, i);
		}

		// Mouseover
		HideMouseOverUI();

		// Destroying will show also other elements under mouseover, and refresh mouseover based upon them, including colors based on shift state
		if (SSceneSingleton<SSceneHud_ItemsBars>.Inst.IsDeleteOn())
		{
			// The range here follows the ctrl key directly rather than isRangeBuilding. Each hex
			// in range is drawn at its building centre.
			SSingleton<SWorld>.Inst.ApplyOnNeighbors(mouseoverCoords, ((GInputs.ctrl.IsKey())) ? GScene3D.debugCtrlRange : 0, true, (i, coord, _) =>
			{
				CItem_ContentNei container = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetDeletableContent(coord) as CItem_ContentNei;
				if (container != null)
					coord = container.Get7HexCenter(coord);

				CItem_Content content = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetDeletableContent(coord);
				CItem_Content forbiddenContent = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetDeletableContent(coord, true);
				// The destroy colour is shown when the hex has deletable content or nothing
				// forbidden, so empty hexes also show it. The need-shift colour is shown when only
				// forbidden content is there. When both flags are set, ShowHex gives the destroy
				// colour priority.
				SScene3D.Inst.ShowHex(coord, true, (content != null || forbiddenContent == null), (forbiddenContent != null), i);
			});
		}

		// Building or drag
		else
		{
			CItem mouseoverItem = SSingleton<SWorld>.Inst.GetContentOrGround(mouseoverCoords);
			bool hasMouseWay = GScene3D.mouseoverLines.Count > 0;

			// Way mouseover
			if (hasMouseWay)
			{
				for (int i = 0; i < GScene3D.mouseoverLines.Count; i++)
				{
					CLine line = GScene3D.mouseoverLines[i];

					// Dont select lines that are also in build, less efficient but more readable
					bool alreadyIn = false;
					for (int j = 0; j < SSingleton<SSelection>.Inst.selection.Count; j++)
					{
						if (line.stops[0].coords == SSingleton<SSelection>.Inst.selection[j].coords || line.stops[1].coords == SSingleton<SSelection>.Inst.selection[j].coords)
						{
							alreadyIn = true;
							break;
						}
					}

					if (!alreadyIn)
					{
						// Select a way system because mouseovering a way but not on a stop
						bool isWaySystem = (!(mouseoverItem is CItem_WayStop) && i == 0) ||
							(mouseoverItem is CItem_WayStop && i == 0 && (line.stops[0].coords == mouseoverCoords || line.stops[1].coords == mouseoverCoords));
						if (isWaySystem)
							_uiLinesMouseoverPrimary.Reset(line, CUiLine.Type.MouseOver);
						else
							GetFreeUiLine_MouseoverSecondary().Reset(line, CUiLine.Type.MouseOverSecondary);
					}
				}

				uiLinesMouseoverParent.gameObject.SetActive(true);
			}


			if (GScene3D.actionMode == GScene3D.ActionModes.None)
			{
				// Hightlight animal
				bool hovered = Physics.Raycast(UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit raycast, Mathf.Infinity, LayerMask.GetMask("Animals"));
				if (hovered)
				{
					// An animal is highlighted at its collider position, with the last argument
					// set to its height above worldRadius plus 0.03.
					uiHex_MouseOver.Generate(raycast.collider.transform.position, .6f, GColors.hexOver, .03f + raycast.collider.transform.position.magnitude - GWorld.worldRadius);
				}
				// If no animal on mouseover
				else if (mouseoverItem != null && mouseoverItem.IsSelectable(mouseoverCoords))
				{
					// A selectable item gets its own mouseover hex only when no way line is
					// hovered, or when it is a way stop.
					if (!hasMouseWay || mouseoverItem is CItem_WayStop)
						ShowHex(mouseoverCoords, true);
				}
			}
		}
	}

	void HideMouseOverUI ()
	{
		// Everything is deactivated rather than destroyed, so the primary line and the pooled
		// lines are reused on the next refresh.
		uiHex_MouseOver.SetActiveAllGO(false);
		uiLinesMouseoverParent.gameObject.SetActive(false);
		_uiLinesMouseoverPrimary.gameObject.SetActive(false);
		for (int i = 0; i < _uiLinesMouseoverSecondary.Count; i++)
			_uiLinesMouseoverSecondary[i].gameObject.SetActive(false);
	}
	
	// Generate a hex that show that selection does not have the standard ammount of neighbours
	public void DrawNonStandardHexInSelection (int2 center)
	{
		// An empty selection returns without drawing. The mesh is hidden every frame in OnUpdate,
		// so nothing from an earlier frame remains.
		int imax = SSingleton<SSelection>.Inst.selection.Count;
		if (imax == 0)
			return;

		// Compute bounds
		RectInt bounds = new RectInt();
		// Bounds start from the first entry's relative coords and widen over the others. A
		// selection at (0,0) and (2,−1) gives x from 0 to 2 and y from −1 to 0.
		bounds.yMin = SSingleton<SSelection>.Inst.selection[0].relativeCoords.y;
		bounds.yMax = SSingleton<SSelection>.Inst.selection[0].relativeCoords.y;
		bounds.xMin = SSingleton<SSelection>.Inst.selection[0].relativeCoords.x;
		bounds.xMax = SSingleton<SSelection>.Inst.selection[0].relativeCoords.x;
		for (int i = 1; i < imax; i++)
		{
			int2 coord = SSingleton<SSelection>.Inst.selection[i].relativeCoords;
			bounds.yMin = Mathf.Min(bounds.yMin, coord.y);
			bounds.yMax = Mathf.Max(bounds.yMax, coord.y);
			bounds.xMin = Mathf.Min(bounds.xMin, coord.x);
			bounds.xMax = Mathf.Max(bounds.xMax, coord.x);
		}

		// Draw
		int count = 0;
		// The whole bounding box is scanned, not just the selected hexes. Each cell is translated
		// around center, and cells in the world, outside the poles and lacking the six-neighbour
		// flag get an orange plain hex, with count as the mesh slot.
		for (int q = bounds.yMin; q <= bounds.yMax; q++)
			for (int r = bounds.xMin; r <= bounds.xMax; r++)
			{
				int2 coord = SSingleton<SSelection>.Inst.GetCoordsTranslated(new int2(r, q), center);
				if (SSingleton<SWorld>.Inst.IsInWorld(coord) && SSingleton<SWorld>.Inst.IsOutsideOfPoles(coord))
				{
					bool exist = !GHexes.HasFlag(coord, GHexes.Flag.IsHex6Neighbors);
					if (exist)
						uiHex_NonStandardHex.GenerateHexPlain(coord, new CColor(255, 128, 0, 160), 0, count++);
				}
			}
	}
	#endregion

	public int debugHorizonMultiplier = 1;
	public float debugFloat = .5f;
	public bool drawContainers = true;
	public Color debugColor = Color.green;

	public RectSelection rectSelection = new RectSelection();
	/// <summary>
	/// Reused neighbour buffer for GetNeighborsCoords, which returns how many entries it filled.
	/// </summary>
	int2[] _neis = new int2[7];
}
