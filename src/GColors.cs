/*
 * Defines a shared color palette for views, charts and UI as public static CColor fields, each
 * created once when the type initializes. The fields are not readonly, so reassigning one changes
 * the color that every later reader sees. Several names hold identical values, so each use can be
 * retuned separately.
 */
using UnityEngine;

using MoonSharp.Interpreter;

/// <summary>
/// MoonSharpUserData marks this type for MoonSharp Lua scripts, which can then read these fields by
/// name.
/// </summary>
[GlobalData]
[MoonSharpUserData]
public static class GColors
{
    public static CColor colorWhite = new CColor(255, 255, 255, 255);
    public static CColor colorBlack = new CColor(0, 0, 0, 255);
    public static CColor colorOK = new CColor(0, 255, 0, 255);
    public static CColor colorInvalid = new CColor(255, 0, 0, 255);

    public static CColor colorWarning = new CColor(255, 128, 0, 255);

    public static CColor colorCityStable = new CColor(0, 128, 0, 255);
    public static CColor colorNeedShift = new CColor(255, 113, 50, 255);

    /// <summary>
    /// These _Alpha variants end in 160 rather than 255, and colorInvalid_Alpha matches
    /// colorInvalid in every other argument.
    /// </summary>
    public static CColor colorOK_Alpha = new CColor(0, 150, 0, 160);
    public static CColor colorInvalid_Alpha = new CColor(255, 0, 0, 160);

    public static CColor colorNeedShift_Alpha = new CColor(255, 128, 0, 160);

    public static CColor colorOK_ItemOwnedMax = new CColor(0, 240, 0, 255);
    public static CColor colorInvalid_ItemOwnedMax = new CColor(240, 0, 0, 255);

    /// <summary>
    /// colorDestroy, colorInvalidWay, hexInvalid and lineOverInvalid all hold 237, 66, 69, 255.
    /// colorValidWay, hexOver, hexDepotRange_Exterior and lineOver all hold 101, 224, 107, 255.
    /// </summary>
    public static CColor colorDestroy = new CColor(237, 66, 69, 255);

    public static CColor colorInvalidWay = new CColor(237, 66, 69, 255);
    public static CColor colorValidWay = new CColor(101, 224, 107, 255);

    public static CColor hexSelected = new CColor(255, 182, 46, 255);
    public static CColor hexOver = new CColor(101, 224, 107, 255);
    public static CColor hexDepotRange_Exterior = new CColor(101, 224, 107, 255);
    /// <summary>
    /// This has the same first three arguments as hexDepotRange_Exterior, with 50 in place of 255
    /// as the last.
    /// </summary>
    public static CColor hexDepotRange_Interior = new CColor(101, 224, 107, 50);
    public static CColor hexInvalid = new CColor(237, 66, 69, 255);

    public static CColor lineUiSelection = new CColor(255, 210, 0, 255);
    public static CColor lineSelected = new CColor(255, 182, 46, 255);
    public static CColor lineOver = new CColor(101, 224, 107, 255);
    public static CColor lineOverInvalid = new CColor(237, 66, 69, 255);

    public static CColor waterflowRisk = new CColor(0, 0, 255, 255);
    public static CColor waterflowNoRisk = new CColor(255, 255, 255, 255);

    public static CColor colorItemUnassigned = new CColor(150, 150, 150, 255);

    public static CColor inputDuplicatedText = new CColor(255, 128, 0, 255);

    public static CColor highlight = new CColor(216, 11, 248, 255);

    public static CColor colorTextWhite = new CColor(200, 200, 200, 255);
    public static CColor colorTextDark = new CColor(50, 50, 50, 255);

    public static CColor colorChartWaterMax = new CColor(0, 160, 255, 160);
    public static CColor colorChartWaterMin = new CColor(0, 160, 255, 50);
    public static CColor colorChartOxygenMax = new CColor(174, 214, 241, 255);
    public static CColor colorChartOxygenMin = new CColor(174, 214, 241, 80);

    public static CColor colorPopupItemInRange = new CColor(178, 255, 204, 255);
}
