using UnityEngine;

// Throttle for repeated messages: Check() is true at most once per delay (real time). Works as a plain field (no init needed).
public struct CDelayCheck
{
    private const float delay = 1f;
    private float nextTime;

    public bool Check(){
        float now = Time.realtimeSinceStartup;
        if(now < nextTime)
            return false;
        nextTime = now + delay;
        return true;
    }
}
