/*
 * A rate limiter: Check returns true at most once per second of real time, and the very first call
 * returns true.
 */
using UnityEngine;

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
