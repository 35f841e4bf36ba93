/*
 * Global game state held in static fields and exposed to Lua. It covers build flags, debug and
 * creative switches, UI hiding flags and the loaded content lists. It also holds the running
 * game's level, cities, landmarks and population counters.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;

[GlobalData]
[MoonSharpUserData]
public static class GGame
{
    // Build
    public static bool isDemo = false;
    public static bool isPGW = false;   // trade-show kiosk build
    public static bool isV1_0 = false;

    // Debug & cheats
    public static bool debugDevMode = false;
    public static bool debugInfos = false;
    /// <summary>
    /// Read live from the creative mode options, so they follow any change to those options.
    /// </summary>
    public static bool AllFree => GCreativeMode.allFree.On;
    public static bool AllUnlocked => GCreativeMode.allUnlocked.On;

    // State
    public static bool isPlaying = false;
    public static bool isAnimalMode = false;
    public static bool hideUI = false;
    public static bool hideUI_includeOverlay = false;
    public static bool hideUI_includeScene3D = false;

    // Content
    public static List<CLevel> levels = new List<CLevel>();
    public static List<CDialog> dialogs = new List<CDialog>();
    public static List<CCharacter> characters = new List<CCharacter>();
    public static List<CInfos> infos = new List<CInfos>();
    public static string[] cityNames =
    {
        "York", "Amsterdam", "Athens", "Berlin", "Cairo", "Dakar", "Delhi", "Dublin", "Hanoi", "Havana",
        "Istanbul", "Kyoto", "Lagos", "Lima", "Lisbon", "London", "Madrid", "Manila", "Montreal", "Moscow",
        "Mumbai", "Nairobi", "Oslo", "Paris", "Prague", "Quito", "Rome", "Santiago", "Seoul", "Shanghai",
        "Sydney", "Tokyo", "Toronto", "Vienna", "Warsaw", "Zurich",
    };

    // Current game
    public static CLevel level;
    /// <summary>
    /// CLandmark loading uses a saved city id as an index into this list.
    /// </summary>
    public static List<CCity> cities = new List<CCity>();
    /// <summary>
    /// CLandmark's constructor scans this list for a free shortcut number.
    /// </summary>
    public static List<CLandmark> landmarks = new List<CLandmark>();
    public static long population;
    public static long statFloodedPop;
    public static long statBombedPop;
}
