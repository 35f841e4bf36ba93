/*
 * Sets the tooltip texts of the clockwise and counter-clockwise rotate buttons, then marks this
 * selection panel active.
 */
using System;
using MoonSharp.Interpreter;
using UnityEngine.UI;

[MoonSharpUserData]
[Serializable]
public class UISelection_Rotate : UISelection
{
    public Button buttonClockwise;
    public Button buttonCounterClockwise;

    public CTooltipTarget tooltipClockwise;
    public CTooltipTarget tooltipCounterClockwise;

    public void Set(string tipClockwise, string tipCounterClockwise)
    {
        tooltipClockwise.text = tipClockwise;
        tooltipCounterClockwise.text = tipCounterClockwise;
        active = true;
    }
}
