/*
 * Bounded counter stored per hex in a bit section of GHexes.contentData, placed by valueMax and
 * bitOffset; Init must run before any read or write. Increment stops at valueMax and returns true
 * when already full.
 */
using MoonSharp.Interpreter;

using UnityEngine;

[MoonSharpUserData]
public class CItemCounter
{
    public int valueMax;

	public int bitOffset;
    private CBitSection bitSection;

	public void Init()
    {
        bitSection = new CBitSection(valueMax, bitOffset);
	}

    public int GetValue(int2 coords)
    {
        return bitSection.GetSectionData(GHexes.contentData[coords.x, coords.y]);
    }

    public void SetValue(int2 coords, int value)
    {
        bitSection.SetSectionData(ref GHexes.contentData[coords.x, coords.y], value);
    }

    public bool Increment(int2 coords)
    {
        int value = GetValue(coords);
        bool full = (value >= valueMax);
        if (!full)
            bitSection.SetSectionData(ref GHexes.contentData[coords.x, coords.y], value + 1);

        return full;
    }
}
