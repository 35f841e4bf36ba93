/*
 * Records, for each key code, the time and mouse position of its last press, so that a short mouse
 * click can be told apart from a drag. `Update` refreshes these records each frame, and
 * `IsKeyDown_OrMouseShortPressed` compares them on release.
 */
using System;
using TriLibCore;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;

public class SInputs : SSingleton<SInputs>
	{
		public void Update()
		{
			SDebug.FPS_Start( "- SInputs.Update()");
			// The index is cast directly to `KeyCode`, so only codes below 600 are tracked.
			for( int i = 0; i < _inputPress_MousePos.Length; i++)
			{
				if( Input.GetKeyDown((KeyCode) i))
				{
					_inputPress_Time[i] = Time.realtimeSinceStartup;
					_inputPress_MousePos[i] = Input.mousePosition;
				}
			}
			SDebug.FPS_End();
		}
		
		public bool IsKeyDown_OrMouseShortPressed( KeyCode keyCode)
		{
			var isMouseButton = keyCode >= KeyCode.Mouse0 && keyCode <= KeyCode.Mouse6;
			if( isMouseButton == false)
			{
				return Input.GetKeyDown( keyCode);
			}
			else if( Input.GetKeyUp( keyCode))
			{
				// On release, a mouse button counts as pressed only if it was held shorter than
				// the drag duration and moved less than the drag distance.
				if( Time.realtimeSinceStartup - _inputPress_Time[(int) keyCode] < GInputs.mouseDragStart_PressDuration)
				{
					if( (Input.mousePosition - _inputPress_MousePos[(int) keyCode]).magnitude < GInputs.mouseDragStart_MoveDistance)
					{
						return true;
					}
				}
			}
			return false;
		}
		
		private float[] _inputPress_Time = new float[600];
		private Vector3[] _inputPress_MousePos = new Vector3[600];
	}
