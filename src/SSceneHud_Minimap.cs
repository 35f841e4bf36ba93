/*
 * Runs a HUD minimap panel each frame: the user can drag its bottom-right corner to resize it, its
 * size is kept within limits taken from the screen, and clicks or drags on the map move the
 * camera. The minimap's sizeDelta is the saved state. OnUpdate first reads the mouse state and
 * updates the resize and drag flags, then writes GScene3D.actionMode last. While resizing or
 * dragging, the minimap claims the Minimap mode, and any other non-None mode set elsewhere turns
 * off the resize logic.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SSceneHud_Minimap : SSceneSingleton<SSceneHud_Minimap> {

	//	Members.
	public CUiMinimapWorld minimap;
	public CUiMinimapOverlay minimapOverlay;
	bool isResizing;
	Vector2 resizingOffset;
	public RectTransform rectPanel;
	public RectTransform rectResizeCorner;
	public Image imgFocus;
	public event Action eventResize;
	bool isMouseOverResizeCorner;
	bool minimapDrag;

	//////////////////////////////////////////////////////////////////

	public bool IsResizing() => (isResizing || isMouseOverResizeCorner) && !minimapDrag;

	//	Scene methods.
	public override void Save(CBinaryWriter w)
	{
		// The size is written as a Vector3 with z at zero, so Load must read a Vector3 back in the
		// same order.
		w.Write((Vector3)minimap.rectTransform.sizeDelta);
	}

	public override void Load(CBinaryReader r)
	{
		minimap.rectTransform.sizeDelta = r.ReadVector3();
	}

	//////////////////////////////////////////////////////////////////

	protected override void OnActivate()
	{
		base.OnActivate();
		minimap.SetAllDirty();
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();

		imgFocus.transform.localPosition = minimap.ProjectToMinimapPos(GCamera.focusPosition);

		if (minimap.canvas == null) return;

		var actionModeIs3D = GScene3D.actionMode != GScene3D.ActionModes.None
			&& GScene3D.actionMode != GScene3D.ActionModes.Minimap;

		var isMouseOverPanel = SSingleton<SScenesManager>.Inst.IsMouseOver(rectPanel.gameObject);

		// Releasing the button ends both resizing and dragging, so each gesture needs a new press.
		if (!Input.GetMouseButton(0)) {
			isResizing = false;
			minimapDrag = false;
		}

		if (!actionModeIs3D) {
			// Resize corner.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectPanel, (Vector2)Input.mousePosition,
				minimap.canvas.worldCamera, out var posPanelLocal);

			// These are the distances from the mouse to the panel's right edge and to its bottom
			// edge. Both are positive only when the mouse is inside the panel, measured from that
			// corner.
			var cornerDistToPanel = new Vector2(rectPanel.rect.xMax - posPanelLocal.x,
				posPanelLocal.y - rectPanel.rect.yMin);
			var outsideWidth = (rectPanel.rect.width - minimap.rectTransform.rect.width) / 2f; // Canvas border outside the minimap's border.
			// The hit area is a triangle. For example, with a corner graphic 20 wide and a border
			// of 5, a point 10 from the right and 10 from the bottom counts, since 20 < 25.
			isMouseOverResizeCorner = isMouseOverPanel
				&& cornerDistToPanel.x > 0 && cornerDistToPanel.y > 0
				&& cornerDistToPanel.x + cornerDistToPanel.y < rectResizeCorner.rect.width + outsideWidth;

			// Click-drag to resize.
			if (isMouseOverResizeCorner && !minimapDrag && !isResizing && Input.GetMouseButton(0)) {
				isResizing = true;
				// Keeping the grab offset stops the corner from jumping to the cursor.
				resizingOffset = cornerDistToPanel;
			}

			if (isResizing) {
				var newDim = new Vector2(posPanelLocal.x + resizingOffset.x - 2 * outsideWidth,
					-posPanelLocal.y + resizingOffset.y - 2 * outsideWidth);
				// The map stays at 2:1, and the larger of the dragged width or twice the dragged
				// height wins. For example, (300, 200) gives a width of 400 and a height of 200.
				var newWidth = Mathf.Max(newDim.x, newDim.y * 2);
				// Set limits.
				newWidth = Mathf.Clamp(newWidth, 50, Mathf.Min(Screen.width, Screen.height * 2) * .7f / minimap.canvas.scaleFactor);

				minimap.rectTransform.sizeDelta = new Vector2(newWidth, newWidth / 2);
				eventResize?.Invoke();
			}

			// Auto-resize to stay within the Canvas.
			var width = minimap.rectTransform.sizeDelta.x;
			// These are the same limits as in manual resizing, in canvas units. For example, a
			// 1920x1080 screen at scale 1 gives min(1920, 2160) × 0.7 = 1344.
			width = Mathf.Clamp(width, 50, Mathf.Min(Screen.width, Screen.height * 2) * .7f / minimap.canvas.scaleFactor);
			if (width != minimap.rectTransform.sizeDelta.x) {
				minimap.rectTransform.sizeDelta = new Vector2(width, width / 2);
				eventResize?.Invoke();
				Debug.Log($"- auto-resize minimap");
			}
		}

		// Detect if screen aims at minimap.
		var worldAngles = minimap.GetMouseWorldAngles();
		// A zero result means the cursor is not over the map.
		var mouseOverWorld = worldAngles != Vector2.zero;

		// Click to start drag or to move Camera.
		if (Input.GetMouseButtonDown(0) && !isResizing && isMouseOverPanel) {
			// Clicking a label jumps straight to its coords instead of starting a drag.
			if (minimapOverlay.GetMouseoverLabelCoords().Positive) {
				SSingleton<SHistory>.Inst.historyCamera.Add(GCamera.focusCoords);
				SSingleton<SCamera>.Inst.MoveCameraTo(minimapOverlay.GetMouseoverLabelCoords());
				SSingleton<SSelection>.Inst.UnselectAll();
				GAudio.uiSelect.Play(int2.negative);
			}
			// Add new history event when not moving on label.
			else if (mouseOverWorld && !minimapDrag) {
				minimapDrag = true;
				SSingleton<SHistory>.Inst.historyCamera.Add(GCamera.focusCoords);
			}
		}

		// Drag camera.
		if (minimapDrag && mouseOverWorld && isMouseOverPanel) {
			SetCameraOnPos(worldAngles);
		}

		GScene3D.actionMode = actionModeIs3D ? GScene3D.actionMode
			: (isResizing || minimapDrag ? GScene3D.ActionModes.Minimap : GScene3D.ActionModes.None);
	}

	void SetCameraOnPos(Vector2 worldAngles)
	{
		// Only an x within (-π, π) and a y within (-π/2, π/2) are accepted. They are then shifted
		// to an alpha in (0, 2π) and a beta in (0, π).
		if (!float.IsNaN(worldAngles.x) && !float.IsNaN(worldAngles.y) &&
			worldAngles.x < Mathf.PI && worldAngles.x > -Mathf.PI &&
			worldAngles.y < Mathf.PI / 2 && worldAngles.y > -Mathf.PI / 2) {
			GCamera.focusPosition.alpha = worldAngles.x + Mathf.PI;
			GCamera.focusPosition.beta = worldAngles.y + Mathf.PI / 2;
			SSingleton<SCamera>.Inst.SetCameraOnFocus();
		}
	}
}
