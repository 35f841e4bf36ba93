/*
 * Flies the camera from its current focus to a hex along an arc. The focus moves over the sphere
 * while the camera distance rises to a peak midway and comes down to the destination zoom.
 * SetDestination must run before Play, since Play sizes the duration and the peak from the
 * destination it stores. Update advances t from 0 to 1, then calls Stop, which snaps to the exact
 * destination.
 */
using UnityEngine;

[System.Serializable]
public class CinematicCameraMovement : Cinematic
{
    int2 _destinationCoords = int2.negative;
    angles _initialFocus;
    float _initialAltitude;
    angles _destinationFocus;
    int _destinationZoomLevel;
    float _destinationAltitude;
    float _maxAltitude;
    float _duration;
    public const float durationMult = 0.3f;
    public const float durationMin = 0.1f;
    public const float altitudeMult = 2;
    public const float altitudeSubtracted = 60;

    /// <summary>
    /// Zoom levels above 3 fall back to 2 unless overrideZoom is 0 or more. The focus radius is
    /// raised by the altitude SPF.GetFocusAltitude reports for the hex.
    /// </summary>
    public void SetDestination(int2 coords, int overrideZoom = -1)
    {
        _destinationCoords = coords;
        _destinationFocus = new angles(GHexes.pos[coords.x, coords.y]);
        _destinationZoomLevel = GCamera.zoomLevelTarget > 3 ? 2 : GCamera.zoomLevelTarget;
        if (overrideZoom >= 0)
        {
            _destinationZoomLevel = overrideZoom;
        }
        _destinationAltitude = GCamera.zoomDistances[_destinationZoomLevel];
        Vector3 pos = _destinationFocus.GetPosNormalized() * GWorld.worldRadius;
        float altitude = SPF.GetFocusAltitude(_destinationCoords, pos).Item2;
        _destinationFocus.radius = GWorld.worldRadius + altitude;
    }
    public override bool IsCameraOverrided()
    {
        return true;
    }
    public override void Play()
    {
        _initialFocus = GCamera.focusPosition;
        _initialAltitude = GCamera.camDistance;
        float dist = Vector3.Distance(_destinationFocus.GetPos(), GCamera.focusPosition.GetPos());
        // Duration grows with log10 of the distance, is ten times longer with shift held, and is
        // never below durationMin. E.g. 1000 units away gives 0.3 * 3 = 0.9 s; distances under 1
        // give a negative log and fall to 0.1 s.
        _duration = Mathf.Max(durationMin, (GInputs.shift.IsKey() ? 10f : 1) * durationMult * System.MathF.Log10(dist));
        float minAlt = Mathf.Min(_initialAltitude, _destinationAltitude);
        // The peak adds 2 per unit travelled beyond 30 units to the lower endpoint, e.g. 140 for
        // 100 units, and is never below either endpoint.
        float distAlt = Mathf.Max(0, altitudeMult * dist - altitudeSubtracted);
        _maxAltitude = Mathf.Max(_initialAltitude, _destinationAltitude, minAlt + distAlt);
        float distanceTransition = GCamera.zoomDistance_DetailsVisible;
        float lowerDist = GCamera.zoomDistances.Find(x => x < distanceTransition);
        float greaterDist = GCamera.zoomDistances.Find(x => x > distanceTransition);
        // Keeps the peak on one side of the details-visible distance. Below it, the peak is capped
        // halfway to the first listed zoom distance under it. Above it, the peak is pushed at
        // least a fifth of the way to the first one over it. Find returns 0 when nothing matches.
        if (_maxAltitude < distanceTransition)
        {
            _maxAltitude = System.Math.Min(_maxAltitude, 0.5f * lowerDist + 0.5f * distanceTransition);
        }
        else
        {
            _maxAltitude = System.Math.Max(_maxAltitude, 0.2f * greaterDist + 0.8f * distanceTransition);
        }
        base.Play();
    }
    /// <summary>
    /// Runs Play, then recomputes the duration with the given multiplier in place of durationMult.
    /// </summary>
    public void _Play(float newDurationMult = durationMult)
    {
        Play();
        float dist = Vector3.Distance(_destinationFocus.GetPos(), GCamera.focusPosition.GetPos());
        _duration = Mathf.Max(durationMin, (GInputs.shift.IsKey() ? 10f : 1) * newDurationMult * System.MathF.Log10(dist));
    }
    public override void Stop()
    {
        GCamera.focusPosition = _destinationFocus;
        GCamera.zoomLog = GCamera.zoomLogs[_destinationZoomLevel];
        GCamera.zoomLevelTarget = _destinationZoomLevel;
        t = 1;
        base.Stop();
    }
    public override void Update()
    {
        // Unscaled time makes the flight ignore time scale, and it holds still while isPaused.
        // Dividing by _duration maps the flight onto t from 0 to 1.
        t += Time.unscaledDeltaTime * (isPaused ? 0 : 1) / _duration;
        // Cosine ease, slow at both ends; x is 0.5 when t is 0.5.
        float x = 0.5f - 0.5f * Mathf.Cos(t * Mathf.PI);
        float alpha = SMisc.LerpAngleRad(_initialFocus.alpha, _destinationFocus.alpha, x);
        float beta = SMisc.LerpAngleRad(_initialFocus.beta, _destinationFocus.beta, x);
        float radius = Mathf.Lerp(_initialFocus.radius, _destinationFocus.radius, x);
        // _x = sin(pi x) goes 0, 1, 0, so the distance climbs from the start altitude to
        // _maxAltitude and descends to the destination altitude. Swapping yMin at x = 0.5 leaves
        // no jump, because _x is 1 there.
        float _x = Mathf.Sin(x * 2 * Mathf.PI / 2);
        float yMin = x < 0.5f ? _initialAltitude : _destinationAltitude;
        float dist = Mathf.Lerp(yMin, _maxAltitude, _x);
        GCamera.focusPosition = new angles(alpha, beta, radius);
        GCamera.zoomLog = Mathf.Log10(dist);
        // Stop snaps to the exact destination, absorbing any overshoot of t past 1.
        if (t >= 1)
        {
            Stop();
        }
        base.Update();
    }
}
