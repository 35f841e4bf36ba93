/*
 * Marks a hex that sits next to a 7Hex building. At build time it stores which neighbour holds the
 * 7Hex content, and later calls re-read the neighbour list to find that center again. Destroying
 * this hex also destroys the center, and a tick that finds no center removes this hex.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentNei : CItem_Content // works only on 7Hex transforms
{
	public CItemData dataNei = new CItemData(3, 7);
	
	private int2[] _neis = new int2[7];
	
	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		base.Build(coords, indexInSelection, fx);
		// The value stored is the neighbour's index in _neis, not its coordinates, so
		// Get7HexCenter only works if GetNeighborsCoords returns neighbours in the same order for
		// the same coords.
		int neisCount = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
		for(int i=0; i<neisCount; i++)
		{
			var content = SSingleton<SWorld>.Inst.GetContent(_neis[i]);
			if(content?.is7Hex == true)
			{
				// The first 7Hex neighbour found wins. If none is found, the stored value is left
				// as it was.
				dataNei.SetValue(coords, i);
				break;
			}
		}
	}
	
	public int2 Get7HexCenter(int2 coords)
	{
		SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
		return _neis[dataNei.GetValue(coords)];
	}
	
	public override void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
	{	
		int2 centerCoords = Get7HexCenter(coords);
		var center = SSingleton<SWorld>.Inst.GetContent(centerCoords);
		if(center!=null && center.preventDestroy == false)
			center.Destroy(centerCoords, dumpContainers, fx);
		
		base.Destroy(coords, dumpContainers, fx);
	}
	
	public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
	{
		return base.IsBuildable(coords, simulateShift, isRecursiveCall);
	}
	
	public override void Update01s(int2 coords)
	{
		int2 centerCoords = Get7HexCenter(coords);
		
		var centerContent = SSingleton<SWorld>.Inst.GetContent(centerCoords);
		if(centerContent == null)
		{
			Debug.LogError($"CItem_ContentNei at {coords} missing center hex {centerCoords}");
			base.Destroy(coords);
		}
		
		base.Update01s(coords);
	}
}
