/*
 * Shows a line of text, optionally in red, with an optional tooltip, and marks the panel active.
 */
using System;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;

[MoonSharpUserData]
[Serializable]
public class UISelection_TextAdditional : UISelection
{
    public Text                  text;
    public CTooltipTarget        tooltipTarget;

    private Color                colorDefault;

    public void Set(string str, bool inRed = false, string tooltip = null, string tooltipDesc = null)
    {
        text.text = str;

        // The starting text color is captured on the first call so red can be undone later. A
        // default Color means not yet captured.
        if (colorDefault == default)
            colorDefault = text.color;
        text.color = inRed ? Color.red : colorDefault;
        // A null tooltip disables the target and leaves its previous texts in place.
        tooltipTarget.enabled = tooltip != null;
        if (tooltip != null)
        {
            tooltipTarget.text = tooltip;
            tooltipTarget.textDesc = tooltipDesc;
        }

        active = true;
    }
}
