/*
 * Fills the recipe selection panel. The item-action shortcut label shows only when the output is a
 * button, and the recipe with its placement goes to uiRecipe.
 */
using System;
using MoonSharp.Interpreter;

[MoonSharpUserData]
[Serializable]
public class UISelection_Recipe : UISelection
{
    public CUiRecipe uiRecipe;
    public UnityEngine.UI.Text shortcut;

    public void Set(CRecipe recipe_, bool isOutputAButton, int2 coords, bool producesOutputContainers = true)
    {
        shortcut.gameObject.SetActive(isOutputAButton);
        shortcut.text = GInputs.itemAction.GetShortcutName(true, 0);
        uiRecipe.SetRecipe(recipe_, isOutputAButton, coords, producesOutputContainers);
        active = true;
    }
}
