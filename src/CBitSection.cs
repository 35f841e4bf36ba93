/// <summary>
/// Packs a small integer field into a uint. The mask is just wide enough for valueMax: valueMax 5
/// gives 3 bits and mask 7. SetSectionData replaces only those bits at bitOffset and truncates
/// larger values.
/// </summary>
public class CBitSection
{
    private readonly int bitOffset;
    private readonly uint mask;

    public CBitSection(int valueMax, int bitOffset_)
    {
        int bits = 1;
        while ((valueMax >>= 1) > 0)
            bits++;
        mask = (1u << bits) - 1;
        bitOffset = bitOffset_;
    }

    public int GetSectionData(uint data)
    {
        return (int)((data >> bitOffset) & mask);
    }

    public void SetSectionData(ref uint data, int value)
    {
        data = (data & ~(mask << bitOffset)) | (((uint)value & mask) << bitOffset);
    }
}
