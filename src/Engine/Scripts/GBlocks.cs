using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public static class GBlocks
{
    public     static  CBlock[,]               blocks;
    public     static  int2                    nbBlocks;                            // The number of view blocks per side
    public     static  int2                    blockSizeMax;                        // The maximum side of a block
    public     static  int                     sizeTargetAtEquator = 50;            // Targeted size of blocks
}
