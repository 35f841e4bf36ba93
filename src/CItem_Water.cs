/*
 * Changes water depth when built: it adds quantity to every hex returned within range of the
 * target and clamps at zero, so a negative quantity lowers water. It can be built on any positive
 * hex coordinate.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_Water : CItem_Content
{
	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, this.range, true, null, this._neis);
		for (int i = 0; i < this._neis.Count; i++)
		{
			int2 hex = this._neis[i];
			GHexes.water[hex.x, hex.y] = Mathf.Max(GHexes.water[hex.x, hex.y] + this.quantity, 0f);
		}
	}

	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
	{
		return coords.Positive && GHexes.IsHex(coords);
	}

	public float quantity = 10f;

	public int range = 1;

	private List<int2> _neis = new List<int2>();
}
