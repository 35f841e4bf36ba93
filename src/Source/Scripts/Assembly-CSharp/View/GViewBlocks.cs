/*
 * Holds static sizing values for view blocks and ranges of mountain altitude additions and size
 * multipliers. The MoonSharpUserData attribute marks these for MoonSharp Lua scripts.
 */
using MoonSharp.Interpreter;

[MoonSharpUserData]
public static class GViewBlocks

{
    /// <summary>
    /// Holds min/max bounds for an altitude addition and a size multiplier. The constructor copies
    /// its four arguments in the same order.
    /// </summary>
    public class MountainParamsRange
    {
        public float altitudeAdd_Min ;
        public float altitudeAdd_Max ;
        public float sizeMult_Min ;
        public float sizeMult_Max ;

        public MountainParamsRange(float altAdd_Min, float altAdd_Max, float sizeMult_Min_, float sizeMult_Max_)
        {
            altitudeAdd_Min = altAdd_Min;
            altitudeAdd_Max = altAdd_Max;
            sizeMult_Min = sizeMult_Min_;
            sizeMult_Max = sizeMult_Max_;
        }
    }

    public static int2 viewSize ;
    public static int viewSizeYparam = 50; // minimum

    public static int nbTerrainVerticesMaxPerBlock ;
    public static int nbTerrainTrianglesMaxPerBlock ;
    
    public static int blocksBufferCount = 8 ;
    
    public static MountainParamsRange mountainRange_1ext = new MountainParamsRange(0, 0, 1f, 1.2f);
    public static MountainParamsRange mountainRange_1int = new MountainParamsRange(0, 0.3f, 1f, 1.4f);
    public static MountainParamsRange mountainRange_7ext = new MountainParamsRange(0, 0.5f, 1f, 1f);
    public static MountainParamsRange mountainRange_7int = new MountainParamsRange(0, 1, 1f, 2f);

    /// <summary>
    /// The table has eight slots, and slots 0, 4, 6 and 7 are null, so any lookup must check for
    /// null before reading a range.
    /// </summary>
    public static MountainParamsRange[] mountainRangesPerData = {
        null, mountainRange_1ext, mountainRange_1int, mountainRange_7ext, null, mountainRange_7int, null, null
    };
}
