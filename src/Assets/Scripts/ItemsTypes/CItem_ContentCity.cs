/*
 * City hex content with three per-hex values: city id (4 bits), a 7-hex flag (1 bit) and a labo
 * variant (2 bits). CreateCenter, ExpandCity, UpdateDistrict and UpdateCityID write these values.
 * SetupCityHex builds the hex and decides whether it shows a large 7-hex model; the last entry of
 * GItems.itemsCities forces the flag and clears it on its neighbours. Spawning is handed to
 * SCities with the flag, the labo value and Is7HexPossible. In dev mode, keys held while a city is
 * selected change its population.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public class CItem_ContentCity : CItem_Content
{
    public CItemData dataCityID     = new CItemData(CItemData.BitCount.B4, 15);
    public CItemData data7Hex		= new CItemData(CItemData.BitCount.B1, 1);
    public CItemData dataCityLabo	= new CItemData(CItemData.BitCount.B2, 3);

    /// <summary>
    /// Scratch buffer of seven entries filled by GetNeighborsCoords; its contents hold only until
    /// the next call that refills it.
    /// </summary>
    private int2[] _neis = new int2[7];

    public static readonly string[] statusCity = new string[] { "Selection_City_Detail_Status0", "Selection_City_Detail_Status1", "Selection_City_Detail_Status2" };
    /// <summary>
    /// Status 0 is wrapped in red, status 2 in green, and status 1 gets no colour and no closing
    /// tag. The score is shown as a rounded percentage, so 0.734 gives 73. status must be a valid
    /// index into statusTextList.
    /// </summary>
    public static string GetStatusText(int status, string[] statusTextList, float score)
    {
        string txt = "Selection_City_StatusText";
        string color = status == 0 ? "<color=red>" : status == 2 ? "<color=green>" : null;
        return SLoc.Get(txt, color, SLoc.Get(statusTextList[status]), Mathf.Round(score * 100), status == 1 ? null : "</color>");
    }

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        CCity city = SGame.Inst.GetCity(coords);
        string txtInOut = null;
        string txtOut = null;
        // Detail lines are built only above a population of 3; otherwise both stay null and are
        // passed as null to the format.
        if (city.population > 3)
        {
            CCityInOutData inData = city.GetInOutData(false);
            CCityInOutData outData = city.GetInOutData(true);
            txtInOut = SLoc.Get("Selection_City_Detail_1", GetStatusText(city.GetStatus(), statusCity, city.score), GetStatusText(inData.GetStatus(), CItem_ContentCityInOut.statusInOut, inData.score));
            if (outData.recipe.outputs.Count > 0) // outside system labo
                txtOut = SLoc.Get("Selection_City_Detail_2", GetStatusText(outData.GetStatus(), CItem_ContentCityInOut.statusInOut, outData.score));
        }
        uiSelection.textAdditional.Set(SLoc.Get("Selection_City_Detail", SMisc.FormatNumberRegional((long)city.population), txtInOut, txtOut), false);

        uiSelection.titleText.text = SLoc.Get("Selection_City", city.name);
        // An id of 0 means the city has no specialisation, so no item is shown.
        if (city.laboSpecialisationId > 0)
        {
            uiSelection.item.Set(GItems.items[city.laboSpecialisationId], false, SLoc.Get("CITY_SPECIALIZATION"));
        }
        uiSelection.button.Set("Selection_City_Rename");
    }

    public void CreateCenter(int2 coords, int cityId)
    {
        // Writes the content id directly instead of calling Build, then notifies SItems of the
        // addition.
        GHexes.contentId[coords.x, coords.y] = id;
        dataCityID.SetValue(coords, cityId);

        SItems.Inst.OnChangeContent(this, coords, EModification.added);
    }

    public void UpdateDistrict(int2 coords, int cityId)
    {
        // The labo value is read before SetupCityHex and written back after it, so rebuilding the
        // district keeps its labo variant.
        int laboData = dataCityLabo.GetValue(coords);
        SetupCityHex(coords, cityId);
        dataCityLabo.SetValue(coords, laboData);
    }

    public void UpdateCityID(int2 coords, int cityId)
    {
        dataCityID.SetValue(coords, cityId);
    }

    public void ExpandCity(int2 coords, int cityId)
    {
        SetupCityHex(coords, cityId);
    }

    public void SetupCityHex(int2 coords, int cityId)
    {
        // Index -1 and fx false build the hex without selection context or effects.
        Build(coords, -1, false);
        dataCityID.SetValue(coords, cityId);

        // For the last city item, this hex always takes the 7-hex flag and every hex returned by
        // GetNeighborsCoords is set to 0, so no neighbour keeps its own flag.
        if (this == GItems.itemsCities.Last())
        {
            int nNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis, true);
            data7Hex.SetValue(coords, 1);
            for (int i = 0; i < nNeis; ++i)
                data7Hex.SetValue(_neis[i], 0);

            SViewArea.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Models | SViewArea.FlagsUpdate.Fx | SViewArea.FlagsUpdate.Containers);
        }
        else
        {
            // Otherwise the flag is only set when this hex's seeded model name ends with "_7hexa";
            // it is then 1 or 0 depending on Is7HexPossible.
            int modelId = SMisc.RandomInt(coords.x, coords.y);
            if (models.GetAt(modelId).name.EndsWith("_7hexa"))
            {
                bool hexa = Is7HexPossible(coords);
                data7Hex.SetValue(coords, hexa ? 1 : 0);
                SViewArea.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Models | SViewArea.FlagsUpdate.Fx | SViewArea.FlagsUpdate.Containers);
            }
        }
    }

    /// <summary>
    /// Returns false on the first listed neighbour that is not city content. It also returns false
    /// if minDistrict is 0 or more and the neighbour's district is below it, or if ignore7hex is
    /// false and the neighbour already has the flag. The city comes from GGame.cities indexed by
    /// this hex's city id.
    /// </summary>
    public bool Is7HexPossible(int2 coords, bool ignore7hex = false, int minDistrict = -1)
    {
        int nNeis = SWorld.Inst.GetNeighborsCoords(coords, _neis, true);
        CCity city = GGame.cities[dataCityID.GetValue(coords)];
        for (int i = 0; i < nNeis; ++i)
        {
            if (!(SWorld.Inst.GetContent(_neis[i]) is CItem_ContentCity) || minDistrict >= 0 && city.GetDistrict(_neis[i]) < minDistrict
                || (!ignore7hex && data7Hex.GetValue(_neis[i]) > 0))
                return false;
        }
        return true;
    }

    public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        SCities.Inst.SpawnContentCityModels(parentTr, hexModelsTrs, coords, data7Hex, dataCityLabo.GetValue(coords), Is7HexPossible(coords));
        Update_IfVisible(coords, hexModelsTrs, true);
    }

    /// <summary>
    /// Static, so one hold timer is shared by every city item.
    /// </summary>
    private static float debugAddTimer = 0f;
    public override bool Update_IfSelected(int2 coords, int index)
    {
        CCity city = SGame.Inst.GetCity(coords);
        if (city != null && GGame.debugDevMode)
        {
            bool isKeyCtrl = GInputs.shift.IsKey();
            // Grows while the add or remove key is held and resets to 0 otherwise; holding repeats
            // the step once it passes 0.3 s.
            debugAddTimer = GInputs.debugADD.IsKey() || GInputs.debugREMOVE.IsKey() ? debugAddTimer + Time.deltaTime : 0f;
            // The step is population divided by the raw target hex count, times 50 with shift
            // held: 1200 people and a target of 12 give 100, or 5000.
            double addPop = city.population / city.GetNbHexesTargetRaw() * (isKeyCtrl ? 50 : 1);
            if (GInputs.debugADD.IsKeyDown())
            {
                city.population += addPop;
            }
            else if (GInputs.debugADD.IsKey() && debugAddTimer > 0.3f)
            {
                city.population += addPop;
            }
            else if (GInputs.debugREMOVE.IsKeyDown())
            {
                city.population -= addPop;
            }
            else if (GInputs.debugREMOVE.IsKey() && debugAddTimer > 0.3f)
            {
                city.population -= addPop;
            }
            // Population never goes below 3 after an edit.
            city.population = Math.Max(city.population, 3);
        }
        return base.Update_IfSelected(coords, index);
    }

    public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
    {
        sound?.PlayLooped(coords, 1f, 1);
        base.Update_IfVisible(coords, modelsTrs, updateAtBuild);
    }
}
