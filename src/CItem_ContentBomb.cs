/*
 * Bomb content item: building hands the coordinates to SBomb without finalizing, and any positive
 * hex coordinate is buildable.
 */
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentBomb : CItem_Content
{
    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        SSingleton<SBomb>.Inst.BombCoords(coords);
    }

    public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
    {
        return coords.Positive && GHexes.IsHex(coords);
    }
}
