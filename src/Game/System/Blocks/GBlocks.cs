using UnityEngine;

/// <summary>
/// Class storing the blocks grouping the hexes of the WorldMap.
/// It is static : to access one of these fields : GBlocks.blocks
/// </summary>
public static class GBlocks
{
	public static CBlock[,] blocks = new CBlock[0, 0];

	public static int2 nbBlocks = int2.zero;
	public static int2 blockSizeMax = int2.zero;
	public static float sizeTargetAtEquator = 6500;
}
