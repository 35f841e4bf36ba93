/*
 * Keeps a ring buffer of per-period sums. Update opens a new period each time periodDuration of
 * simulation time has passed. Averages count only completed periods and leave out the current,
 * partial one.
 */
using System;
using UnityEngine;

public class CStats
{
    float[] periods;
    int iPeriod;
    float periodDuration;   // in simulation time (s)

    public CStats(int nbPeriods, float periodDuration_)
    {
        periods = new float[nbPeriods];
        periodDuration = periodDuration_;
    }
    public void NewPeriod()
    {
        iPeriod++;
        // The slot being reused still holds the oldest period's sum, so it is zeroed before new
        // values are added to it.
        periods[iPeriod % periods.Length] = 0f;
    }
    public void AddToPeriod(float value)
    {
        periods[iPeriod % periods.Length] += value;
    }
    public float GetAverageYearly()
    {
        // Multiplies the per-period average by GPlanet.daysPerYear and divides by periodDuration.
        // The -1 sentinel from GetAverage is scaled the same way.
        return GetAverage() * GPlanet.daysPerYear / periodDuration;
    }
    public float GetAverage()
    {
        float sum = 0f;
        // The current slot is excluded, so at most Length − 1 periods count. For example, with
        // Length 4 and iPeriod 2, two periods are read, from slots 1 and 0.
        int nbFilledPeriods = Math.Min(periods.Length - 1, iPeriod);
        for(int i=0; i< nbFilledPeriods; i++)
        {
            int iPeriodIterate = SMisc.Mod(iPeriod - 1 - i, periods.Length);
            sum += periods[iPeriodIterate];
        }
        // Before the first period completes, the result is -1 rather than a division by zero.
        if (nbFilledPeriods <= 0) return -1f; //-1 = not instanciated. Avoid division by 0 to return NaN
        return sum / nbFilledPeriods;
    }
    public string GetDebug()
    {
        string s = "Average: " + GetAverage() + " yearly: " + GetAverageYearly() +" history: ";
        for(int i=0; i < periods.Length; i++)
        {
            s += (i == iPeriod ? "<color=orange>" : "") + periods[i] + (i == iPeriod ? "</color>" : "") + " ";
        }
        return s;
    }
    public void Update()
    {
        if(SMisc.CheckSimuUnitsTime(periodDuration))
        {
            NewPeriod();
        }
    }
}
