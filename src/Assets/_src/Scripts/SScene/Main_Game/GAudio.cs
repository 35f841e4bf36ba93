/*
 * Static registry of the game's sound assets, exposed to Lua through MoonSharp. It holds one-shot
 * UI and gameplay sounds, looped sounds and the music list. Each field is filled elsewhere and
 * then played through its own object, as in GAudio.uiBack.Play().
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public static class GAudio
{
    // UI
    public static CAssetSound uiOpen;
    public static CAssetSound uiBack;
    public static CAssetSound uiClick;          // any button (CAudio)
    public static CAssetSound uiSelect;
    public static CAssetSound uiUnselect;       // SSounds.PlayUnselectNextFrame
    public static CAssetSound uiPause;
    public static CAssetSound uiTooltip;
    public static CAssetSound uiLandmarkPassby;
    public static CAssetSound uiEnhancedViewOn;
    public static CAssetSound uiEnhancedViewOff;
    public static CAssetSound uiDialogOpen;
    public static CAssetSound uiDialogText;
    public static CAssetSound uiDialogClose;
    public static CAssetSound levelup;
    public static CAssetSound introWoosh;

    // Game
    public static CAssetSound build;
    public static CAssetSound buildError;
    public static CAssetSound destroy;
    public static CAssetSound destroyExplosion;
    public static CAssetSound cableBreak;
    public static CAssetSound missileAppears;
    public static CAssetSound missileExplosionShield;
    public static CAssetSound missileExplosionGround;
    public static CAssetSound spaceliftExplosion;

    // Loops (played while something calls Play each frame)
    public static CAssetSoundLooped sea;
    public static CAssetSoundLooped droneFlight;
    public static CAssetSoundLooped spaceliftBaseExplosion;

    // Musics (SMusics)
    public static List<CAssetMusic> musics = new List<CAssetMusic>();
    /// <summary>
    /// MoonSharpHidden keeps this AudioSource out of reach of Lua scripts, while the rest of the
    /// class stays visible to them.
    /// </summary>
    [MoonSharpHidden] public static AudioSource audioSourceMusic;      // set by SSceneHome
}
