/*
 * Shared static map dimensions, rendering slice data, terrain limits and generation settings,
 * exposed to Lua through MoonSharp.
 */
using UnityEngine;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;

/// <summary>
/// Contains global shared data concerning the map
/// </summary>
[MoonSharpUserData]
public static class GWorld
{
	public static float worldRadius;

	#region map size/display
	public static int sizeX = 2048;
	/// <summary>
	/// Height of an equilateral triangle with unit side, about 0.866.
	/// </summary>
	public static readonly float triHeight = Mathf.Sqrt(3) / 2;
	/// <summary>
	/// size.x counts columns and size.y counts rows: SPlanet maps each row to a latitude, and
	/// SBlocks cuts the rows into blocks.
	/// </summary>
	public static int2 size;
	public static int nbHexes;
	public static int nbSlices = 16;
	public static int[] rowsMin;
	public static int[] rowsMax; //for the rendering
	public static float triAlpha;
	public static float triBeta;
	public static int sliceWidth;

	public static int[] sliceLeft, sliceRight;
	public static int[] sliceFull_Width;
	public static int[] sliceFull_Separation;
	#endregion

    #region Gameplay
    public static float altitudeMaxMountain = 30;
    public static float altitudeMaxAbsolute = 50;
    public static float angleMountain = 20;
    public static float angleMountain_TerrainTool = 35;
    public static float smoothing_maxAltitude = 10;
    public static float smoothing_minDelta = 5;
    #endregion
    /// <summary>
    /// SPlanet's temperature modifier multiplies altitude plus water by this value and divides by
    /// 150, so at 100 each altitude unit lowers temperature by about 0.67 degrees.
    /// </summary>
    public static float hexSizeInMeter = 100;

    #region exposed tweaking
    // Generation params
    public static float[] mountainsQuantityRatios = { 0.5f, 0.20f, 0.30f };
    /// <summary>
    /// Paired by index with the three mountainsQuantityRatios above, which sum to 1.0; the largest
    /// height equals altitudeMaxMountain.
    /// </summary>
    public static float[] mountainsHeights = { 4, 15, 30 };

    public static float platesCenterAltMax = 2;
    public static float mountainRatio_Mountain = 0.4f;
    public static float mountainRatio_Transition = 0.3f;

	// Debug
	public static int randomSeed = -1;
	public static int randomSeedUsed = -1;
	public static bool debugGenerationColors = false;
	public static bool debugGenerationCamera = false;
	public static float debugGenerationWaterAlt = 0;

	public static int hexesVersionCounter = 0;
	#endregion
}
