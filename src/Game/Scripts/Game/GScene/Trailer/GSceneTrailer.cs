/*
 * Plays a trailer onto a RawImage while the player is idle, fading it in and out. Each frame
 * OnUpdate works out a position in a wall-clock cycle and starts the video when the player is idle
 * and the cycle is near its start. Input or the video's end stops it and resets the home scene's
 * animation.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;


public class SSceneTrailer : SSceneSingleton<SSceneTrailer>
{
    public enum Side{Left, Right}

    /*auto*/ public Side            side;
    /*auto*/ public VideoPlayer     videoPlayer;
    /*auto*/ public RawImage        rawImage;
    /*auto*/ public AnimationCurve  fadeCurve;

             public long            cycleLength     = 130;
             public float           afkTimeForTrailer = 5;
             float                  _afkTimer;
             bool                   isAfk           = true;
             float                  _fadeTimer;
             RenderTexture          _trailerRT;

    public bool                 IsAfk() { return isAfk; }
    public float                GetAfkTimer() { return _afkTimer; }
    /// <summary>
    /// Whole seconds from DateTime ticks (10,000,000 per second); Left adds half a cycle so the two
    /// sides alternate, e.g. with 130 Left adds 65. The result is 0..cycleLength-1.
    /// </summary>
    public long                 GetCycleTime() { return (System.DateTime.Now.Ticks / 10_000_000 + (side == Side.Left ? cycleLength / 2 : 0)) % cycleLength; }
    protected override void     OnInit()
    {
        videoPlayer.loopPointReached += OnTrailerFinished;
    }

    public void                 OnTrailerFinished(VideoPlayer vp)
    {
        StopTrailerAndResetAnimHome();
    }
    private void                StopTrailerAndResetAnimHome()
    {
        videoPlayer.Stop();
        SSceneSingleton<SSceneHome>.Inst.ResetAnim();
    }
    Vector3 mousePosLastFrame;
    protected override void     OnUpdate()
    {
        long time = GetCycleTime();
        // Rises at 3 per second while playing and falls while stopped, so a full fade takes about
        // a third of a second.
        _fadeTimer = Mathf.Clamp01(_fadeTimer + Time.unscaledDeltaTime * (videoPlayer.isPlaying ? 1 : -1) * 3f);
        rawImage.color = new Color(1,1,1, _fadeTimer);

        // Rewinds only once fully faded out, so the fading frame stays visible.
        if (!videoPlayer.isPlaying && _fadeTimer <= 0)
            videoPlayer.time = 0;

        // The window is cycle seconds 0 through 5.
        if (isAfk && time <= 5 && !videoPlayer.isPlaying)
        {
            // Created on first start and reused after that.
            if (_trailerRT == null)
                _trailerRT = new RenderTexture(1920, 1080, 32);
            RenderTexture rt = _trailerRT;
            videoPlayer.targetTexture = rt;
            rawImage.texture = rt;
            _fadeTimer = 0;

            videoPlayer.time    = 0f;
            videoPlayer.Play();
            Debug.Log("- Start Trailer");
            
        }
        // Mouse movement also counts as activity and resets the idle timer.
        if (Input.anyKeyDown || Input.mousePosition != mousePosLastFrame)
        {
            if (isAfk && videoPlayer.isPlaying)
                StopTrailerAndResetAnimHome();
            isAfk = false;
            _afkTimer = 0;
        }
        else
        {
            _afkTimer += Time.unscaledDeltaTime;
            if (_afkTimer >= afkTimeForTrailer)
                isAfk     = true;
        }
        mousePosLastFrame = Input.mousePosition;
    }
}
