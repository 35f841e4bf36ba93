/*
 * Holds static tuning values and shared arrays for water and clouds, made visible to Lua scripts
 * through MoonSharp's user-data attribute.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public static class GWater
{
    #region tweakable values
    // Init
    public static float waterInGroundInitial = 300_000f;

    // Clouds
    public static float waterDepthMin = 0.01f;
    public static float waterWetDepthMin = 0.0001f;
    public static float rainSpeedMountains = 0.00002f;
    public static float rainSpeedMin = 0.0000002f;
    public static float rainSpeedCloudMult = 0.00001f;
    /// <summary>
    /// cloudsGridSize, cloudsGrid, cloudsNeis and windAngle have no initializer, so the arrays stay
    /// null until assigned; cloudsNeis is indexed by three coordinates.
    /// </summary>
    public static int2 cloudsGridSize;
    public static float[,] cloudsGrid;
    public static int2[,,] cloudsNeis;
    public static float[] windAngle;

    // Content
    public static float groundWaterEvaporationSpeed = 0.00004f;

    // Misc
    public static float waterEvaporationSpeed = 0.000008f;
    public static double waterInGroundEvaporated = 0;
    public static double waterPumped = 0;

    /// <summary>
    /// readonly fixes only the field reference: the eight neisAngle entries, in degrees at
    /// 45-degree steps and not in sorted order, can still be written.
    /// </summary>
    public static readonly float dispersionAngle = 300;
    public static readonly float[] neisAngle =
    {
        -135,
        -90,
        -45,
        -180,
        0,
        135,
        90,
        45,
    };



#endregion
}
