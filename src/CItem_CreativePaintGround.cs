/*
 * Paints itemGround onto every hex within range of the target and refreshes each hex's UVs; any
 * valid hex is a valid target.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_CreativePaintGround : CItem_Content
{
	public CItem_Ground itemGround;

	public int range = 1;

	private List<int2> _neis = new List<int2>();

	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, range, true, null, _neis);
		for (int i = 0; i < _neis.Count; i++)
		{
			int2 @int = _neis[i];
			itemGround.Build(@int, -1, fx: false);
			SSingleton<SViewArea>.Inst.OnChangeHex(@int, SViewArea.FlagsUpdate.UVs);
		}
	}

	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
	{
		if (coords.Positive && GHexes.IsHex(coords))
		{
			return true;
		}
		return false;
	}
}
