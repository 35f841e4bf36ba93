using UnityEngine;
using System.Collections.Generic;
using MoonSharp.Interpreter;

/// <summary>
/// Class storing the loaded values of all the hexes in the WorldMap.
/// It is static : to access one of these fields : GHexes.altitude
/// </summary>
[MoonSharpUserData]
public static class GHexes
{

    #region flag constants
    public enum Flag : uint
    {
        IsHex = 0b1, /// if the hex is a true hex, false if placeholder
        IsHexStandard = 0b10, /// if the hex is a regular hex, false if it's landscaped (and not a mountain)
        IsMountain = 0b100, /// if this hex is a mountain, needs the IsHexStandard to be false
        ModelsChanged = 0b10000, /// If the models matrix must be updated
        WaterChanged = 0b100000, /// If the water models must be updated
        ContainersChanged = 0b1000000, /// If the containers path of this tile must be updated
        WaterUnderChanged = 0b10000000, /// If we should compute water under this tile
        MountainModel0 = 0b100000000, /// Type of mountain (model used) based on mountainLevel
        MountainModel1 = 0b1000000000,
        IsHex6Neighbors= 0b10000000000,   /// Cached data for tiles neighbors optim
		IsHexProtectedByShield= 0b100000000000, //The tile is protected by a domeShield (tmp, recomputed every update)
        WaterProximity1= 0b1000000000000, /// How close a web of tile is to being considered as a lake. Sorted by most accurate to least accurate (i.e. 1 is higher level than 4). 0000 = wet ground, 0001 = dist 4, 0010 = dist 3, 1100 = dist 0 (lake itself)
        WaterProximity2= 0b10000000000000,
        WaterProximity3= 0b100000000000000,
        WaterProximity4= 0b1000000000000000,
        IsContainershipPathClear = 0b10000000000000000, /// Id the tile container path is clear from mountains, slopes and trees
    }
    #endregion


    // Dynamic data per-pixel
    public static Flag[,] flags;
    

    public static Vector3[,] pos;
    public static float[,] altitude;
    public static float[,] altitudePreview;
    public enum TerrainPreviewHexType { Center, InEffectRadius, InBorderRadius, Outside, Border = InBorderRadius }
    public static TerrainPreviewHexType[,] altitudePreviewHexType;
    public static Vector3[,] upVector;
    public static Vector3[,] normal;
    public static float[,] slopeMax;

	public static byte[,] groundId;
	public static ushort[,] groundData;
	public static byte[,] contentId;
	public static uint[,] contentData;
	public static float[,] water;
    public static CStacks[,] stacks;
    public static int[,] version;

    public static float[,] pf_G;
    public static byte[,] pf_ParentDir;


	// Computed value	
	public static float[,] temp;



    // Misc data
    public static Color[,] debug;
    public static uint[] indexesRandom;


    public static float[,] waterflow;

    /// <summary>
    /// List of models used for this tile
    /// </summary>
    public static List<Transform>[,] modelsContent, modelsGround, modelsContainers;
    public static int[,] modelsLoadedCounter;



    #region getters/setter
	#region flags
	/// <summary>
	/// Returns true is the flag targeted is set
	/// Performance intensive function, to use carefully (to optimize if need be, multithreading etc)
	/// </summary>
	public static bool HasFlag (int2 coords, Flag flag) => ((flags[coords.x, coords.y] & flag) != 0);

    public static void SetFlag(int2 coords, Flag flag, bool value)
    {
        if (value) flags[coords.x, coords.y] |= flag;
        else flags[coords.x, coords.y] &= ~flag;
    }

    public static bool IsHex (int2 coords) =>HasFlag(coords, Flag.IsHex);
	public static bool IsMountain(int2 coords) => HasFlag(coords, Flag.IsMountain);
	public static bool IsHexStandard (int2 coords) => HasFlag(coords, Flag.IsHexStandard);

    public static int GetWaterProximity(int2 coords)
    {
        return ((HasFlag(coords, Flag.WaterProximity1) ? 8 : 0) + (HasFlag(coords, Flag.WaterProximity2) ? 4 : 0) + (HasFlag(coords, Flag.WaterProximity3) ? 2 : 0) + (HasFlag(coords, Flag.WaterProximity4) ? 1 : 0));
    }
	public static void SetWaterProximity(int2 coords, int value)
	{
        value = Mathf.Min(value, 15);
        SetFlag(coords, Flag.WaterProximity1, value >= 8);
        SetFlag(coords, Flag.WaterProximity2, (value % 8) >= 4);
        SetFlag(coords, Flag.WaterProximity3, (value % 4) >= 2);
        SetFlag(coords, Flag.WaterProximity4, (value % 2) >= 1);
    }
    
	public static int GetMountainType(int2 coords)
	{
		return ((HasFlag(coords, Flag.MountainModel0) ? 2 : 0) + (HasFlag(coords, Flag.MountainModel1) ? 1 : 0));
	}
	public static void SetMountainType(int2 coords, int value)
	{
		SetFlag(coords, Flag.MountainModel0, (value & 2) != 0);
		SetFlag(coords, Flag.MountainModel1, (value & 1) != 0);
	}
    #endregion

    public static byte ContentId(int2 coords) { return contentId[coords.x, coords.y]; }
	public static uint ContentData(int2 coords) { return contentData[coords.x, coords.y]; }
	public static byte GroundId(int2 coords) { return groundId[coords.x, coords.y]; }
	public static ushort GroundData(int2 coords) { return groundData[coords.x, coords.y]; }
	public static int Version(int2 coords) { return version[coords.x, coords.y]; }

    public static Vector3 UpVector(int2 coords) { return upVector[coords.x, coords.y]; }
    public static Vector3 Pos(int2 coords) { return coords.x >= 0 ? pos[coords.x, coords.y] : Vector3.zero; }

	public static void SetContentId(int2 coords, byte value) { contentId[coords.x, coords.y] = value; }
	public static void SetContentData(int2 coords, uint value) { contentData[coords.x, coords.y] = value; }
	public static void SetGroundId(int2 coords, byte value) { groundId[coords.x, coords.y] = value; }
	public static void SetGroundData(int2 coords, ushort value) { groundData[coords.x, coords.y] = value; }
	public static void SetVersion(int2 coords, int value) { version[coords.x, coords.y] = value; }
    public static void SetUpVector(int2 coords, Vector3 value) { upVector[coords.x, coords.y] = value; }

    #endregion
}
