/*
 * Shared static data for transport lines: the line list, whose null first entry makes real lines
 * start at index 1, the per-hex way prefab, and the fixed RGBA colours for roads and rails. It is
 * also exposed to MoonSharp scripts.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[GlobalData]
[MoonSharpUserData]
public static class GWays {

    public static List<CLine> lines = new List<CLine>() { null };

    public static GameObject prefabWayRef; // GameObject with MeshFilter + MeshRenderer, one per way hex (set by SWays.Reset)

    public static CColor colorWhite = new CColor(235, 235, 230, 255);
    public static CColor colorRoad = new CColor(70, 70, 75, 255);
    public static CColor colorRoadYellow = new CColor(230, 190, 40, 255);
    public static CColor colorRailMain = new CColor(150, 150, 155, 255);
    public static CColor colorRailSide = new CColor(95, 70, 50, 255);
    public static CColor colorRailUp = new CColor(200, 200, 205, 255);
}
