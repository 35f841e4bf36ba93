/*
 * Handles per-frame mouse input for the globe camera: wheel and key zoom toward the cursor, drag
 * panning with inertia, and finding the world cell under the mouse. Update reads
 * _mouseScreenPosLastFrame from the previous frame and stores it again at its end, so drag deltas
 * assume one call per frame. Zoom state lives in GCamera and mouse state in GMouse, where other
 * code reads it. In animal mode Update returns at once and leaves all of this state untouched.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SMouse : SSingleton<SMouse>
	{
		/// <summary>
		/// Angle change per second from the latest drag frame; it keeps its value after the drag
		/// ends.
		/// </summary>
		public Vector2 GetDragRotationSpeed() => _dragRotationSpeed;
		
		public Vector2 GetMouseDeltaScreenPos()
		{
			// Update stores the current position at its end, so a call later in the same frame
			// returns zero.
			return Input.mousePosition - _mouseScreenPosLastFrame;
		}
		
		public bool IsCursorOnGround( bool checkNoScrolling = false)
		{
			// With checkNoScrolling set, an active drag also counts as off the ground.
			return EventSystem.current.IsPointerOverGameObject() == false && GMouse.mouseWorldCoords != int2.negative && (checkNoScrolling == false || GMouse.dragScroll == false);
		}
		
		public void Init()
		{
		}
		
		public void TryToZoomWithKey( int delta, ref float scrollY)
		{
			// One step per 0.1 / sensitivity seconds; at sensitivity 2 that is every 0.05 s. If
			// both zoom keys are held, zoom-in runs first and updates the timestamp, so zoom-out
			// is skipped that frame.
			if( Time.realtimeSinceStartup - _timeLastZoomPress > 0.1f / GOptions.zoomSensitivity.GetValue())
			{
				_timeLastZoomPress = Time.realtimeSinceStartup;
				scrollY = delta;
			}
		}
		
		public void Update()
		{
			if( GGame.isAnimalMode)
			{
				return;
			}
			SDebug.FPS_Start( "- SMouse.Update()");
			
			// Scroll middle/drag panel on map MouseScrollWheel/MMB
			
			_scrollTimer = Mathf.Max( 0f, _scrollTimer - Time.unscaledDeltaTime);
			// A leftover wheel fraction is dropped after 1 s without wheel input.
			if( _scrollTimer <= 0f)
				_scrollYBuffer = 0f;
			
			float scrollY = 0f;
			if( IsCursorOnGround())
			{
				if( new Rect( 0f, 0f, Screen.width, Screen.height).Contains( Input.mousePosition))
				if( SSceneSingleton<SScenePopup>.Inst.Active == false)
				{
					if( GInputs.ctrl.IsKey() == false || GGame.debugDevMode == false)
					{
						if( SMain.Inst.IsPauseInput() == false)
						{
							if( Input.mouseScrollDelta.y != 0f)
							{
								float dll = Input.mouseScrollDelta.y * GOptions.zoomSensitivity.GetValue();
								// Clamping before adding drops a leftover of the opposite sign
								// when the direction reverses: buffer 0.6 with dll -0.3 becomes 0,
								// then -0.3.
								_scrollYBuffer = Mathf.Clamp( _scrollYBuffer, dll > 0 ? 0 : - 1000, dll < 0 ? 0 : 1000);
								_scrollYBuffer += dll;
								_scrollTimer = 1f;
							}
						}
					}
				}
			}
			if( Mathf.Abs( _scrollYBuffer) >= 1f)
			{
				// The cast truncates toward zero, so 2.7 emits 2 and keeps 0.7, and -1.4 emits -1
				// and keeps -0.4.
				int scr = (int) _scrollYBuffer;
				scrollY += scr;
				_scrollYBuffer -= scr;
			}
			
			if( GInputs.zoomIn.IsKey()) { TryToZoomWithKey( 1, ref scrollY); }
			if( GInputs.zoomOut.IsKey()) { TryToZoomWithKey( -1, ref scrollY); }
			
			// Zooming moves the drag start point, so the drag distance threshold is measured from
			// the position after the zoom.
			if( scrollY != 0f)
				_dragStart_MouseScreenPos = Input.mousePosition;
			
			if( GCamera.zoomLog >= GCamera.zoomLogs[6])
				_timerMaxZoom += Time.unscaledDeltaTime;
			else
				_timerMaxZoom = 0f;
			// The last level unlocks only after more than 0.2 s at or past zoomLogs[6]: with 8
			// distances the maximum is 6 until then, then 7.
			int zoomLevelMax = GCamera.zoomDistances.Count - (_timerMaxZoom <= 0.2f ? 2 : 1);
			
			// A positive scroll lowers the target level; the result is clamped to 0..zoomLevelMax.
			GCamera.zoomLevelTarget = (int) Mathf.Clamp( GCamera.zoomLevelTarget - scrollY, 0f, zoomLevelMax);
			float newZoomLog = GCamera.zoomLogs[GCamera.zoomLevelTarget];
			
			// ICI: Projection position sur le sol avant/après zoom
			bool zoomChanged = GCamera.zoomLog != newZoomLog;
			
			// At the start of a frame, get mouse position and calculate zoom position
			var focusPosV3 = GCamera.focusPosition.GetPos();
			// This plane is tangent to the globe at the focus point; zpf is the ground point under
			// the cursor before the camera moves.
			Plane ground = new Plane( focusPosV3.normalized, focusPosV3);
			var cpo1 = GCamera.camTransform.position;
			var cpp1 = GCamera.camera.ScreenToWorldPoint( new Vector3( Input.mousePosition.x, Input.mousePosition.y, (cpo1 - focusPosV3).magnitude));
			ground.Raycast( new Ray( cpo1, cpp1 - cpo1), out float dist1);
			var zpf = cpo1 + (cpp1 - cpo1).normalized * dist1;
			
			if( zoomChanged && SSceneSingleton<SSceneCinematic>.Inst.IsCameraOverrided() == false)
			{
				// zoomLog moves smoothly toward the target over several frames; holding shift
				// scales the rate by slowCameraMult.
				GCamera.zoomLog = SMisc.SmoothDamp_realtime( GCamera.zoomLog, newZoomLog, 4f * (GInputs.shift.IsKey() ? GCamera.slowCameraMult : 1f));
				SSingleton<SCamera>.Inst.SetCameraOnFocus();
			}
			
			var ray = GCamera.camera.ScreenPointToRay( Input.mousePosition);
			GMouse.mouseWorldCoords_LastFrame = GMouse.mouseWorldCoords;
			// Picked after the zoom has moved the camera, so the cell matches this frame's view.
			GMouse.mouseWorldCoords = FindMouseCoords( ray, out GMouse.mouseWorldPos);
			
			if( zoomChanged)
			if( newZoomLog > GCamera.zoomLog && GOptions.zoomOutCentered.value == false || newZoomLog < GCamera.zoomLog && GMouse.zoomInCentered == false)
			{
				// At the end of the frame, once the new position has been computed, recalculate the projection on ground of zoom position and use offset for new position
				var cpo2 = GCamera.camTransform.position;
				var cpp2 = GCamera.camera.ScreenToWorldPoint( new Vector3( Input.mousePosition.x, Input.mousePosition.y, (cpo2 - focusPosV3).magnitude));
				ground.Raycast( new Ray( cpo2, cpp2 - cpo2), out float dist2);
				var zpe = cpo2 + (cpp2 - cpo2).normalized * dist2;
				var offset = zpf - zpe;
				
				float alphaLast = GCamera.focusPosition.alpha * 180/Mathf.PI;
				GCamera.focusPosition = new angles( focusPosV3 + offset);
				float alphaCurrent = GCamera.focusPosition.alpha * 180/Mathf.PI;
				// The resulting change of alpha is limited to 180 degrees per second, with
				// conversion because MoveTowardsAngle works in degrees.
				float alpha = Mathf.MoveTowardsAngle( alphaLast, alphaCurrent, 180f * Time.unscaledDeltaTime);
				GCamera.focusPosition.alpha = alpha * Mathf.PI/180f;
				SSingleton<SCamera>.Inst.SetCameraOnFocus();
			}
			
			// DRAG / PAN ----------------------------------------------------------
			if( GMouse.dragScroll == false)
			{
				if( GInputs.scroll.IsKeyDown())
				{
					// Press frame of the scroll input: record time and position as the drag
					// candidate start.
					_dragStart_Time = Time.unscaledTime;
					_dragStart_MouseScreenPos = Input.mousePosition;
					_startDrag_MouseWorldPos = GMouse.mouseWorldPos;
				}
				
				if( GInputs.scroll.IsKey() && GInputs.shift.IsKey() == false)
				{
					// The drag starts once the button is held longer than the press duration or
					// the mouse moves further than the trigger distance; holding shift prevents
					// it.
					if( Time.unscaledTime > _dragStart_Time + GMouse.dragTrigger_PressDuration
					||	(Input.mousePosition - _dragStart_MouseScreenPos).magnitude > GMouse.dragTrigger_Distance)
					{
						GMouse.dragScroll = true;
					}
				}
			}
			// The drag ends only after the release frame, so that frame still pans.
			if( GMouse.dragScroll && GInputs.scroll.IsKey() == false && GInputs.scroll.IsKeyUp() == false) // <- issue when all in GUI -> can't be canceled
				GMouse.dragScroll = false;
			
			if( GMouse.dragScroll)
			{
				Vector2 scrollMove = (Vector2)((Input.mousePosition - _mouseScreenPosLastFrame) / Screen.height);
				
				// Horizontal speed is function of distance + centered/left
				float dis = GCamera.camTransform.position.magnitude - GWorld.worldRadius;
				// The move scales with the camera's height above the surface divided by half the
				// globe's circumference.
				Vector2 crd = scrollMove * dis / (Mathf.PI * GWorld.worldRadius);
				
				// Inverse en haut & bas de l'écran
				float maxTop = GCamera.camera.WorldToScreenPoint( new Vector3( 0, GWorld.worldRadius, 0)).y;
				float maxBottom = GCamera.camera.WorldToScreenPoint( new Vector3( 0, -GWorld.worldRadius, 0)).y;
				float mapPos = GCamera.focusPosition.GetPos().y;
				// With the focus in the top or bottom quarter and the cursor beyond the on-screen
				// pole, horizontal motion is reversed and damped to 0.7.
				bool inverse = mapPos > GWorld.worldRadius/2f && Input.mousePosition.y > maxTop && maxTop > 0f || mapPos < -GWorld.worldRadius/2f && Input.mousePosition.y < maxBottom && maxBottom < Screen.height;
				if( inverse)
					crd.x *= -0.7f; // *-1 but dampen effect too
				
				// At either beta limit, vertical motion into the limit becomes horizontal motion
				// at a third of its size, signed by which half of the screen the cursor is in.
				if( GCamera.focusPosition.beta >= (Math.PI - GCamera.camAngleMin) && crd.y < 0f)
				{
					crd.x += (crd.y * Mathf.Sign(Input.mousePosition.x - Screen.width/2)/3f);
					crd.y = 0f;
				}
				if( GCamera.focusPosition.beta <= GCamera.camAngleMin && crd.y > 0f)
				{
					crd.x -= (crd.y * Mathf.Sign(Input.mousePosition.x - Screen.width/2)/3f);
					crd.y = 0f;
				}
				
				// Facteur au centre gauche/droite
				{
					// Horizontal motion is divided by sin(beta), floored at 0.1, and increased
					// toward the top of the screen with camera tilt; vertical motion grows with
					// tilt.
					float angleReductionFactor = Mathf.Max( 0.1f, Mathf.Sin(GCamera.focusPosition.beta));
					float centerShift = Input.mousePosition.y/Screen.height;
					float camAngle = Mathf.Sin(GCamera.camAngleCurrent * Mathf.Deg2Rad);
					
					crd.x *= 1f/angleReductionFactor * (1f + 1.3f * camAngle * centerShift);
					crd.y *= 1f + 2f * camAngle;
				}
				
				// Convert speed to angle
				Vector2 movesPerSec = crd / Time.unscaledDeltaTime;
				// Per-axis speed cap: with a 0.02 s frame, crd.x 0.1 is 5 per second; a cap of 3
				// reduces it to 0.06.
				movesPerSec.x = Mathf.Clamp( movesPerSec.x, - GMouse.dragSpeedMax, GMouse.dragSpeedMax);
				movesPerSec.y = Mathf.Clamp( movesPerSec.y, - GMouse.dragSpeedMax, GMouse.dragSpeedMax);
				crd = movesPerSec * Time.unscaledDeltaTime;
				
				GCamera.focusPosition.alpha -= crd.x;
				GCamera.focusPosition.beta -= crd.y;
				SSingleton<SCamera>.Inst.SetCameraOnFocus();
				// Both are set here; the reduced copy carries the inertia once the drag ends.
				_dragRotationSpeed = _dragRotationSpeedReduced = crd / Time.unscaledDeltaTime;
			}
			else
			{
				// The inertia falls linearly at three times its starting speed per second, so it
				// stops in about a third of a second.
				_dragRotationSpeedReduced = Vector2.MoveTowards( _dragRotationSpeedReduced, Vector2.zero, Time.unscaledDeltaTime * 3f * _dragRotationSpeed.magnitude);
				if( _dragRotationSpeedReduced != Vector2.zero)
				{
					GCamera.focusPosition.alpha -= _dragRotationSpeedReduced.x * Time.unscaledDeltaTime;
					GCamera.focusPosition.beta -= _dragRotationSpeedReduced.y * Time.unscaledDeltaTime;
					SSingleton<SCamera>.Inst.SetCameraOnFocus();
				}
			}
			
			// Read by the next frame's drag delta and by GetMouseDeltaScreenPos.
			_mouseScreenPosLastFrame = Input.mousePosition;
			
			SDebug.FPS_End();
		}
		
		/// <summary>
		/// Returns int2.negative, with mouseColPos zero, when the cursor is off screen, the ray
		/// misses the globe sphere (a zero hit point), or the cell is invalid or outside the world.
		/// Otherwise FindMouseColPF gives the cell; when it finds none, the call is repeated with
		/// its last argument true and a warning is logged.
		/// </summary>
		private int2 FindMouseCoords( Ray mouseRay, out Vector3 mouseColPos, bool debug = false)
		{
			mouseColPos = Vector3.zero;
			var rect = new Rect( 0f, 0f, Screen.width, Screen.height);
			if( rect.Contains( Input.mousePosition) == false)
				return int2.negative;
			
			var sphereColPos = SMisc_Intersections.Intersect_SphereRay( mouseRay.origin, mouseRay.direction, GWorld.worldRadius);
			if( sphereColPos == Vector3.zero)
				return int2.negative;
			
			var sphereCoords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos( sphereColPos);
			if( sphereCoords == int2.negative)
				return int2.negative;
			
			if( SMisc.IsInWorld( sphereCoords) == false)
			{
				Debug.LogError( "SphereCoords out of the world " + sphereCoords + " word size=" + GWorld.size + " spherePos=" + sphereColPos);
				return int2.negative;
			}
			
			var worldCoords = SPF.FindMouseColPF( sphereColPos, sphereCoords, mouseRay, out mouseColPos, false);
			if( worldCoords == int2.negative)
			{
				SPF.FindMouseColPF( sphereColPos, sphereCoords, mouseRay, out mouseColPos, true);
				Debug.LogWarning( "Mouse collision on ground not found" + Input.mousePosition);
			}
			
			return worldCoords;
		}
		
		private Vector3 _mouseScreenPosLastFrame;
		private float _dragStart_Time;
		private Vector3 _dragStart_MouseScreenPos;
		private Vector3 _startDrag_MouseWorldPos;
		
		private Vector2 _dragRotationSpeed = Vector2.zero;
		private Vector2 _dragRotationSpeedReduced = Vector2.zero;
		
		private float _timeLastZoomPress;
		private float _timerMaxZoom;
		
		/// <summary>
		/// Holds the fractional wheel steps not yet turned into zoom levels, kept in the range
		/// -1000..1000 before each addition.
		/// </summary>
		private float _scrollYBuffer;
		/// <summary>
		/// Counts down from 1 s after the last wheel input; at zero the buffer is cleared.
		/// </summary>
		private float _scrollTimer;
	}
