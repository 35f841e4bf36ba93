/*
 * Packs one small value per hex into GHexes.contentData or a given uint, at a bit offset. Init
 * must run first: it assigns this field's offset and builds the mask, so successive Init calls on
 * one shared offset lay the fields out side by side.
 */
using MoonSharp.Interpreter;

using UnityEngine;

[MoonSharpUserData]
public class CItemData
{
    public int bitOffset;
    public int bitNb;
    public int valueMax;

    private uint _mask;

    public CItemData()
    {
    }
    public enum BitCount { B1 = 1, B2, B3, B4 }
    public CItemData(BitCount bits, int valueMax_) : this((int)bits, valueMax_) { }
    public CItemData(int bitNb_, int valueMax_)
    {
        bitNb = bitNb_;
        valueMax = valueMax_;
    }

    public void Init(ref int bitOffset_)
    {
        bitOffset = bitOffset_;
        bitOffset_ += bitNb;
        int bits = 1;
        // Counts the bits valueMax needs; e.g. 5 (binary 101) gives 3, and 0 or 1 give 1.
        for (int i = valueMax; (i = i >> 1) > 0; bits++);
        if (bits > bitNb)
        {
            Debug.LogError("valueMax too high in " + this + " data (bitnb=" + bitNb + " valuemax=" + valueMax + ")");
        }
        // The mask width follows valueMax, not bitNb; 3 bits give mask 7.
        _mask = (uint)(Mathf.Pow(2, bits) - 1);
    }

    public int GetValue(uint data)
    {
        // The shift binds tighter than &, so the mask is moved to the field's offset before
        // masking.
        return (int)((data & _mask << bitOffset) >> bitOffset);
    }
    public int GetValue(int2 coords)
    {
        // A mask of 0 at offset 0 means Init never ran, since Init always builds a mask of at
        // least one bit.
        if (_mask == 0 && bitOffset == 0)
            Debug.LogError("CBitSection not initialized");

        return (int)((GHexes.contentData[coords.x, coords.y] & _mask << bitOffset) >> bitOffset);
    }

    public void SetValue(ref uint data, int value)
    {
        if (value > valueMax)
        {
            Debug.LogError("ERROR CItemData.SetValue value =" + value + " valuemax =" + valueMax + " datavaluemax=" + (Mathf.Pow(2, bitNb) - 1));
        }

        // Values above valueMax are still written, truncated to the mask's bits.
        value = value << bitOffset;
        uint mask = _mask << bitOffset;
        data = (uint)((data & ~mask) | ((uint)value & mask));
    }

    public void SetValue(int2 coords, int value)
    {
        if (value > valueMax)
        {
            Debug.LogError("ERROR CItemData.SetValue coord=" + coords + " value =" + value + " valuemax =" + valueMax + " datavaluemax=" + (Mathf.Pow(2, bitNb) - 1));
        }

        value = value << bitOffset;
        uint mask = _mask << bitOffset;
        uint old = GHexes.contentData[coords.x, coords.y];
        GHexes.contentData[coords.x, coords.y] = (old & ~mask) | ((uint)value & mask);
    }

    public bool IncrementIFP(int2 coords) // return full
    {
        int value = GetValue(coords);
        bool full = (value >= valueMax);
        if (!full)
            SetValue(coords, value + 1);

        return full;
    }

    /// <summary>
    /// A count of 0 returns false without reading; e.g. value 6, max 7, count 3 stores 7 and
    /// returns true.
    /// </summary>
    public bool IncrementIFP(int2 coords, int count)
    {
        if (count == 0)
            return false;

        int value = GetValue(coords);
        bool full = (value + count > valueMax);
        if (value < valueMax)
            SetValue(coords, Mathf.Min(value + count, valueMax));

        return full;
    }

    public void AddValue(int2 coords, int valueAdded)   // Watch out for overide and overflow
    {
        // Sums below 0 or above valueMax are logged and leave the stored value unchanged.
        int sum = GetValue(coords) + valueAdded;
        if (sum < 0 || sum > valueMax)
        {
            Debug.LogWarning("- Cannot call AddValue(" + coords + ", " + valueAdded + "). item=" + SSingleton<SWorld>.Inst.GetContent(coords) + " value=" + GetValue(coords));
            return;
        }

        SetValue(coords, sum);
    }
}
