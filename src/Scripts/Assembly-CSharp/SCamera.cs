/*
 * Places the main camera above a point on the spherical world each frame and keeps lighting and
 * HUD in step with it. Update turns scroll keys into smoothed changes to the focus angles and
 * lifts the focus to the terrain elevation under it. It then calls SetCameraOnFocus, which takes
 * the camera distance from the zoom log, interpolates tilt and depth of field from the zoom
 * tables, and refreshes the shadow distance. SetCameraOnFocus also positions and shakes the
 * camera, slides HUD panels when the zoom level target changes, and finally runs
 * ComputeSunPosition. Shared state lives in the static GCamera, and Reset must run before Update
 * because it sets the camera references, zoom logs and sun transform.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class SCamera : SSingleton<SCamera>
{
    public Transform sunTransform;
    /// <summary>
    /// Seconds of shaking left. SetCameraOnFocus lowers it by scaled Time.deltaTime and stops
    /// shaking once it is no longer above zero.
    /// </summary>
    public float shake;
    public Vector3 shakePosition;


    private float shakeAmount = 0.7f;
    private float decreaseFactor = 1f;

    /// <summary>
    /// Sun rotation captured in Reset and while the sun turns freely at the farthest zoom.
    /// ComputeSunPosition uses it as the starting rotation when the sun follows the camera again.
    /// </summary>
    private Quaternion _sunRotationClouds;
    private int2[] _bufferCoords = new int2[7];
    private int2[] _bufferCoords2 = new int2[7];
    /// <summary>
    /// Compared with GCamera.zoomLevelTarget to detect a zoom level change. Reset sets it to -1, so
    /// the first SetCameraOnFocus after a reset always runs the HUD slide block.
    /// </summary>
    private int _zoomTargetLastFrame;
    /// <summary>
    /// Terrain altitude at the focus coordinate minus the altitude at the focus point. Depth of
    /// field is turned off whenever this delta reaches 1.5.
    /// </summary>
    private float _altitudeDelta;
    private Vector2 _scrollRotationSpeed = Vector2.zero;
    /// <summary>
    /// Smoothed keyboard scroll direction; each component ranges from -1 to 1.
    /// </summary>
    private Vector2 _scrollKeysValue = Vector2.zero;
    /// <summary>
    /// SetDepthOfField only touches the volume profile when IsChanged reports true for the new
    /// arguments.
    /// </summary>
    private controlValue<bool, float, float, float> depthOfField_control;
    /// <summary>
    /// The shadow distance is recomputed only when the camera distance differs from this value or
    /// the elevation has moved by more than 1.
    /// </summary>
    private float _camDistanceLastFrame;
    private float _focusElevation;
    /// <summary>
    /// The focus elevation at the last shadow update; see the 1-unit threshold in SetCameraOnFocus.
    /// </summary>
    private float _focusElevation_lastShadowComputing;


    /// <summary>
    /// Depends on sunTransform, which Reset looks up from the scene object named LightSun.
    /// </summary>
    public Vector3 GetSunVector3()
    {
        return sunTransform.forward;
    }

    /// <summary>
    /// Finds the two zoom levels the current distance lies between and returns a linear (not
    /// logarithmic) 0..1 position between them. With the debug table, a target of 3 (70) and a
    /// distance of 56, zoomMin is 2 (42) and the result is (56-42)/(70-42) = 0.5. If the distance
    /// is above the target's distance, the two levels are swapped so zoomMin &lt; zoomMax. At
    /// either end of the table, the clamp makes both levels equal and the method returns (1, level,
    /// level). The clamp to 7 assumes zoomDistances has eight entries.
    /// </summary>
    public (float zoomLog01, int zoomMin, int zoomMax) GetZoomInterpolation()
    {
        int zoomMax = GCamera.zoomLevelTarget;
        float zoomDistanceMax = GCamera.zoomDistances[zoomMax];

        float zoomAltitude = GCamera.camDistance;

        int zoomMin = Mathf.Clamp(GCamera.zoomLevelTarget + (zoomAltitude < zoomDistanceMax ? -1 : 1), 0, 7);
        float zoomDistanceMin = GCamera.zoomDistances[zoomMin];

        if (zoomMin == zoomMax)
            return (1f, zoomMin, zoomMax);

        if (zoomMin > GCamera.zoomLevelTarget)
        {
            (zoomDistanceMax, zoomDistanceMin) = (zoomDistanceMin, zoomDistanceMax);
            (zoomMax, zoomMin) = (zoomMin, zoomMax);
        }

        return (Mathf.Clamp01(((zoomAltitude - zoomDistanceMin) / (zoomDistanceMax - zoomDistanceMin))), zoomMin, zoomMax);
    }

    /// <summary>
    /// True when the camera is at or nearer than the distance listed for that zoom state's index.
    /// </summary>
    public bool IsZoom_EqualOrCloser(GCamera.Zoom state)
    {
        return GCamera.camDistance <= GCamera.zoomDistances[(int)state];
    }

    /// <summary>
    /// Distance bands use the thresholds at indices 3, 4 and 6, so index 5 falls inside Far. With
    /// the debug table, a distance of 100 is Intermediary because 100 &lt;= 170.
    /// </summary>
    public GCamera.Zoom GetZoom()
    {
        if (GCamera.camDistance <= GCamera.zoomDistances[3])
            return GCamera.Zoom.Close;
        else if (GCamera.camDistance <= GCamera.zoomDistances[4])
            return GCamera.Zoom.Intermediary;
        else if (GCamera.camDistance <= GCamera.zoomDistances[6])
            return GCamera.Zoom.Far;

        return GCamera.Zoom.FarWithClouds;
    }

    /// <summary>
    /// min and max are in viewport units, where (0,0) to (1,1) is the whole screen. In normal mode,
    /// a hex counts only if its up vector faces the camera (negative dot product with the view
    /// direction) and it lies within 0.4 world radii of the focus point. In animal mode, it must
    /// instead be nearer to the camera than the animalViewDistance option.
    /// </summary>
    public bool IsCoordInRect(int2 coords, Vector2 min, Vector2 max)
    {
        Vector3 pos = GHexes.Pos(coords);
        Vector2 posScreen = GCamera.camera.WorldToViewportPoint(pos);
        bool isInRect = posScreen.x >= min.x && posScreen.x <= max.x && posScreen.y >= min.y && posScreen.y <= max.y;

        bool isInCamera = false;

        if (!GGame.isAnimalMode)
            isInCamera = isInRect && Vector3.Dot(GHexes.upVector[coords.x, coords.y], GCamera.camera.transform.forward) < 0f && (pos - GCamera.focusPositionVector3).sqrMagnitude < Mathf.Pow(GWorld.worldRadius * 0.4f, 2);
        else
            isInCamera = isInRect && Vector3.Distance(pos, GCamera.camera.transform.position) < GOptions.animalViewDistance.value;

        return isInCamera;
    }

    public bool IsCoordInCamera(int2 coords)
    {
        return IsCoordInRect(coords, Vector2.zero, Vector2.one);
    }

    /// <summary>
    /// Also re-resolves Camera.main, so it must run before any code that reads GCamera.camera. The
    /// skybox camera is expected as a component on the main camera's first child.
    /// </summary>
    public void Reset(bool isLoadingFromSave)
    {
        GCamera.focusPosition.radius = GWorld.worldRadius + 0.1f;

        GCamera.camera = Camera.main;
        GCamera.cameraSkybox = Camera.main.transform.GetChild(0).GetComponent<Camera>();
        GCamera.camTransform = GCamera.camera.transform;

        // The debug table replaces the zoom distances before the logs are computed, so zoomLogs
        // always matches the table in use.
        if (GWorld.debugGenerationCamera)
            GCamera.zoomDistances = new() { 10f, 22, 42, 70, 170, 700, 1580, 1600 };

        // precompute logs
        GCamera.zoomLogs = new float[GCamera.zoomDistances.Count];

        for (int k = 0; k < GCamera.zoomDistances.Count; k++)
            GCamera.zoomLogs[k] = Mathf.Log10(GCamera.zoomDistances[k]);

        // On a new game the zoom starts at a fixed level. When loading from a save, the zoom
        // values are left for Load to supply.
        if (!isLoadingFromSave)
        {
            GCamera.zoomLevelTarget = 1;
            GCamera.zoomLog = GCamera.zoomLogs[GCamera.zoomLevelInitial];
        }

        sunTransform = GameObject.Find("LightSun").transform;
        _sunRotationClouds = sunTransform.rotation;

        _zoomTargetLastFrame = -1; // means not initialized
        _focusElevation = -1; // means not initialized
    }

    /// <summary>
    /// A negative zoom keeps the current zoom. Otherwise the zoom log is set straight to that
    /// level's log, so the distance jumps without easing.
    /// </summary>
    public void MoveCameraTo(int2 coords, int zoom = -1)
    {
        GCamera.focusPosition = new angles(GHexes.Pos(coords));
        GCamera.focusCoords = coords;
        if (zoom >= 0)
        {
            GCamera.zoomLevelTarget = zoom;
            GCamera.zoomLog = GCamera.zoomLogs[zoom];
        }

        SSingleton<SCamera>.Inst.SetCameraOnFocus();
    }

    public void Update()
    {
        SDebug.FPS_Start("- SCamera.Update()", 1);

        // Under full cinematic control nothing runs, including camera undo and redo.
        if (SSceneSingleton<SSceneCinematic>.Inst.CameraFullControlTaken())
            return;

        // Keeps the focus from the last two frames so the code can tell whether the focus has
        // stayed still (terrain-tool smoothing here, sun updates in ComputeSunPosition).
        GCamera.focusPositionLastFrame2 = GCamera.focusPositionLastFrame;
        GCamera.focusPositionLastFrame = GCamera.focusPosition;

        int x = 0;
        int y = 0;

        // The signs are inverted because the angles are decreased below: scrollRight gives x = -1,
        // which increases alpha. When both keys of an axis are held, right or up wins.
        if (GInputs.scrollRight.IsKey())
            x = -1;
        else if (GInputs.scrollLeft.IsKey())
            x = 1;

        if (GInputs.scrollUp.IsKey())
            y = -1;
        else if (GInputs.scrollDown.IsKey())
            y = 1;

        Vector2 scrollKey = new Vector2(x, y);

        if (GInputs.ctrl.IsKey())
            scrollKey = Vector2.zero;

        // The debug arrow bindings share the secondary scroll keys, so in dev mode holding one of
        // them must not also scroll the camera.
        if (SMain.Inst.IsPausedInMenu() || SSceneSingleton<SSceneCinematic>.Inst.IsCameraOverrided() || (GGame.debugDevMode && (GInputs.debugADD.IsKey() || GInputs.debugREMOVE.IsKey() || GInputs.debugConstructionsSlow.IsKey() || GInputs.debugConstructionsSpeed.IsKey())))
            scrollKey = Vector2.zero;

        // Eases toward the target at 10 units/s while keys are pressed and 5 units/s on release:
        // reaching full speed takes 0.1 s and stopping takes 0.2 s. Unscaled time keeps scrolling
        // working when the time scale is 0.
        _scrollKeysValue = Vector2.MoveTowards(_scrollKeysValue, scrollKey, (scrollKey == Vector2.zero ? 5f : 10f) * Time.unscaledDeltaTime);

        // tan(scrollSpeed°) × distance is the ground length that subtends scrollSpeed degrees as
        // seen from the camera, so on-screen speed stays the same at every zoom.
        Vector2 moveNeededOnXZPlane = _scrollKeysValue * Mathf.Tan(GCamera.scrollSpeed * Mathf.Deg2Rad) * GCamera.camDistance;
        Vector3 focusPos = GCamera.focusPosition.GetPos();
        float r = new Vector2(focusPos.x, focusPos.z).magnitude;

        // Converts ground length into angle: alpha uses the radius around the Y axis, beta uses
        // the full radius. Where that horizontal radius is small, the same length gives a larger
        // alpha step. Shift scales the result by slowCameraMult.
        Vector2 scrollSpeedNeeded = new Vector2(Mathf.Atan2(moveNeededOnXZPlane.x, r), Mathf.Atan2(moveNeededOnXZPlane.y, focusPos.magnitude)) * (GInputs.shift.IsKey() ? GCamera.slowCameraMult : 1f);

        GCamera.focusPosition.alpha -= scrollSpeedNeeded.x * Time.unscaledDeltaTime;
        GCamera.focusPosition.beta -= scrollSpeedNeeded.y * Time.unscaledDeltaTime;

        GCamera.focusCoords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(GCamera.focusPosition.GetPos());

        // A negative x means no coordinate was found for the focus, and elevation is then left as
        // it was.
        if (GCamera.focusCoords.x >= 0 && !SSceneSingleton<SSceneCinematic>.Inst.IsCameraOverrided()) // may be lost from last frame
        {
            Vector3 focusPosWorld = GCamera.focusPosition.GetPosNormalized() * GWorld.worldRadius;

            (float focusAltitude, float focusAltitudeOfCoord) = SPF.GetFocusAltitude(GCamera.focusCoords, focusPosWorld);
            _altitudeDelta = focusAltitudeOfCoord - focusAltitude;

            // With the terrain tool held and the focus still across the last two frames, the
            // elevation eases toward the new height over roughly 0.8 s instead of snapping.
            // _focusElevation must be above zero, so the first frame after Reset (-1) always
            // snaps.
            if (GSceneHud.itemInBarSelected is CItem_TerrainTool && GCamera.focusPositionLastFrame.alpha == GCamera.focusPositionLastFrame2.alpha && GCamera.focusPositionLastFrame.beta == GCamera.focusPositionLastFrame2.beta && _focusElevation > 0f)
            {
                _focusElevation = Mathf.Lerp(_focusElevation, focusAltitudeOfCoord, Time.unscaledDeltaTime / 0.8f);
            }
            else
                _focusElevation = focusAltitudeOfCoord;

            GCamera.focusPosition.radius = GWorld.worldRadius + _focusElevation;
        }


        if (GCamera.debugRotateCameraIJKL)
        {
            // 20 degrees per second of scaled time, or 2 with LeftShift. O clears the offset
            // before this frame's step is added.
            float unit = 20f * Time.deltaTime * (Input.GetKey(KeyCode.LeftShift) ? 0.1f : 1);
            Vector2 offset = Vector2.zero;
            if (Input.GetKey(KeyCode.J))
                offset.x -= unit;
            if (Input.GetKey(KeyCode.L))
                offset.x += unit;

            if (Input.GetKey(KeyCode.K))
                offset.y += unit;
            if (Input.GetKey(KeyCode.I))
                offset.y -= unit;

            if (Input.GetKey(KeyCode.O))
                GCamera.camAngleOffset = Vector2.zero;

            GCamera.camAngleOffset += offset;
        }

        SetCameraOnFocus();

        GCamera.focusPositionVector3 = GCamera.focusPosition.GetPos();

        _camDistanceLastFrame = GCamera.camDistance;


        // Camera undo and redo fire on key release, after the camera has been placed for this
        // frame.
        if (GInputs.undoCamera.IsKeyUp())
            SSingleton<SHistory>.Inst.historyCamera.Undo();
        if (GInputs.redoCamera.IsKeyUp())
            SSingleton<SHistory>.Inst.historyCamera.Redo();

        SDebug.FPS_End();
    }

    public void OnQuit()
    {
        Debug.Log("- OnQuit SetShadowDistance(200)");
        SetShadowDistance(200);
    }

    /// <summary>
    /// A forcedFocus of default means the stored focus is used. The beta clamp is written back into
    /// GCamera.focusPosition even when a forced focus is given.
    /// </summary>
    public void SetCameraOnFocus(angles forcedFocus = default)
    {
        GCamera.focusPosition.beta = Mathf.Clamp(GCamera.focusPosition.beta, GCamera.camAngleMin, Mathf.PI - GCamera.camAngleMin);

        angles singleFocus = (forcedFocus != default) ? forcedFocus : GCamera.focusPosition;

        Vector3 singleFocusPosition = singleFocus.GetPos();

        // For example, a zoomLog of 1.5 gives 10^1.5 = 31.62 after rounding to two decimals.
        GCamera.camDistance = Mathf.Pow(10, GCamera.zoomLog);
        GCamera.camDistance = Mathf.Round(GCamera.camDistance * 100f) / 100f;


        int n = GCamera.zoomDistances.Count;

        int i = 0;

        // Finds the segment i with zoomLogs[i] <= zoomLog < zoomLogs[i+1], capped at n-2 so that
        // i+1 is always valid. With the debug table and a distance of 56 (log 1.748), i = 2 and t
        // = (1.748-1.623)/(1.845-1.623) ≈ 0.56. Outside the table, t can leave 0..1, but
        // Mathf.Lerp clamps it.
        for (; i < n - 2; i++)
        {
            if (GCamera.zoomLog >= GCamera.zoomLogs[i + 1])
                continue;

            break;
        }


        float t = (GCamera.zoomLog - GCamera.zoomLogs[i]) / (GCamera.zoomLogs[i + 1] - GCamera.zoomLogs[i]);

        float camAngle = Mathf.Lerp(GCamera.zoomAngles[i], GCamera.zoomAngles[i + 1], t);

        // While a cinematic overrides the angle, the stored current angle is kept and used instead
        // of the zoom-table angle.
        if (!SSceneSingleton<SSceneCinematic>.Inst.IsCameraAngleOverrided())
        {
            GCamera.camAngleCurrent = camAngle;
        }
        else
        {
            camAngle = GCamera.camAngleCurrent;
        }

        // DEPTH OF FIELD
        float effectStart = Mathf.Lerp(GCamera.zoomDepthOfField_Start[i], GCamera.zoomDepthOfField_Start[i + 1], t);
        float effectEnd = Mathf.Lerp(GCamera.zoomDepthOfField_End[i], GCamera.zoomDepthOfField_End[i + 1], t);
        float effectRadius = Mathf.Lerp(GCamera.zoomDepthOfField_Radius[i], GCamera.zoomDepthOfField_Radius[i + 1], t);
        // A negative value at a zoom level disables the effect there, as does a focus step of 1.5
        // or more.
        bool depthEnabled = effectStart >= 0 && effectEnd >= 0 && effectRadius >= 0 && _altitudeDelta < 1.5f;

        SetDepthOfField(depthEnabled, effectStart, effectEnd, effectRadius);

        // SHADOWS
        if (GCamera.camDistance != _camDistanceLastFrame || Mathf.Abs(_focusElevation - _focusElevation_lastShadowComputing) > 1f)
        {
            _focusElevation_lastShadowComputing = _focusElevation;
            // The bump grows as the camera tilts: at 60° (cos 0.5) and elevation 2, it is
            // 1.5×2/0.5 = 6. At distance 70 with no elevation or extra, the shadow distance is
            // 70×1.3+3 = 94, and it never exceeds 200.
            float focusElevationBump = 1.5f * _focusElevation / Mathf.Cos(GCamera.camAngleCurrent * Mathf.Deg2Rad);
            SetShadowDistance(Mathf.Min(200, GCamera.camDistance * 1.3f + 3 + focusElevationBump + GCamera.shadowDistanceAdditional));
        }

        // MOVE CAM
        Vector3 relativePos = -singleFocus.GetPosNormalized() * GCamera.camDistance;
        Vector3 rotateAxis = -Vector3.Cross(relativePos, Vector3.up);

        // Between distances 100 and 500, the anchor moves from the focus point (which includes
        // elevation) to the bare sphere surface; at 300 the ratio is 0.5.
        float anglesSetPosOnFocusRatio = Mathf.Clamp01((GCamera.camDistance - 100f) / 400f);

        Vector3 anglesSetPosOnFocus = Vector3.Lerp(singleFocusPosition, singleFocusPosition.normalized * (GWorld.worldRadius), anglesSetPosOnFocusRatio);

        // move cam
        relativePos = Quaternion.AngleAxis(-camAngle, rotateAxis) * relativePos;
        // Subtracting the tilted vector places the camera outward from the anchor.
        Vector3 finalCamPos = anglesSetPosOnFocus - relativePos;

        GCamera.camTransform.position = finalCamPos;

        Vector3 coupledVerticalRotationAxis = Vector3.Cross(relativePos, rotateAxis);
        GCamera.camTransform.LookAt(singleFocusPosition, coupledVerticalRotationAxis);

        // other cam management

        if (GCamera.camAngleOffset != Vector2.zero)
        {
            GCamera.camTransform.Rotate(Vector3.right, GCamera.camAngleOffset.y);
            GCamera.camTransform.Rotate(GCamera.camTransform.position.normalized, GCamera.camAngleOffset.x, Space.World);
        }

        if (shake > 0)
        {
            // Intensity falls with distance from shakePosition and is capped at 0.5 units. The
            // offset is rebuilt from finalCamPos each frame, so it does not accumulate.
            float shakeIntensity = GCamera.zoomDistances[2] / Vector3.Distance(GCamera.camTransform.position, shakePosition);
            Vector2 inc = Random.insideUnitCircle * Mathf.Clamp(shakeIntensity, 0, 0.5f);
            GCamera.camTransform.position = finalCamPos + GCamera.camTransform.up * inc.x + GCamera.camTransform.right * inc.y;

            shake -= Time.deltaTime;
        }


        if (_zoomTargetLastFrame != GCamera.zoomLevelTarget)
        {
            float time = 0.17f;
            // Levels 0 to 6 pass true to each panel's Slide and level 7 passes false, all over
            // 0.17 s.
            bool move = GCamera.zoomLevelTarget <= 6;
            SSceneSingleton<SSceneHud>.Inst.Slide(move, time);
            SSceneSingleton<SSceneHud_Minimap>.Inst.Slide(move, time);
            SSceneSingleton<SSceneHud_Infos>.Inst.Slide(move, time);
            SSceneSingleton<SSceneHud_ItemsBars>.Inst.Slide(move, time);
            SSceneSingleton<SSceneHud_Selection>.Inst.Slide(move, time);
            SSceneSingleton<SSceneDialogV2>.Inst.Slide(move, time);

            // A camera history entry is added only when the target crosses from level 4 or below
            // to above 4. After Reset (-1), a starting target above 4 also adds one.
            if (GCamera.zoomLevelTarget > 4 && _zoomTargetLastFrame <= 4)
                SSingleton<SHistory>.Inst.historyCamera.Add(GCamera.focusCoords);
        }

        _zoomTargetLastFrame = GCamera.zoomLevelTarget;

        ComputeSunPosition();
    }

    public void SetDepthOfField(bool on, float start, float end, float radius)
    {
        if (depthOfField_control.IsChanged(on, start, end, radius) && SSceneSingleton<SScene3D>.Inst.postProcessVolumeProfile.TryGet<DepthOfField>(out var dof))
        {
            if (on)
            {
                dof.gaussianStart.SetValue(new MinFloatParameter(start, 0, false));
                dof.gaussianEnd.SetValue(new MinFloatParameter(end, 0, false));
                dof.gaussianMaxRadius.SetValue(new ClampedFloatParameter(radius, 0, 2, false));
            }
            dof.mode.SetValue(new DepthOfFieldModeParameter(on? DepthOfFieldMode.Gaussian : DepthOfFieldMode.Off, false));
        }
    }

    /// <summary>
    /// Nothing here runs during a sun override, including SetSunDirection.
    /// </summary>
    public void ComputeSunPosition()
    {
        if(SSceneSingleton<SSceneCinematic>.Inst.IsSunOverrided())
        {
            return;
        }

        float camAngleHerzontal = GCamera.focusPosition.alpha * Mathf.Rad2Deg;

        if (GetZoom() == GCamera.Zoom.FarWithClouds || (GGame.isAnimalMode && SMisc.CheckSimuUnitsTime(1)))
        {
            int maxZoomIndex = 7;
            float transitionLerp = 0.3f;
            Quaternion currentSunRotation = sunTransform.rotation;
            
            if ((GCamera.zoomLevelTarget != maxZoomIndex || SSingleton<SViewWorld>.Inst.IsViewEnhanced) && !GGame.isAnimalMode)
            {
                // Away from the farthest level, or in enhanced view, the sun's yaw follows the
                // camera's longitude: an alpha of 0 gives -160°.
                GCamera.sunAngleY = -70 - camAngleHerzontal - 90f;
                transitionLerp = (GCamera.camDistance - GCamera.zoomDistances[maxZoomIndex]) / (GCamera.zoomDistances[6] - GCamera.zoomDistances[maxZoomIndex]);
                currentSunRotation = _sunRotationClouds;
            }
            else
            {
                // At the farthest level, the yaw turns a full 360° every daysPerYear seconds of
                // scaled time, and the current rotation is remembered for the next transition.
                GCamera.sunAngleY += Time.deltaTime / GPlanet.daysPerYear * 360f;
                _sunRotationClouds = sunTransform.rotation;
            }

            sunTransform.rotation = Quaternion.Lerp(currentSunRotation, Quaternion.Euler(SSingleton<SPlanet>.Inst.GetPlanetInclination(),  GCamera.sunAngleY, 0f), transitionLerp);
            sunTransform.rotation = Quaternion.Euler(SSingleton<SPlanet>.Inst.GetPlanetInclination(), GCamera.sunAngleY, 0f);

            if (GWorld.debugGenerationCamera)
            {
                sunTransform.eulerAngles = new Vector3(0f, -40 - camAngleHerzontal - 90f, 0f);
            }
        }
        else
        {
            // Up close, the sun is re-aimed when CheckSimuUnitsTime(0.1f) returns true or the
            // focus differs from two frames ago; animal mode uses CheckSimuUnitsTime(1f). The
            // pitch comes from sunAngleYForced when it has a value, and from the planet
            // inclination otherwise.
            if ((!GGame.isAnimalMode && (SMisc.CheckSimuUnitsTime(0.1f) || (GCamera.focusPosition != GCamera.focusPositionLastFrame2))) || (GGame.isAnimalMode && SMisc.CheckSimuUnitsTime(1f)))
            {
                GCamera.sunAngleY = -70 - camAngleHerzontal - 90f;
                sunTransform.eulerAngles = new Vector3(GCamera.sunAngleYForced ?? SSingleton<SPlanet>.Inst.GetPlanetInclination(), GCamera.sunAngleY, 0f);
            }
        }

        SSingleton<SViewWorld>.Inst.SetSunDirection();
    }

    public void Save(CBinaryWriter w)
    {
        // Load reads these back in this exact order, so the two methods must change together.
        w.Write(GCamera.focusPosition);
        w.Write(GCamera.zoomLevelTarget);
        w.Write(GCamera.zoomLog);
    }

    public void Load(CBinaryReader r)
    {
        GCamera.focusPosition = r.Readangles();
        GCamera.zoomLevelTarget = r.Readint();
        GCamera.zoomLog = r.Readfloat();
    }

    /// <summary>
    /// Writes to the active URP asset, which is shared by every camera. OnQuit puts back 200, the
    /// same ceiling SetCameraOnFocus caps at.
    /// </summary>
    void SetShadowDistance(float value)
    {
        UniversalRenderPipelineAsset urpAsset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        if (!urpAsset)
        {
            Debug.LogError("URP not found");
            return;
        }

        urpAsset.shadowDistance = value;
    }
}
