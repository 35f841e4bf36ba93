/*
 * Refreshes the terrain tool panel from a CItem_TerrainTool whenever Set is called. Keyboard
 * shortcuts that shift the tool's offset are applied first. Then radius, altitude and mode values
 * go into sliders, toggles and labels without firing their change events, and last the two cost
 * displays are updated.
 */
using System;
using MoonSharp.Interpreter;
using UnityEngine.UI;

[MoonSharpUserData]
[Serializable]
public class UISelection_TerrainTool : UISelection
{
    public ToggleGroup buildMode;
    public ToggleGroup effectMode;

    public Toggle toggleFlatten;
    public Toggle toggleRamp;
    public Toggle toggleSmooth;
    public Slider effectRadius;
    public Slider borderRadius;
    public Slider altitude;
    public UnityEngine.GameObject altitudeDisabled;

    public UnityEngine.UI.Text labelEffectRadiusValue;
    public UnityEngine.UI.Text labelBorderRadiusValue;
    public UnityEngine.UI.Text labelAltitudeValue;

    public CUiItemTerrainToolCost costDynamite;
    public CUiItemTerrainToolCost costPileOfDirt;

    public void Set(CItem_TerrainTool terrainTool)
    {
        active                = true;

        // Apply shortcuts.
        float offsetChange = 0f;
        // While shift is held, each press moves the offset by 0.1 instead of 0.5. Pressing both
        // actions in the same frame cancels to zero.
        bool  altHeld      = GInputs.shift.IsKey();
        if (GInputs.itemAction.IsKeyDown())
        {
            offsetChange -= altHeld ? 0.1f : 0.5f;
        }
        if (GInputs.itemAction2.IsKeyDown())
        {
            offsetChange += altHeld ? 0.1f : 0.5f;
        }
        // Offset shortcuts are ignored in Smooth mode, where altitudeDisabled also covers the
        // altitude slider.
        if (offsetChange != 0f && terrainTool.EffectMode != CItem_TerrainTool.EffectModeType.Smooth)
            terrainTool.ChangeOffsetFromShortcut(offsetChange);

        effectRadius.maxValue            = 10;
        effectRadius.SetValueWithoutNotify(terrainTool.EffectRadius);
        effectRadius.minValue            = 1;
        effectRadius.wholeNumbers        = true;

        borderRadius.maxValue            = 10;
        borderRadius.SetValueWithoutNotify(terrainTool.BorderRadius);
        borderRadius.minValue            = 1;
        borderRadius.wholeNumbers        = true;

        altitude.maxValue                = 20;
        // The slider works in half-unit steps, so upOffset 1.5 shows as 3.
        altitude.SetValueWithoutNotify(terrainTool.upOffset * 2);
        altitude.minValue                = -20;
        altitude.wholeNumbers            = true;

        // The enum value is used as a child index, so each group's toggles must be ordered like
        // the enum.
        buildMode.transform.GetChild((int)terrainTool.BuildMode).GetComponent<Toggle>().SetIsOnWithoutNotify(true);
        // Subtractive with Ramp shows as Smooth, matching toggleRamp being disabled for
        // Subtractive.
        if (terrainTool.BuildMode == CItem_TerrainTool.BuildModeType.Subtractive && terrainTool.EffectMode == CItem_TerrainTool.EffectModeType.Ramp)
            toggleSmooth.GetComponent<Toggle>().SetIsOnWithoutNotify(true);
        else
            effectMode.transform.GetChild((int)terrainTool.EffectMode).GetComponent<Toggle>().SetIsOnWithoutNotify(true);

        toggleRamp.interactable = terrainTool.BuildMode != CItem_TerrainTool.BuildModeType.Subtractive;
        altitudeDisabled.SetActive(terrainTool.IsEffectSmooth());
        labelEffectRadiusValue.text = terrainTool.EffectRadius.ToString();
        labelBorderRadiusValue.text = terrainTool.BorderRadius.ToString();
        // The format puts a sign on nonzero values, so upOffset -0.5 shows "-50" and 0 shows "0".
        labelAltitudeValue.text = $"{(terrainTool.upOffset * 100):+#;-#;0}";

        costDynamite.SetItem(terrainTool.itemDynamite, terrainTool);
        costPileOfDirt.SetItem(terrainTool.itemPileOfDirt, terrainTool);
        // The owned count for pile of dirt is display only.
        costPileOfDirt.buttonNbOwned.interactable = false;
    }
}
