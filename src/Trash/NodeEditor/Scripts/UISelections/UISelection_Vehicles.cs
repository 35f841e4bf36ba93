/*
 * Sets up the vehicle panel. Inverse, refresh and destroy appear only for a line. Both set buttons
 * get the same localized label and their own localized tooltips, and each locate button is tinted
 * when its end is selected.
 */
using System;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.UI;

[MoonSharpUserData]
[Serializable]
public class UISelection_Vehicles : UISelection
{
    public Button btInverse;
    public Button btRefresh;
    public Button btDestroy;

    public Button btSetStart;
    public Button btSetEnd;
    public Text textSetStart;
    public Text textSetEnd;
    public Button btLocateStart;
    public Button btLocateEnd;

    public void Set(bool isLine, string textSetStartEnd_, string tooltipSetStart, string tooltipSetEnd, bool isStartSelected, bool isEndSelected)
    {
        btInverse.gameObject.SetActive(isLine);
        btRefresh.gameObject.SetActive(isLine);
        btDestroy.gameObject.SetActive(isLine);

        // All three string arguments are localization keys, not display text. Both labels use the
        // same key.
        textSetStart.text = SLoc.Get(textSetStartEnd_);
        textSetEnd.text = SLoc.Get(textSetStartEnd_);
        btSetStart.GetComponent<CTooltipTarget>().text = SLoc.Get(tooltipSetStart);
        btSetEnd.GetComponent<CTooltipTarget>().text = SLoc.Get(tooltipSetEnd);

        SetColor(btLocateStart, isStartSelected);
        SetColor(btLocateEnd, isEndSelected);

        active = true;
    }

    /// <summary>
    /// ColorBlock is a struct, so it is copied, edited and assigned back. A selected button uses
    /// its highlighted color as its normal color; otherwise the normal color is white.
    /// </summary>
    void SetColor(Button bt, bool isSelected)
    {
        ColorBlock colors = bt.colors;
        colors.normalColor = isSelected ? colors.highlightedColor : Color.white;
        bt.colors = colors;
    }
}
