/*
 * Holds adjustable static values for how ground, sand, water, water-flow markers and ice are
 * coloured and sized. The MoonSharpUserData attribute marks the class for MoonSharp, so Lua
 * scripts can read and change these values once the type is registered. The fields keep no state
 * beyond their values.
 */
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public static class GView

{
  /// <summary>
  /// The four ascending altitudes line up index for index with the four ground colours below. The
  /// first two colours are identical, so there is no colour change between altitude 0 and altitude
  /// 2.
  /// </summary>
  public static float[] colorsGroundAltitudes = new float[]
    { 0.0f, 2f, 7f, 50f };
  public static CColor[] colorsGround = new CColor[4]
  {
    new CColor((byte) 234, (byte) 159, (byte) 119, (byte) 255), new CColor((byte) 234, (byte) 159, (byte) 119, (byte) 255),
    new CColor((byte) 211, (byte) 113, (byte) 102, (byte) 255), new CColor((byte) 194, (byte) 100, (byte) 92, (byte) 255)
  };
  public static CColor colorSand = new CColor((byte) 255, (byte) 250, (byte) 180, (byte) 100);
  public static float colorGroundVariation = 0.015f;
  public static float waterDeepFoamMin = 0.5f;
  public static float waterDeep = 0.1f;
  public static int waterDisplay_margins = 15;
  public static int waterDisplay_distanceReset = 10;
  public static int waterDisplay_margins2 = 5;
  public static float waterflow_Minimum = 1000f;
  public static float waterflow_yOffset = 0.05f;
  public static float waterflow_Arrows_SizeMin = 0.1f;
  public static float waterflow_Arrows_SizeMax = 0.25f;
  public static float waterflow_Lines_SizeMin = 0.02f;
  public static float waterflow_Lines_SizeMax = 0.06f;
  public static float waterflow_Triangles_Size = 0.15f;
  public static CColor colorWorldWater_GradientStart = new CColor((byte) 2, (byte) 198, (byte) 196, (byte) 255);
  public static CColor colorWorldWater_GradientEnd = new CColor((byte) 5, (byte) 132, (byte) 154, (byte) 255);
  public static float colorWorldWater_GradientDepthStart = 0.1f;
  public static float colorWorldWater_GradientDepthFadeEnd = 2f;

  /// <summary>
  /// The fade starts at a negative depth, half a unit below the zero depth, and ends at depth 1.
  /// </summary>
  public static float colorWorldWater_FadeDepthStart = -0.5f;
  public static float colorWorldWater_FadeDepthEnd = 1f;

  public static CColor colorIce = new CColor(0.95f, 0.95f, 0.95f, 1f);
}
