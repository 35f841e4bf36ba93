/*
 * Runs timed, scripted sequences over the scene's shared cinematic UI, with the progress of each
 * sequence kept as a phase t from 0 to 1. Play registers the sequence as the current one in
 * SSceneCinematic and hides the shared black bars, fade image and texts. Stop clears the current
 * one and hides them again. Subclasses call base.Play first and then re-enable only the pieces
 * they use. Each frame, a subclass's Update adds unscaled frame time divided by its duration to t,
 * clamped to 0..1, and calls Stop once t reaches 1. The intro text sequence ends by playing the
 * scene's introCamera, and the camera sequence restores the HUD and camera settings it changed.
 */
using UnityEngine;
using UnityEngine.UI;

public class Cinematic
{
    // Script times attributes
    public float t; // t is between 0 and 1. The phase currently played.
    /// <summary>
    /// Set only by DebugTogglePause; while it is true, the subclasses' Update multiplies the time
    /// step by 0, so t stays where it is.
    /// </summary>
    protected bool isPaused;

    // -- Get/Set methods ------------------------------------------------------
    public virtual bool CameraFullControlTaken() { return false; }
    public virtual bool IsCameraOverrided() { return false; }
    public virtual bool IsCameraAngleOverrided() { return false; }
    public virtual bool IsSunOverrided() { return false; }

    // -- Classic methods ------------------------------------------------------
    public virtual void Play()
    {
        //UI intialisation
        Debug.Log("- Play " + this);
        // Resetting t here makes a replay start from the beginning instead of from a finished
        // phase of 1.
        t = 0.0f;

        // IsPlaying compares against this registration, so it only becomes true after this call.
        SSceneSingleton<SSceneCinematic>.Inst.ChangeCurrentCinematic(this);

        // Every shared overlay is hidden here; a subclass that needs one must re-enable it after
        // calling base.Play.
        SSceneSingleton<SSceneCinematic>.Inst.cinematicBlackBar.barsParent.SetActive(false);
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_Parent.SetActive(false);
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.enabled = false;
        SSceneSingleton<SSceneCinematic>.Inst.textsParent.SetActive(false);
    }

    public virtual void Stop()
    {
        Debug.Log("- Stop " + this);
        // Passing null clears the registration, so IsPlaying returns false for this sequence
        // afterwards.
        SSceneSingleton<SSceneCinematic>.Inst.ChangeCurrentCinematic(null);

        SSceneSingleton<SSceneCinematic>.Inst.cinematicBlackBar.barsParent.SetActive(false);
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_Parent.SetActive(false);
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.enabled = false;
        SSceneSingleton<SSceneCinematic>.Inst.textsParent.SetActive(false);
    }
    
    /// <summary>
    /// Empty in the base class; both subclasses call it last, after they have advanced t and
    /// possibly stopped.
    /// </summary>
    public virtual void Update()
    {

    }

    public virtual bool IsPlaying()
    {
        // Reference comparison, so only this exact instance counts as playing.
        return SSceneSingleton<SSceneCinematic>.Inst.Current == this;
    }

    // -- Debug methods ------------------------------------------------------
    protected void DebugTogglePause()
    {
        isPaused = !isPaused;
    }

    /// <summary>
    /// No-op here; the subclasses move t by delta scaled by frame time over their duration.
    /// </summary>
    protected virtual void DebugChangeTime(float delta)
    { 

    }
}

[System.Serializable]
public class IntroCinematicText : Cinematic
{
    public float initialDuration = 0.5f;
    public float textFadeInDuration = 2.0f;
    public float waitingDuration = 2.0f;
    public float fadeOutDuration = 2.0f;
    
    public Text[] textsIntro;
    /// <summary>
    /// Gap in seconds between the end of one text's fade-in and the start of the next.
    /// </summary>
    public float durationBetweenFades = 0.0f;

    /// <summary>
    /// Computed in Play; Update and ComputeAlpha divide by it, so Play must run before the first
    /// Update.
    /// </summary>
    private float _duration;

    #region Methods

    public override void Play()
    {
        base.Play();

        
        // With the defaults, three texts and no gap: 0.5 + 2 + (2 + 0) * 3 + 2 - 0 = 10.5 s. One
        // gap is subtracted because no gap follows the last text.
        _duration = initialDuration + waitingDuration + (textFadeInDuration + durationBetweenFades) * textsIntro.Length + fadeOutDuration - durationBetweenFades;

        // The fade image starts fully opaque behind the texts, and the texts start fully
        // transparent.
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_Parent.SetActive(true);
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.enabled = true;
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.alpha = 1.0f;
        SSceneSingleton<SSceneCinematic>.Inst.textsParent.SetActive(true);
        RefreshTextColor(0.0f);
    }

    public override void Stop()
    {
        base.Stop();
        RefreshTextColor(0.0f);
        SSceneSingleton<SSceneCinematic>.Inst.introCamera.Play();
    }

    public override void Update()
    {
        // For example, at 60 fps with _duration 10.5, t grows by about 0.0016 per frame; it does
        // not grow while paused.
        t = Mathf.Clamp01(t + Time.unscaledDeltaTime * (isPaused ? 0 : 1) / _duration);

        // The method group converts to Func<int, float>, so each text gets its own alpha by index.
        RefreshTextColor(ComputeAlpha);
        
        // Stop sets the texts back to transparent and starts the intro camera.
        if (t >= 1.0f)
            Stop();
        
        base.Update();
    }

    protected override void DebugChangeTime(float delta)
    {
        // A positive delta moves forward and a negative one moves back, clamped the same way as
        // Update.
        t = Mathf.Clamp01(t + delta * Time.unscaledDeltaTime / _duration);
    }

    private void RefreshTextColor(float alpha)
    {
        // Wraps a constant alpha in a lambda that ignores the text index.
        RefreshTextColor(x => alpha);
    }
    
    private void RefreshTextColor(System.Func<int, float> getAlpha)
    {
        for (int i = 0; i < textsIntro.Length; i++)
        {
            // Only the alpha channel changes; the text keeps its RGB color.
            Color savedCol = textsIntro[i].color;
            textsIntro[i].color = new Color(savedCol.r, savedCol.g, savedCol.b, getAlpha(i));
        }
    }

    private float ComputeAlpha(int textIndex)
    {
        // Seconds left divided by fadeOutDuration; it stays above 1 until the last fadeOutDuration
        // seconds. Example: _duration 10.5, fadeOutDuration 2, t 0.9 gives 1.05 / 2 = 0.525.
        float fadeOut = (1.0f - t) * _duration / fadeOutDuration;
        // Text i starts fading in at initialDuration + i * (textFadeInDuration +
        // durationBetweenFades). With the defaults, text 1 starts at 2.5 s, so at 3.5 s its value
        // is 0.5.
        float fadeIn = Mathf.Clamp01((t * _duration - initialDuration - textIndex * (textFadeInDuration + durationBetweenFades)) / textFadeInDuration);
        // Once the final fade-out window is reached, the falling fadeOut value replaces each
        // text's fade-in value.
        float raw = fadeOut <= 1.0f ? fadeOut : fadeIn;
        // Eases the raw value while keeping 0 at 0 and 1 at 1; 0.5 becomes (0.5 + 0.75) / 4 =
        // 0.3125, so texts brighten slowly at first.
        return (raw + 3.0f * raw * raw) / 4.0f;
    }

    #endregion
}

[System.Serializable]
public class IntroCinematicCamera : Cinematic
{
    public float fov = 60f;
    public float distanceFromPlanet = 1f; // a value of the scene; 1 keeps the zoom where the scene is absent (log10(0) made the camera NaN)
    /// <summary>
    /// Scales log10(distanceFromPlanet) before it is added to the starting zoom: 0 keeps the
    /// starting zoom, and 1 adds the full log offset.
    /// </summary>
    public AnimationCurve distanceOverTime;
    /// <summary>
    /// Evaluated in turns: a value of 1 adds a full 2π rotation to the starting longitude.
    /// </summary>
    public AnimationCurve angleOverTime;
    public float skyboxRotationOffset = 10f;
    /// <summary>
    /// Curve over t that drives the pivot of the upper bar and, mirrored, of the lower bar.
    /// </summary>
    public AnimationCurve cinematicBlackBar;


    public float duration; // Duration in second of this cinematic sequence
    public float fadeDuration; // Duration in second of the fade-in. Should always be smaller than "duration" !!

    // Camera variables we will overwrite
    private angles _initialAngle;
    /// <summary>
    /// Captured in Play after the camera update; ComputeCamera builds every frame's position from
    /// these starting values.
    /// </summary>
    private float _initialZoomLog;

    // Backup variables to revert after the cinematic
    private float _initialFocus;
    /// <summary>
    /// Saved in Play and written back in Stop, together with _initialFocus.
    /// </summary>
    private float _initialFcp;


    #region Methods

    public override bool IsCameraOverrided()
    {
        return true;
    }

    public override bool IsSunOverrided()
    {
        return true;
    }

    public override void Play()
    {
        base.Play();

        // save data for later
        _initialFocus = GCamera.camera.transform.GetChild(0).GetComponent<Camera>().fieldOfView;
        GCamera.camera.transform.GetChild(0).GetComponent<Camera>().fieldOfView = fov;

        // The HUD panels and the 3D overlay are hidden for the duration of the sequence; Stop
        // brings them back.
        SSceneSingleton<SSceneHud>.Inst.Deactivate();
        SSceneSingleton<SSceneHud_Minimap>.Inst.Deactivate();
        SSceneSingleton<SSceneHud_ItemsBars>.Inst.Deactivate();
        SSceneSingleton<SSceneHud_Selection>.Inst.Deactivate();
        SSceneSingleton<SSceneHud_Infos>.Inst.Close();
        SSceneSingleton<SScene3D_Overlay>.Inst.Deactivate();
        
        // Re-enables the bars and an opaque fade image after base.Play has hidden them.
        SSceneSingleton<SSceneCinematic>.Inst.cinematicBlackBar.barsParent.SetActive(true);
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_Parent.SetActive(true);
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.enabled = true;
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.alpha = 1.0f;

        // The camera focuses on the first city's center when one exists, and the skybox is turned
        // to match that longitude plus the offset.
        if (GGame.cities.Count > 0)
        {
            GCamera.focusPosition = new angles(GHexes.Pos(GGame.cities[0].center));
            RenderSettings.skybox.SetFloat("_rotation", GCamera.focusPosition.alpha + Mathf.Deg2Rad * skyboxRotationOffset);
        }

        // Because this runs after the city focus, it replaces that focus when the debug flag is
        // set.
        if (GWorld.debugGenerationCamera)
        {
            GCamera.focusPosition = new angles(GHexes.Pos(new int2(1054, 635))); //Europe set for generation
        }

        // The camera is updated once before the starting angle and zoom are read.
        SSingleton<SCamera>.Inst.Update();
        _initialAngle = GCamera.focusPosition;
        _initialZoomLog = GCamera.zoomLog;
        
        // Save old camera values
        _initialFcp = GCamera.camera.farClipPlane;
        // Equals distanceFromPlanet * 10^zoomLog; with distanceFromPlanet 1, the far clip plane is
        // 10^_initialZoomLog.
        GCamera.camera.farClipPlane = Mathf.Pow(10.0f, Mathf.Log10(distanceFromPlanet) + _initialZoomLog);;
        GCamera.cameraSkybox.farClipPlane = GCamera.camera.farClipPlane;

        // Sun
        float rotX = _initialAngle.alpha * Mathf.Rad2Deg;
        // The sun yaw follows the focus longitude; for example, alpha 0 gives -160 degrees.
        GCamera.sunAngleY = -70.0f - rotX - 90.0f;
        SSingleton<SCamera>.Inst.sunTransform.eulerAngles = new Vector3(SSingleton<SPlanet>.Inst.GetPlanetInclination(), GCamera.sunAngleY, 0.0f);
        SSingleton<SViewWorld>.Inst.SetSunDirection();

        // The sound plays only when introWoosh is not null.
        GAudio.introWoosh?.Play();
    }

    public override void Stop()
    {
        // The HUD comes back with a slide-in, and the infos panel opens only when the option is
        // set.
        SSceneSingleton<SSceneHud>.Inst.ActivateWithSlideIn(true);
        SSceneSingleton<SSceneHud_Minimap>.Inst.ActivateWithSlideIn(true);
        SSceneSingleton<SSceneHud_ItemsBars>.Inst.ActivateWithSlideIn(true);
        SSceneSingleton<SSceneHud_Infos>.Inst.ActivateWithSlideIn(true);
        if (GOptions.infosAutoOpen.value)
            SSceneSingleton<SSceneHud_Infos>.Inst.Open();

        SSceneSingleton<SSceneHud_Selection>.Inst.Activate();
        SSceneSingleton<SScene3D_Overlay>.Inst.Activate();
        SSceneSingleton<SSceneDialogV2>.Inst.ActivateWithSlideIn(true);

        // Forcing t to 1 leaves the camera at the end of its curves even when Stop is called
        // early.
        t = 1.0f;
        ComputeCamera();

        // Resets the bar pivots so the bars start from these positions the next time they are
        // shown.
        SSceneSingleton<SSceneCinematic>.Inst.cinematicBlackBar.upperBar.pivot = new Vector2(0.5f, 1.0f); 
        SSceneSingleton<SSceneCinematic>.Inst.cinematicBlackBar.lowerBar.pivot = new Vector2(0.5f, 0.0f);
        
        // Restores the field of view and clip planes saved in Play.
        GCamera.camera.transform.GetChild(0).GetComponent<Camera>().fieldOfView = _initialFocus;
        GCamera.camera.farClipPlane = _initialFcp;
        GCamera.cameraSkybox.farClipPlane = GCamera.camera.farClipPlane;

        // Called last, so the current sequence is cleared and the overlays are hidden only after
        // the restoring is done.
        base.Stop();
    }

    public override void Update()
    {
        t = Mathf.Clamp01(t + Time.unscaledDeltaTime * (isPaused ? 0 : 1) / duration);
        ComputeCamera();
        
        // The fade uses seconds elapsed over fadeDuration; for example, duration 10 and
        // fadeDuration 2 at t 0.1 give 1 - 1 / 2 = 0.5.
        SSceneSingleton<SSceneCinematic>.Inst.fadeImage_CanvaGroup.alpha = 1.0f - (t * duration) / fadeDuration;
        // The lower bar uses 1 minus the same curve value, so the two bars move as mirror images.
        SSceneSingleton<SSceneCinematic>.Inst.cinematicBlackBar.upperBar.pivot = new Vector2(0.5f, cinematicBlackBar.Evaluate(t)); ; 
        SSceneSingleton<SSceneCinematic>.Inst.cinematicBlackBar.lowerBar.pivot = new Vector2(0.5f, 1-cinematicBlackBar.Evaluate(t)); ;

        if (t >= 1.0f)
            Stop();
        
        base.Update();
    }

    protected override void DebugChangeTime(float delta)
    {
        t = Mathf.Clamp01(t + delta * Time.unscaledDeltaTime / duration);
    }

    private void ComputeCamera()
    {
        float angleInPi = angleOverTime.Evaluate(t);
        float angleAdded = angleInPi * Mathf.PI * 2.0f;
        float alpha = _initialAngle.alpha + angleAdded;
        // The longitude is offset by a whole turn's worth of the curve. Latitude follows a cosine:
        // the starting beta at 0 and 1 turn, and pi minus beta at half a turn, so a start of π/3
        // reaches 2π/3.
        float beta = Mathf.PI / 2.0f - (Mathf.PI / 2.0f - _initialAngle.beta) * Mathf.Cos(angleInPi * Mathf.PI * 2.0f);
        GCamera.focusPosition = new angles(alpha, beta, _initialAngle.radius);
        // The zoom is the starting zoom plus the curve value times log10(distanceFromPlanet).
        GCamera.zoomLog = distanceOverTime.Evaluate(t) * Mathf.Log10(distanceFromPlanet) + _initialZoomLog;
        // Called after the focus and zoom fields are written, so the camera is placed from the
        // values just set.
        SSingleton<SCamera>.Inst.SetCameraOnFocus(default(angles));
    }    
    
    #endregion
}
