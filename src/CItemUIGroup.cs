/*
 * Item bar group exposed to Lua; IsDisplayed shows it when always shown, or when the flag matching
 * an active dev or creative mode is set.
 */
using MoonSharp.Interpreter;

using UnityEngine;

[MoonSharpUserData]
public class CItemUIGroup : CLuaEntity
{

    public CAssetSprite icon;

    public bool showInItemBar;
    public bool showInItemBar_IfDevMode;
    public bool showInItemBar_IfCreative;

    public bool isDebug;
    public CAssetSound soundOnSelect;
    public CAssetSound soundOnBuild;


    public bool IsDisplayed()
    {
        return showInItemBar || (showInItemBar_IfDevMode && GGame.debugDevMode) || (showInItemBar_IfCreative && GCreativeMode.creativeOn);
    }
}
