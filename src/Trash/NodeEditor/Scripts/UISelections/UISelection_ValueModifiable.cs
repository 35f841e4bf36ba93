/*
 * Sets the label and icon of a value row and marks it active. The add button's tooltip is
 * localized from the UI_Selection_Line_AddDesc key with max as its argument.
 */
using System;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;

[MoonSharpUserData]
[Serializable]
public class UISelection_ValueModifiable : UISelection
{
    public Image                  icon;
    public Text                   text;
    public Button                 buttonRemove;
    public Button                 buttonAdd;
    public CTooltipTarget         tooltipButtonAdd;

    public void Set(string text_, Sprite icon_, int max)
    {
        text.text                           = text_;
        active                              = true;
        icon.sprite                         = icon_;
        tooltipButtonAdd.text               = SLoc.Get("UI_Selection_Line_AddDesc", max);
    }
}
