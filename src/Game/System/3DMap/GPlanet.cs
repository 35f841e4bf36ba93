using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

/// <summary>
/// Contains global game data about the generated planet
/// All data stored here is shareable between scenes (kept in memory)
/// </summary>
[GlobalData]
[MoonSharpUserData]
public static class GPlanet
{
	public static string name = null;

    public static float dayDuration = 1; // in seconds
    public static int daysPerYear = 300;
    public static int monthsPerYear = 12;
    public static float temperatureInitialAverage = -57.3f;
    public static float planetInclinationMax = 20;
    public static float tempMinInitial = -100;
    public static float tempDeltaSunshine = 60;
    public static float waterStartTemp = -20;
    public static float waterEndTemp = 10;
    public static double sf6_PressurePerContainer = 1/1500000d; // kg/m3
    public static double nf3_PressurePerContainer = 1/1500000d; // kg/m3
    public static double o2_PressurePerTree = 1/30000d; // kg/m3
    public static float SF6_Power = 45.05f; // only for SF6, when we get +2% atmospheric pressure
    public static float NF3_Power = 25.05f; // only for NF3, when we get 20% increase of greenhouse effect
                                          

    public static float[,] temperatures;
    public static float[] temperaturesMin, temperaturesMax, temperaturesAverage;
    public static List<float> dailySF6 = new(), dailyNF3 = new(), dailyO2 = new(), dailyTemperature = new();


    public static int sf6_NbContainersInAtm = 0;
    public static int nf3_NbContainersInAtm = 0;
    public static double o2_NbTrees = 0;
    public static float temperatureRise = 0;

}
