/*
 * Flies a bird around the planet at a set height above the highest nearby terrain, instead of
 * walking from hex to hex like the base class. It is built with negative spawn coordinates, so the
 * first Update calls Respawn, which picks start and target hexes at the edges of the visible area
 * and builds an orbit frame. ComputePosition then advances an angle every frame and eases the
 * transform toward that point on the orbit. A bird hidden for 15 seconds is respawned.
 */
using UnityEngine;

public class Bird : AnimalInstance
{

    private int2 targetCoords = int2.negative;
    private float reapparitionTimer;
    private Quaternion rotationAroundPlanet;
    private float rotationTimer;
    private Vector3 start = Vector3.zero;
    /// <summary>
    /// The finalizer runs on the garbage collector's thread, where Unity objects cannot be
    /// destroyed, so it queues them for Update to destroy on the main thread.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentQueue<Object> pendingDestroy = new System.Collections.Concurrent.ConcurrentQueue<Object>();

    public Bird(AnimalInfos animal, int2[] neisBuffer) : base(animal, int2.negative, neisBuffer) { }

    ~Bird()
    {
        pendingDestroy.Enqueue(gameObject);
    }

    public override void Update()
    {
        Object pending;
        while (pendingDestroy.TryDequeue(out pending))
            Object.Destroy(pending);

        if (animal.isControlled)
            return;

        // If Respawn fails because the view is empty or oxygen is too low, the bird does nothing
        // this frame and retries on the next one.
        if (targetCoords.Negative && !Respawn())
            return;

        soundTimer -= Time.unscaledDeltaTime;
        // Unlike the base class, the sound plays whenever its delay runs out, whatever the state.
        if (soundTimer <= 0)
        {
            animal.infos.sound.Play(gameObject.transform.position);
            soundTimer = Random.Range(animal.infos.soundDelayMin, animal.infos.soundDelayMax);
        }

        timer -= Time.deltaTime;
        if (timer < 0)
        {
            state = (state == State.Idle) ? State.Moving : State.Idle;
            if (state == State.Idle)
            {
                timer = Random.Range(4f, 8f);
            }
            else
            {
                timer = Random.Range(1f, 3f);
            }
        }

        Transform tr = gameObject.transform;
        int2 coords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(tr.position);
        float altit = GetAltitude(coords);

        // The flying animation stays on while idle if the flight height is more than 0.1 above
        // this hex's own altitude.
        animator.SetBool("isFlying", state == State.Moving || altit - 0.1f > GHexes.altitude[coords.x, coords.y]);
        bool visible = SSingleton<SViewArea>.Inst.IsVisible(coords, false);

        ComputePosition(coords, altit);
        gameObject.SetActive(visible);

        if (!visible)
        {
            reapparitionTimer -= Time.deltaTime;
            if (reapparitionTimer < 0)
            {
                Respawn();
            }
        }
        else
        {
            reapparitionTimer = 15;
        }
        SDebug.DrawHexa(coords, Color.magenta);
    }

    /// <summary>
    /// Returns the highest altitude among hexes within range 4, never below 0; for example,
    /// neighbours at 0.5, 1.2 and 0.8 give 1.2.
    /// </summary>
    public float GetAltitude(int2 coords)
    {
        float altit = 0;
        System.Collections.Generic.List<int2> neis = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, 4, true, null);
        for (int i = 0; i < neis.Count; i++)
        {
            if (GHexes.altitude[neis[i].x, neis[i].y] > altit)
                altit = GHexes.altitude[neis[i].x, neis[i].y];
        }
        return altit;
    }

    public void ComputePosition(int2 coords, float altitude, bool lerp = true)
    {
        // The orbit angle grows by speedMax degrees per second and wraps at 360.
        rotationTimer = (rotationTimer + Time.deltaTime * animal.infos.speedMax) % 360;

        Quaternion rot = rotationAroundPlanet * Quaternion.AngleAxis(rotationTimer, start);
        // A point 5 degrees further along the orbit gives the direction of travel.
        Quaternion rot2 = rotationAroundPlanet * Quaternion.AngleAxis(rotationTimer + 5, start);

        // The orbit radius puts the bird 4 units above the given altitude.
        Vector3 startAltit = rot * Vector3.forward * (GWorld.worldRadius + altitude + 4);
        Vector3 fwd = (rot2 * Vector3.forward * (GWorld.worldRadius + altitude + 4) - startAltit).normalized;
        Vector3 up = GHexes.UpVector(coords);
        // The double cross product keeps up perpendicular to the direction of travel while staying
        // on the surface normal's side.
        up = Vector3.Cross(Vector3.Cross(fwd, up), fwd);

        Transform tr = gameObject.transform;
        tr.SetPositionAndRotation(
            Vector3.Lerp(tr.position, startAltit, lerp ? Time.deltaTime : 1),
            Quaternion.LookRotation(fwd, up));
    }

    public bool Respawn()
    {
        RectArea win = SSingleton<SViewArea>.Inst.Rect;
        if (win.width <= 0 || SSingleton<SPlanet>.Inst.GetO2Pressure() < animal.infos.o2Minimum)
            return false;

        // Wraps the right edge of the view around the world width; for example, xMin 250, width 20
        // and size.x 256 give (250 + 19) % 256 = 13.
        int coordsRightXStart = (win.xMin + (win.width - 1)) % GWorld.size.x;
        int coordsLeftXStart = win.xMin % GWorld.size.x;

        // Both Y values are drawn from the right-edge column's YMin/YMax range, and the integer
        // Random.Range excludes the upper bound.
        int coordsLeftYStart = Random.Range(SSingleton<SViewArea>.Inst.YMin[coordsRightXStart], SSingleton<SViewArea>.Inst.YMax[coordsRightXStart]);
        int coordsRightYStart = Random.Range(SSingleton<SViewArea>.Inst.YMin[coordsRightXStart], SSingleton<SViewArea>.Inst.YMax[coordsRightXStart]);


        int2 coordsFrom = new int2(coordsRightXStart, coordsLeftYStart);
        int2 coordsTo = new int2(coordsLeftXStart, coordsRightYStart);

        return Respawn(coordsFrom, coordsTo);
    }

    public bool Respawn(int2 coordsFrom, int2 coordsTo)
    {
        rotationTimer = 0;
        float altit = GetAltitude(coordsFrom);
        Vector3 pFrom = SSingleton<SWorld>.Inst.GetPosAbove(coordsFrom, 0, true);
        Vector3 pTo = SSingleton<SWorld>.Inst.GetPosAbove(coordsTo, 0, true);
        pFrom = pFrom.normalized * (altit + GWorld.worldRadius + 4);
        pTo = pTo.normalized * (altit + GWorld.worldRadius + 4);

        targetCoords = coordsTo;

        Vector3 up = GHexes.UpVector(coordsFrom);
        Vector3 direction = (pTo - pFrom).normalized;
        Vector3 right = Vector3.Cross(up, direction);

        start = pFrom;
        // The orbit frame is built from the surface up at the start hex and the right vector
        // toward the target.
        rotationAroundPlanet = Quaternion.LookRotation(up, right);
        gameObject.transform.position = start;
        reapparitionTimer = 15;
        // Placing the bird without lerping makes it appear directly on its new orbit.
        ComputePosition(coordsFrom, altit, false);

        return true;
    }

    public override void ResetAt(int2 coords)
    {
        // The new target is the hex 10 units ahead of the bird's current facing.
        Respawn(coords, SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(gameObject.transform.position + gameObject.transform.forward * 10));
    }
}
