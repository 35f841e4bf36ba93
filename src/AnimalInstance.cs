/*
 * Drives one ground animal on the hex planet. The constructor instantiates the model, attaches a
 * CAnimal that points back to this instance and, for non-negative spawn coordinates, places it
 * facing a random heading. Each Update alternates between Idle and Moving on random timers, walks
 * along a heading built by ComputePositionAndRotation, occasionally plays the sound, and hides the
 * object outside the visible area. The owner polls NeedsToBeDestroyed to drop animals that stay
 * hidden or far away.
 */
using UnityEngine;

public class AnimalInstance
{
    public GameObject gameObject;
    public Animator animator;
    public float speed;
    public CAnimal animal;

    protected int2[] _neis;
    public float notVisibleTimer;
    private float angle;

    protected State state;
    protected float timer;

    protected float soundTimer;

    public enum State
    {
        Moving,
        Idle,
    }

    public AnimalInstance(AnimalInfos animalRef, int2 spawnCoords, int2[] neisBuffer)
    {
        _neis = neisBuffer;
        gameObject = Object.Instantiate(animalRef.model.Asset, Vector3.zero, Quaternion.identity);
        animal = gameObject.AddComponent<CAnimal>();
        animal.infos = animalRef;
        animal.instance = this;
        animator = gameObject.GetComponent<Animator>();

        // Negative spawn coordinates skip placement and leave state, speed and timers at their
        // defaults; Bird passes int2.negative and positions itself through Respawn.
        if (spawnCoords.Positive)
        {
            soundTimer = Random.Range(10f, 20f);
            state = State.Moving;
            speed = Random.Range(animal.infos.speedMin, animal.infos.speedMax);
            gameObject.transform.position = SSingleton<SWorld>.Inst.GetPosAbove(spawnCoords);

            // Test if the animal is in a camera view and try again if it is not at first, to prevent animals from poping in sight
            Vector3 pos = default; Quaternion dir = default;
            // If no attempt lands in view, the fifth random heading is kept anyway.
            for (int i = 0; i < 5; i++)
            {
                angle = Random.Range(0f, 360f);
                (pos, dir) = ComputePositionAndRotation();
                Vector3 forward = pos + dir * Vector3.forward * 2f;
                if (SSingleton<SViewWorld>.Inst.IsPosInCamera(forward))
                    break;
            }
            gameObject.transform.SetPositionAndRotation(pos, dir);
        }
    }

    public virtual void Update()
    {
        if (animal.isControlled)
            return;

        // The sound countdown uses unscaled time, so it keeps running when game time is scaled,
        // while the state timer uses scaled time.
        soundTimer -= Time.unscaledDeltaTime;
        Transform tr = gameObject.transform;
        int2 coords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(tr.position);
        timer -= Time.deltaTime;
        if (timer < 0)
        {
            state = (state == State.Idle) ? State.Moving : State.Idle;
            if (state == State.Idle)
            {
                timer = Random.Range(4f, 5f);
            }
            else
            {
                angle = Random.Range(0f, 360f);
                timer = Random.Range(10f, 15f);
                // Sound is tried only when switching to Moving, so it can wait past its delay
                // until the next switch.
                if (soundTimer <= 0)
                {
                    animal.infos.sound.Play(gameObject.transform.position);
                    soundTimer = Random.Range(animal.infos.soundDelayMin, animal.infos.soundDelayMax);
                }
            }
        }
        animator.SetBool("isWalking", state == State.Moving);
        if (state == State.Moving)
        {
            (Vector3 position, Quaternion rot) = ComputePositionAndRotation();

            // Orientation lerping
            rot = Quaternion.RotateTowards(tr.rotation, rot, animal.infos.rotationSpeed * Time.deltaTime);
            tr.SetPositionAndRotation(position, rot);
        }

        bool visible = SSingleton<SViewArea>.Inst.IsVisible(coords, false);
        gameObject.SetActive(visible);
        
        // Counts consecutive seconds out of view; NeedsToBeDestroyed compares it with 15.
        notVisibleTimer = visible ? 0 : notVisibleTimer + Time.deltaTime;
        
        SDebug.DrawArrow(tr.position, tr.position + tr.forward, notVisibleTimer > 0 ? Color.red : Color.green);
    }

    public virtual bool NeedsToBeDestroyed()
    {
        // Also true when the animal is more than 80 units from the camera focus, whether or not it
        // is visible.
        return notVisibleTimer > 15 || (gameObject.transform.position - GCamera.focusPosition.GetPos()).magnitude > 80;
    }

    public virtual void ResetAt(int2 coords)
    {
        gameObject.transform.position = SSingleton<SWorld>.Inst.GetPosAbove(coords);
        state = State.Moving;
        // With timer at 0, the next Update with a nonzero deltaTime toggles the state and draws a
        // fresh timer.
        timer = 0;
    }

    public (Vector3 position, Quaternion rot) ComputePositionAndRotation()
    {
        Transform tr = gameObject.transform;

        int2 coords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(tr.position);
        // The shared buffer is overwritten on every call; the code reads only its first entry.
        SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis);
        // The base direction points toward the first neighbour, and turning it by the stored angle
        // around the hex normal gives the heading, so a fixed angle gives a stable heading on each
        // hex.
        Vector3 dir = SSingleton<SWorld>.Inst.GetPosAbove(_neis[0]) - SSingleton<SWorld>.Inst.GetPosAbove(coords);

        Vector3 up = GHexes.normal[coords.x, coords.y];
        Vector3 forward = Quaternion.AngleAxis(angle, up) * dir.normalized;

        // Position & grounded lerping
        Vector3 position = tr.position + speed * Time.deltaTime * tr.forward;
        position = SSingleton<SWorld>.Inst.GetPositionOnGround(position, coords, out Vector3 normal);

        // Rotation recalculation
        Quaternion rot = Quaternion.LookRotation(forward.normalized, normal);
        Vector3 newForward = rot * Vector3.forward;
        // The position vector from the planet centre serves as local up: crossing it with the
        // heading and then back makes up orthogonal to forward and close to radial.
        Vector3 newRight = Vector3.Cross(position, newForward).normalized;
        Vector3 newUp = Vector3.Cross(newForward, newRight);
        rot = Quaternion.LookRotation(newForward, newUp);

        return (position, rot);
    }
}
