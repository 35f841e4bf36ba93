/*
 * Holds shared mouse state: the cursor's world position, its hex coordinates this frame and last
 * frame, drag thresholds, drag-scroll settings and cursor assets. MoonSharpUserData exposes the
 * class to Lua scripts, while members marked MoonSharpHidden stay out of their reach.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public static class GMouse
{
    [MoonSharpHidden]
    public static Vector3 mouseWorldPos;
    /// <summary>
    /// Both coordinate fields start at int2.negative until a hex is found under the cursor.
    /// </summary>
    [MoonSharpHidden]
    public static int2 mouseWorldCoords = int2.negative;
    [MoonSharpHidden]
    public static int2 mouseWorldCoords_LastFrame = int2.negative;

    public static float dragTrigger_PressDuration = 0.2f; // seconds
    public static float dragTrigger_Distance = 10f; // pixels

    public static float dragSpeedMax = 4f;
    public static bool zoomInCentered = false;
    [MoonSharpHidden]
    public static bool dragScroll = false;

    public static CCursor cursorDefault;
    public static CCursor cursorScroll;
    public static CCursor cursorScrollInvalid;
    public static CCursor cursorBuild;
    public static CCursor cursorBuildAnim;
    public static CCursor cursorBuildInvalid;
    public static CCursor cursorDelete;
    public static CCursor cursorDeleteAnim;
    public static CCursor cursorResizing;
}
