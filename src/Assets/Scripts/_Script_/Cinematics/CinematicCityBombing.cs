/*
 * Launches a bomb at the coords SBomb picks and keeps the camera on it during flight. Once the
 * bomb reports no objective, the camera eases back over the saved target hex for three seconds and
 * stops.
 */
using UnityEngine;

[System.Serializable]
public class CinematicCityBombing : Cinematic
{
    SBomb.Bomb bomb;
    Vector3 lastBombPos;
    int2 bombObjectiveCoords;
    float smoothTimer;
    float zoomAfterImpact;

    public override void Play()
    {
        base.Play();
        smoothTimer = 0;
        bomb = SSingleton<SBomb>.Inst.BombCoords(SSingleton<SBomb>.Inst.FindBestCoords());
        bombObjectiveCoords = bomb.objectiveCoords;
    }
    public override bool IsCameraOverrided()
    {
        return true;
    }
    public override bool IsCameraAngleOverrided()
    {
        return true;
    }
    public override void Stop()
    {
        base.Stop();
    }
    public override void Update()
    {
        // objectiveCoords reading int2.negative ends the flight phase. The hex it aimed at was
        // saved in Play for this phase.
        if (bomb.objectiveCoords == int2.negative)
        {
            // Dividing by 3 makes the ease-back last three seconds.
            smoothTimer += Time.deltaTime / 3f;
            float time = Mathf.Clamp01(smoothTimer);
            if (time >= 1)
            {
                Stop();
            }
            else
            {
                GCamera.focusCoords = bombObjectiveCoords;
                int zoom = GetClosestZoom();
                // Blends from the zoom held on the last flight frame, and from zoom angle 4,
                // toward the zoom level nearest the camera's actual distance.
                GCamera.zoomLog = Mathf.Lerp(zoomAfterImpact, GCamera.zoomLogs[zoom], time);
                GCamera.camAngleCurrent = Mathf.Lerp(GCamera.zoomAngles[4], GCamera.zoomAngles[zoom], time);
                GCamera.camDistance = GCamera.zoomDistances[zoom];
                GCamera.zoomLevelTarget = zoom;
                SSingleton<SCamera>.Inst.SetCameraOnFocus();
            }
            return;
        }
        Vector3 bombPos = bomb.model.transform.position;
        Vector3 objectivePos = GHexes.Pos(SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(bombPos));
        Vector3 posOnWorld = bombPos.normalized * GWorld.worldRadius;
        GCamera.focusPosition = new angles(bombPos);
        // Zoom rises with the bomb's height above the sphere surface, plus a margin of zoom
        // distance 3.
        GCamera.zoomLog = Mathf.Log10(Vector3.Distance(posOnWorld, bombPos) + GCamera.zoomDistances[3]);
        GCamera.camDistance = Vector3.Distance(objectivePos, bombPos) + GCamera.zoomDistances[3];
        GCamera.camAngleCurrent = GCamera.zoomAngles[4];
        // Kept so the ease-back starts from the zoom the flight left.
        zoomAfterImpact = GCamera.zoomLog;
        lastBombPos = posOnWorld;
    }
    /// <summary>
    /// Returns the index of the zoom distance closest to the camera's distance from the focus hex,
    /// and ties keep the lower index. E.g. a distance of 120 with zoom distances 50, 100, 200 gives
    /// index 1.
    /// </summary>
    public int GetClosestZoom()
    {
        float dist = Vector3.Distance(GHexes.Pos(GCamera.focusCoords), Camera.main.transform.position);
        int closestZoom = 0;
        float minDistDiff = Mathf.Abs(dist - GCamera.zoomDistances[0]);
        for (int z = 1; z < GCamera.zoomDistances.Count; z++)
        {
            float newDistDiff = Mathf.Abs(dist - GCamera.zoomDistances[z]);
            if (newDistDiff < minDistDiff)
            {
                minDistDiff = newDistDiff;
                closestZoom = z;
            }
        }
        return closestZoom;
    }
}
