/*
 * Supply centre (isOut false) or output (isOut true) attached to an adjacent city hex, using that
 * city's in/out data. Update01s registers the hex with that data, syncs the recipe index and
 * advances a progress counter stored in tenths. ProcessCityRecipeIFP moves one unit into or out of
 * a stack and restarts the progress. A per-hex secondary-supply flag adds an alternate model on
 * input centres and drives a toggle button. The visible badge panel is tinted with the city's
 * status colour.
 */
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using UnityEngine;
using static UnityEngine.Object;
using UnityEngine.Events;

[MoonSharpUserData]
public class CItem_ContentCityInOut : CItem_ContentFactory
{
    public CItemData dataSecondarySupply    = new CItemData(CItemData.BitCount.B1, 1);

    /// <summary>
    /// Static scratch buffer, shared by every instance and refilled on each lookup.
    /// </summary>
    private static int2[] _neis = new int2[7];

    public bool                                 isOut;
    public static readonly string[]             statusInOut = new string[] { "Selection_CityInOut_Supply0", "Selection_CityInOut_Supply1", "Selection_CityInOut_Supply2" };
    
    /// <summary>
    /// Uses the first neighbour whose content is a city and ignores any later ones. Returns null
    /// when no neighbour is a city or when the city lookup returns null.
    /// </summary>
    public CCityInOutData GetInOutData(int2 coords, bool registerInCity = false)
    {
        int neisNb = SWorld.Inst.GetNeighborsCoords(coords, _neis, true);
        for (int i = 0; i < neisNb; ++i)
        {
            int2 neisCoords = _neis[i];
            if (SWorld.Inst.GetContent(neisCoords) is CItem_ContentCity)
            {
                CCityInOutData data = SGame.Inst.GetCity(neisCoords)?.GetInOutData(isOut);
                if (registerInCity)
                    data?.RegisterCityInOut(coords);
                return data;
            }
        }
        return null;
    }

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        // Compares each pair of consecutive selected hexes; any difference marks the selection as
        // mixed. With zero or one selected hex it stays true.
        bool isSameModeSelected = true;
        for (int i = 1; i < SSelection.Inst.selection.Count; ++i)
        {
            int2 lastCoords = SSelection.Inst.selection[i - 1].coords;
            int2 coord2 = SSelection.Inst.selection[i].coords;
            int data1 = dataSecondarySupply.GetValue(lastCoords);
            if (dataSecondarySupply.GetValue(coord2) != data1)
                isSameModeSelected = false;
        }

        CCityInOutData cityIn = GetInOutData(coords);
        CRecipe recipe = GetRecipe(coords);
        // A recipe is shown only with a recipe, a connected city, and at least one input or
        // output.
        bool reciped = recipe != null && cityIn != null && recipe.inputs.Count + recipe.outputs.Count > 0;
        if (reciped)
        {
            float roundDur = CCity.GetRecipeDuration(recipe, cityIn.city.population);
            uiSelection.uiRecipeNew.Set(recipe, false, coords, true);
            // Each slot's value is the fraction of true results: 3 true out of 4 gives 0.75, which
            // marks the slot red. An empty result list gives 0/0, which is NaN, and NaN < 1 is
            // false.
            for (int i = 0; i < (isOut ? recipe.outputs : recipe.inputs).Count; ++i)
            {
                float count = 0f;
                int countMax = cityIn.elementsResults[i].Count;
                for (int j = 0; j < countMax; ++j)
                    count += cityIn.elementsResults[i].ElementAt(j) ? 1f : 0f;
                count /= countMax;
                uiSelection.uiRecipeNew.uiRecipe.SetIsRed(isOut, i, count < 1f);
                if (isOut)
                    uiSelection.uiRecipeNew.uiRecipe.SetIsFull(isOut, i, count < 1f);
            }
            // Progress is kept in tenths of a second, so a stored 25 means 2.5 and is divided by
            // the round duration.
            float y = dataProgress.GetValue(coords) / 10f;
            uiSelection.progress.Set("UI_Selection_Progress", y / roundDur, roundDur);
        }
        string txt = !reciped ? " - " : CItem_ContentCity.GetStatusText(cityIn.GetStatus(), statusInOut, cityIn.score);
        // The O2 line appears only when the multiplier is not 1; a multiplier of 0.8 shows a
        // reduction of 20.
        string o2 = SPlanet.Inst.GetO2NeedMultiplier() == 1f ? null : SLoc.Get("Selection_City_O2Reduction", Mathf.Round(100f - 100f * SPlanet.Inst.GetO2NeedMultiplier()));
        uiSelection.textAdditional.Set(SLoc.Get(isOut ? "Selection_CityOut_Detail" : "Selection_CityIn_Detail", cityIn == null ? " - " : cityIn.city.name, !reciped ? "-" : txt, o2), false);
        // The toggle shows on only for a uniform selection whose flag is non-zero; a mixed
        // selection is passed as the last argument.
        bool isActivateSupplyChain = isSameModeSelected && dataSecondarySupply.GetValue(coords) != 0;
        if (!isOut)
            uiSelection.buttonToggleSubtext.Set("UI_Selection_BackupSupply", "UI_Selection_BackupSupply_Center_Subtext", isActivateSupplyChain, "UI_Selection_BackupSupply_Center_Tooltip", !isSameModeSelected);
    }

    public override void Update01s(int2 coords)
    {
        // Passing true registers this hex with the city data on every tick.
        CCityInOutData cityIn = GetInOutData(coords, true);
        if (cityIn == null)
            SWarnings.Inst.ShowWarning("Warning_SupplyCenterDisconnected", coords, 0.2f, 0.8f);

        // A disconnected centre falls back to recipe index 0.
        int index = cityIn != null ? cityIn.recipeIndex : 0;
        ChangeRecipeIFN(coords, index);
        int prog = dataProgress.GetValue(coords);
        // Progress resets once it exceeds ten times the duration in seconds. Otherwise it only
        // counts up after ProcessCityRecipeIFP has started it at 1, so 0 stays idle.
        if (cityIn != null && cityIn.recipe != null && prog > 10f * CCity.GetRecipeDuration(cityIn.recipe, cityIn.city.population))
            dataProgress.SetValue(coords, 0);
        else if (prog > 0)
            dataProgress.IncrementIFP(coords);
    }
    
    public bool ProcessCityRecipeIFP(int2 coords, bool isOut, int elementI)
    {
        // An output adds one unit and an input removes one; the AddIFP result decides whether a
        // new round starts.
        bool sendWorker = GetStacks(coords).GetStack(isOut, elementI).AddIFP(isOut ? 1 : -1);
        if (sendWorker)
        {
            dataProgress.SetValue(coords, 1);
            SViewArea.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Containers);
        }
        return sendWorker;
    }

    public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
    {   
        base.Update_IfVisible(coords, modelsTrs, updateAtBuild);

        CCityInOutData inOutData = GetInOutData(coords);
        for (int i = 0; i < modelsTrs.Count; ++i)
        {
            modelsTrs[i].TryGetComponent(out CBadgeSetup localized); // (yes it redoes getcomponents, I'm lazy)
            MeshRenderer panel = localized?.cityPanel;
            if (panel != null)
            {
                // With no connected city the panel uses the invalid colour; the emission is 1.5
                // times the base colour.
                Color color = inOutData != null ? inOutData.city.GetStatusColors(inOutData.GetStatus()).ColorGamma : GColors.colorInvalid.ColorGamma;
                Color colorDebug = color * 1.5f;
                panel.material.color = color;
                panel.material.EnableKeyword("_EMISSION");
                panel.material.SetColor("_EmissionColor", colorDebug);
            }
        }
    }

    public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        // Only input centres with the flag set and alternate models get the extra model at index
        // 0, added before the base models.
        if (!isOut && dataSecondarySupply.GetValue(coords) > 0 && modelsAlt != null)
        {
            CTransform hexTr = SWorld.Inst.GetHexTransform(coords);
            Transform  tr    = Instantiate(modelsAlt.GetAt(0), hexTr.pos, hexTr.rot, parentTr).transform;
            hexModelsTrs.Add(tr);
        }
        base.SpawnContentModels(parentTr, hexModelsTrs, coords);
    }

    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        base.Build(coords, indexInSelection, fx);
        // When duplicating or dragging, the flag is copied from the data of the matching selection
        // entry; index -1 skips this.
        if (GScene3D.actionMode == GScene3D.ActionModes.Duplicate || GScene3D.actionMode == GScene3D.ActionModes.Drag)
        {
            if (indexInSelection != -1)
                dataSecondarySupply.SetValue(coords, dataSecondarySupply.GetValue(SSelection.Inst.selection[indexInSelection].data));
        }
    }

    public override bool Update_IfSelected(int2 coords, int indexInSelection)
    {
        // With one hex selected, releasing itemAction2 flips the flag through the toggle's event,
        // passing true when the flag is not 1.
        if (SSelection.Inst.selection.Count == 1 && GInputs.itemAction2.IsKeyUp())
            SSceneSingleton<SSceneHud_Selection>.Inst.uiSelection.buttonToggleSubtext.toggle.onValueChanged.Invoke(dataSecondarySupply.GetValue(coords) != 1);
        return base.Update_IfSelected(coords, indexInSelection);
    }
}
