/*
 * Picks the hardware cursor each frame from game state and animates cursors that have several
 * frames. Update walks a priority chain in which the first matching condition wins, from pause
 * menu down to the selected item's cursor, with cursorDefault as the fallback. Cursor.SetCursor is
 * called only when the chosen cursor differs from _cursor, or when the held cursor has several
 * textures and its frame timing ticked.
 */
using System;
using TriLibCore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public class SCursor : SSingleton<SCursor>
	{
		public void Update()
		{
			var selectedItem = SSingleton<SSelection>.Inst.GetSelectionFirstItem();
			CCursor cursor = GMouse.cursorDefault;
			var itemContent = selectedItem as CItem_Content;
			// Placement counts as valid when the last build check passed or the pointer is not on
			// the ground, for example over UI.
			bool isPosValid = GScene3D.isLastBuildValid || !SSingleton<SMouse>.Inst.IsCursorOnGround();
			if( SMain.Inst.IsPausedInMenu())
				cursor = GMouse.cursorDefault;
			else if( GMouse.dragScroll)
				cursor = GMouse.cursorScroll;
			else if( SSceneSingleton<SSceneHud_Minimap>.Inst.IsResizing())
				cursor = GMouse.cursorResizing;
			else if( SSceneSingleton<SSceneHud_Infos>.Inst.screenshotInProgress)
				cursor = Input.GetMouseButton(0) ? GMouse.cursorBuildAnim : GMouse.cursorBuild;
			else if( GScene3D.actionMode == GScene3D.ActionModes.Drag)
				cursor = SSingleton<SSelection>.Inst.CanDragSelection() ? GMouse.cursorScroll : GMouse.cursorScrollInvalid;
			else if( SSceneSingleton<SSceneHud_ItemsBars>.Inst.IsDeleteOn())
				cursor = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetCursorDelete();
			else if( GSceneHud.itemInBarSelected != null) // PUT FROM BARS
				cursor = isPosValid ? GSceneHud.itemInBarSelected.GetBuildCursor() : GMouse.cursorBuildInvalid;
			else if( itemContent != null && GScene3D.actionMode == GScene3D.ActionModes.Duplicate) // PUT FROM CONTENT
				cursor = isPosValid ? selectedItem.GetBuildCursor() : GMouse.cursorBuildInvalid;
			else if( selectedItem != null)
				cursor = selectedItem.GetCursorSelected();
			
			// Frame timing uses the animation speed of the cursor already set, before any switch
			// this frame; with no cursor set, the speed is 0.
			var animInfo = SMisc.GetAnimIndex_realtime(_cursor?.animationSpeed ?? 0);
			bool timeChanged = animInfo.Item1;
			int animIndex = animInfo.Item2;
			if( cursor != _cursor || ( _cursor != null && _cursor.textures2D.Length > 1 && timeChanged))
			{
				_cursor = cursor;
				if( _cursor == null)
					Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
				else
					Cursor.SetCursor(_cursor.textures2D[animIndex % _cursor.textures2D.Length].Asset, _cursor.hotspot, CursorMode.Auto);
			}
		}
		
		private CCursor _cursor;
	}
