/*
 * Drives the camera to follow a moving target: an animal, a drone, a vehicle on a line, or a
 * watched hex. The camera eases from its starting focus to that target over one second of t. Each
 * PlayFrom method clears the targets with Reset, picks one target and then calls Play. Play saves
 * the camera's zoom and focus so Update can blend from them and Stop can restore the zoom level.
 * With drone following on, Update hands the camera from a hex or vehicle to a drone giving from
 * it, and from that drone on to where it delivers. Right or middle mouse input or scrolling ends
 * the cinematic.
 */
using UnityEngine;

[System.Serializable]
public class CinematicCameraFollow : Cinematic
{
    /// <summary>
    /// int2.negative means no hex is watched; GetTargetPosition and the drone search test it with
    /// Positive.
    /// </summary>
    public int2 coordsWatching = int2.negative;
    /// <summary>
    /// Only PlayFromCoords sets this. Without it Update never hands the camera between drones,
    /// vehicles and hexes, so a follow that starts from a vehicle stays on vehicles.
    /// </summary>
    [HideInInspector] public bool followDrones;
    [HideInInspector] public CVehicle vehicleFollowing;
    [HideInInspector] public CDrone droneFollowing;
    [HideInInspector] public Transform animalFollowing;
    int _initialZoomLevel;
    Vector3 _initialPosition;
    /// <summary>
    /// Reused buffer that GetNeighborsPos fills in GetTargetPosition, so no array is allocated each
    /// frame.
    /// </summary>
    Vector3[] _neis = new Vector3[7];
    float _initalZoomLog;

    void Reset()
    {
        followDrones = false;
        droneFollowing = null;
        vehicleFollowing = null;
        animalFollowing = null;
        coordsWatching = int2.negative;
    }
    /// <summary>
    /// The first call picks the vehicle nearest the camera focus, and each later call steps to the
    /// next vehicle on the selected line. When the line is missing or empty it returns without
    /// playing.
    /// </summary>
    public void PlayFromVehicle()
    {
        //get old vehicle (if any)
        CVehicle oldVehicle = vehicleFollowing;
        // Reset clears vehicleFollowing, so it is saved first and put back to know where to step
        // from.
        Reset();
        vehicleFollowing = oldVehicle;
        int2 coords = SSingleton<SSelection>.Inst.GetSelectionFirstCoords();
        CLine line = SSingleton<SWays>.Inst.GetLine(coords);
        if (line == null || line.vehicles.Count == 0)
        {
            return;
        }
        if (vehicleFollowing != null)
        {
            //set vehicle following to next vehicle
            int index = line.vehicles.FindIndex(x => x == vehicleFollowing);
            // If the old vehicle is no longer on this line, FindIndex gives -1 and the index
            // passed becomes 0.
            vehicleFollowing = line.vehicles.At(index + 1);
        }
        else if (line.vehicles.Count > 0)
        {
            //set vehicle following to closest vehicle
            float minDst = -1;
            // minDst starts at -1, so the first vehicle is always taken and any closer one
            // replaces it. Distance is measured from the point at t plus the vehicle's total
            // length.
            for (int v = 0; v < line.vehicles.Count; v++)
            {
                CVehicle vehicle = line.vehicles[v];
                float dst = Vector3.Distance(vehicle.GetPos(vehicle.t + vehicle.ItemVehicle.totalLength), GCamera.focusPositionVector3);
                if (dst < minDst || minDst < 0)
                {
                    minDst = dst;
                    vehicleFollowing = vehicle;
                }
            }
        }
        Play();
    }
    public void PlayFromCoords(int2 coords)
    {
        Reset();
        followDrones = true;
        coordsWatching = coords;
        Play();
    }
    public void PlayFromAnimal(Transform animal)
    {
        Reset();
        animalFollowing = animal;
        animal.GetComponent<CAnimal>().infos.soundOnSelect?.Play(default);
        Play();
    }
    public override void Play()
    {
        // Saved so Update can ease focus and zoom from where the camera was; Stop restores only
        // the zoom level.
        _initialZoomLevel = GCamera.zoomLevelTarget;
        _initalZoomLog = GCamera.zoomLog;
        _initialPosition = GCamera.focusPositionVector3;
        GCamera.zoomLevelTarget = 1;
        base.Play();
    }
    public override void Stop()
    {
        GCamera.zoomLevelTarget = _initialZoomLevel;
        base.Stop();
    }
    public override bool IsCameraAngleOverrided()
    {
        // A space lift on the watched hex takes over the camera angle, which Update holds at 0.
        return SSingleton<SWorld>.Inst.GetContent(coordsWatching) is CItem_ContentSpaceLift;
    }
    /// <summary>
    /// Targets are checked in a fixed priority: animal, drone (only with followDrones), vehicle,
    /// watched hex, else the world origin. A vehicle is aimed at two thirds of its length past t,
    /// and a hex at the last neighbor position GetNeighborsPos writes.
    /// </summary>
    public Vector3 GetTargetPosition()
    {
        if (animalFollowing != null)
        {
            return animalFollowing.position;
        }
        else if (droneFollowing != null && followDrones)
        {
            return droneFollowing.UpdateCurrentTransform().pos;
        }
        else if (vehicleFollowing != null)
        {
            return vehicleFollowing.GetPos(vehicleFollowing.t + vehicleFollowing.ItemVehicle.totalLength * 2f / 3);
        }
        else if (coordsWatching.Positive)
        {
            int neisCount = SSingleton<SWorld>.Inst.GetNeighborsPos(coordsWatching, _neis);
            return _neis[neisCount - 1];
        }
        return Vector3.zero;
    }
    public override void Update()
    {
        Vector3 targetPosition = GetTargetPosition();
        // With beginTime 0 and endTime 1 the blend spans t from 0 to 1. SmoothStep clamps after
        // that, so the focus then tracks the target exactly; at t = 0.5 it sits halfway.
        t += Time.deltaTime;
        float beginTime = 0f;
        float endTime = 1f;
        float time = Mathf.SmoothStep(0f, 1f, (t - beginTime) / endTime);
        GCamera.focusPosition = new angles(Vector3.Lerp(_initialPosition, targetPosition, time));
        if (SSingleton<SWorld>.Inst.GetContent(coordsWatching) is CItem_ContentSpaceLift spaceLift)
        {
            float yMin = 10;
            float yMax = 100;
            float liftHeight = spaceLift.GetElevatorHeight();
            // The extra height grows from 10 to 100 as the elevator rises toward the
            // second-largest zoom distance minus 75, and Lerp clamps past that. E.g. with a span
            // of 1000 and the elevator at 500, yAdditional is 55 and zoomLog is log10(555).
            float yAdditional = Mathf.Lerp(yMin, yMax, liftHeight / (GCamera.zoomDistances[^2] - 75f));
            GCamera.zoomLog = Mathf.Log10(spaceLift.GetElevatorHeight() + yAdditional);
            GCamera.camAngleCurrent = 0;
        }
        else if (animalFollowing == null)
        {
            // Following an animal leaves the zoom alone; otherwise zoom eases to zoom level 1,
            // matching the target set in Play.
            GCamera.zoomLog = Mathf.Lerp(_initalZoomLog, GCamera.zoomLogs[1], time);
        }
        // Leaving animal mode while following an animal also ends the cinematic. coordsWatching is
        // not cleared here, so the handoff below still runs this frame.
        if (Input.GetMouseButton(1) || Input.GetMouseButton(2) || Input.mouseScrollDelta != Vector2.zero || (GScene3D.actionMode != GScene3D.ActionModes.Animal && animalFollowing != null))
        {
            vehicleFollowing = null;
            droneFollowing = null;
            animalFollowing = null;
            Stop();
        }
        if (animalFollowing == null)
        {
            if (droneFollowing != null && followDrones)
            {
                // Once the drone stops giving, the camera moves to its delivery target: the
                // receiving vehicle if there is one, else the receiving hex.
                if (droneFollowing.state != CDrone.State.Giving)
                {
                    if (droneFollowing.giveTo.vehicle != null)
                    {
                        vehicleFollowing = droneFollowing.giveTo.vehicle;
                    }
                    else
                    {
                        coordsWatching = droneFollowing.giveTo.coords;
                    }
                    droneFollowing = null;
                }
            }
            else if (vehicleFollowing != null && followDrones)
            {
                // Switches to the first drone that is giving from the followed vehicle.
                for (int d = 0; d < GDrones.drones.Count; d++)
                {
                    CDrone drone = GDrones.drones[d];
                    if (drone.takeFrom.vehicle == vehicleFollowing && drone.state == CDrone.State.Giving)
                    {
                        droneFollowing = drone;
                        vehicleFollowing = null;
                        break;
                    }
                }
            }
            else if (coordsWatching.Positive)
            {
                // A space lift hex keeps the camera. Other hexes hand off to the first drone
                // giving from them, and clearing coordsWatching ends the space lift checks.
                if (SSingleton<SWorld>.Inst.GetContent(coordsWatching) is not CItem_ContentSpaceLift)
                {
                    for (int d = 0; d < GDrones.drones.Count; d++)
                    {
                        CDrone drone = GDrones.drones[d];
                        if (drone.takeFrom.coords == coordsWatching && drone.state == CDrone.State.Giving)
                        {
                            droneFollowing = drone;
                            coordsWatching = int2.negative;
                            break;
                        }
                    }
                }
            }
        }
        base.Update();
    }
    public override bool IsCameraOverrided()
    {
        return true;
    }
}
