/*
 * Declares every user option as a static instance with its default, then groups them into one
 * array per settings tab. The class is exposed to Lua through the MoonSharp attribute. Several
 * option types are specialised subclasses whose behaviour lives in their own files, as
 * COptionFloat_UiScaling does. The outer array is read by tab position, so its rows track the tab
 * enum.
 */
using MoonSharp.Interpreter;

[GlobalData]
[MoonSharpUserData]
public static class GOptions
{
    //Options descriptions
    public static COptionFloat musicVolume = new COptionFloat() { defaultValue = .7f };
    public static COptionFloat soundVolume = new COptionFloat() { defaultValue = .7f };
    public static COptionFloat_MusicDelay musicDelay = new COptionFloat_MusicDelay() { defaultValue = 0 };
    /// <summary>
    /// No initializer, so its default is whatever the subclass leaves in place.
    /// </summary>
    public static COptionBool_MouseLocked mouseLocked = new COptionBool_MouseLocked();
    public static COptionBool_RunInBackground runInBackground = new COptionBool_RunInBackground() { defaultValue = true };
    public static COptionList_Language language = new COptionList_Language() { defaultValue = null };
    public static COptionBool zoomOutCentered = new COptionBool();
    public static COptionList_ZoomSensitivity zoomSensitivity = new COptionList_ZoomSensitivity() { defaultValue = 2 };
    public static COptionBool autoDestroyDepletedExtractors = new COptionBool();
    public static COptionBool infosAutoOpen = new COptionBool() { defaultValue = true };

    public static COptionList_Resolution resolution_v2 = new COptionList_Resolution();
    public static COptionList_Fullscreen2 fullscreen_v2 = new COptionList_Fullscreen2() {defaultValue = 0 };
    /// <summary>
    /// Default step 3 maps to scale 0.7 + 0.3 = 1.0. COptionFloat_UiScaling.Init replaces this
    /// default when the screen height is above 1200.
    /// </summary>
    public static COptionFloat_UiScaling uiScaling = new COptionFloat_UiScaling() { defaultValue = 3 };
    public static COptionList_vSync vsync = new COptionList_vSync() {defaultValue = 0 };
    public static COptionList_fpsMax fpsMax = new COptionList_fpsMax() { defaultValue = 2 };
    public static COptionList_Antialiasing antialiasing = new COptionList_Antialiasing() { defaultValue = 1 };
    public static COptionBool_Hdr hdr = new COptionBool_Hdr() { defaultValue = true };
    public static COptionList_Shadows shadows = new COptionList_Shadows() { defaultValue = 2 };
    public static COptionBool_ItemsFx itemsFx = new COptionBool_ItemsFx() {defaultValue = true };
    public static COptionBool_ambiantOcclusion ambientOcclusion = new COptionBool_ambiantOcclusion() { defaultValue = true };
    public static COptionBool_depthOfField depthOfField = new COptionBool_depthOfField() { defaultValue = true };
    /// <summary>
    /// The default of 50 lies inside the slider range of 20–200 that this option's UI sets.
    /// </summary>
    public static COption_AnimalViewDistance animalViewDistance = new COption_AnimalViewDistance() { defaultValue = 50 };

    /// <summary>
    /// The Controls position in listOptions is null, so any code that walks the rows must skip
    /// null.
    /// </summary>
    public enum OptionCategory { General, Graphics, Controls }
    //MUST be in the same order than enum Tabs
    public static COption[][] listOptions = new COption[][]
    {
        new COption[]
        {
            soundVolume,
            musicVolume,
            musicDelay,
            mouseLocked,
            runInBackground,
            language,
            zoomOutCentered,
            zoomSensitivity,
            autoDestroyDepletedExtractors,
            infosAutoOpen,
        },
        new COption[]
        {
            resolution_v2,
            fullscreen_v2,
            uiScaling,
            vsync,
            fpsMax,
            antialiasing,
            hdr,
            shadows,
            itemsFx,
            ambientOcclusion,
            depthOfField,
            animalViewDistance
        },
        null
    };
}
