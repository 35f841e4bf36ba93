/*
 * Global clocks and startup state shared across the game: user speed, separately scaled unit and
 * planet simulation clocks with previous-frame values, real frame time with its delta, and total
 * play time.
 */
using UnityEngine;

[GlobalData]
public static class GMain
{
    public static int initializationProgress;
    public static string initializationText;

    public static float userGameSpeed = 1;

    public static float simuUnitsTime_Scale = 1;
    public static double simuUnitsTime = 0;
    public static double simuUnitsTime_LastFrame = 0;
    public static float simuUnitsDeltaTime;

    public static float simuPlanetTime_Scale = 1;
    public static double simuPlanetTime = 0;
    public static double simuPlanetTime_LastFrame = 0;

    public static double frameRealTime = 0;
    public static double frameRealTime_LastFrame = 0;
    public static float frameRealTime_DeltaTime = 0;

    public static float timePlayed = 0;
}
