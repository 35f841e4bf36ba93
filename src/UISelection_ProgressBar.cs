/*
 * Shows a labelled progress bar by masking off the unfilled part of the bar and formatting the
 * remaining duration.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
[MoonSharp.Interpreter.MoonSharpUserData]
public class UISelection_ProgressBar : UISelection
{
    public Text text;
    public RectMask2D slider;
    public Transform bar;

    public void Set(string textID, float value, float durationSeconds)
    {
        // Right padding hides the unfilled share; value 0.25 hides 75% of the width.
        slider.padding = new Vector4(0, 0, (1.0f - Mathf.Clamp01(value)) * slider.rectTransform.rect.width, 0);
        // Durations under one second show "<1"; others are truncated to whole seconds.
        text.text = SLoc.Get(textID, durationSeconds < 1.0f ? "<1" : (object)(int)durationSeconds);
        rootGO.SetActive(true);
        active = true;
    }
}
