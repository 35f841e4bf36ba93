/*
 * A three-byte RGB color with sequential field layout. Converting from Color drops alpha and
 * clamps each channel to 0–1, then rounds it: 0.5 gives 128 and 1.2 gives 255.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential)]
public struct Color24
{
    public byte r;
    public byte g;
    public byte b;

    public Color24(byte r_, byte g_, byte b_)
    {
        r = r_;
        g = g_;
        b = b_;
    }

    public static implicit operator Color24(Color c)
    {
        return new Color24(ToByte(c.r), ToByte(c.g), ToByte(c.b));
    }

    private static byte ToByte(float f)
    {
        return (byte)(f <= 0f ? 0 : f >= 1f ? 255 : (int)(f * 255f + 0.5f));
    }
}
