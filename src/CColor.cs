/*
 * Holds a color in both gamma and linear space, exposed to Lua through MoonSharp. Constructors
 * take 0–255 ints or 0–1 floats. The linear copy converts red, green and blue, and keeps alpha
 * unchanged.
 */
using System;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public struct CColor
{
    public Color ColorGamma;
    public Color ColorLinear;

    public CColor(Color gamma)
    {
        ColorGamma = gamma;
        ColorLinear = new Color(ToLinear(gamma.r), ToLinear(gamma.g), ToLinear(gamma.b), gamma.a);
    }

    public CColor(int r, int g, int b, int a) : this(new Color(r / 255f, g / 255f, b / 255f, a / 255f))
    {
    }

    public CColor(float r, float g, float b, float a) : this(new Color(r, g, b, a))
    {
    }

    // sRGB transfer function
    private static float ToLinear(float c)
    {
        // Small values use the linear segment; for example, 0.04 becomes about 0.0031.
        return c <= 0.04045f ? c / 12.92f : MathF.Pow((c + 0.055f) / 1.055f, 2.4f);
    }
}
