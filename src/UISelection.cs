/*
 * Each UISelection subclass fills one section of the selection panel. Its Set methods write
 * localized text or game data into the section's widgets and then set active to true.
 * Refresh_ActiveState later copies that flag onto rootGO. The production-stats section is the
 * involved one: Set rebuilds only when the selection changed in the previous frame. It adds up
 * consumption and production rates per item for factories, cities, vehicle lines and finished
 * products. It then writes one row per item through AddStatLine, reusing pooled row objects. Init
 * builds the number format that those rows use.
 */
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Set methods only change the active flag, and rootGO follows it only when Refresh_ActiveState is
/// called.
/// </summary>
[MoonSharpUserData]
public class UISelection
{
    public bool active;
    public GameObject rootGO;

    public void Refresh_ActiveState()
    {
        // Comparing with activeSelf means SetActive is only called when the state actually
        // differs.
        if (active != rootGO.activeSelf) rootGO.SetActive(active);
    }
}

[Serializable]
[MoonSharpUserData]
public class UISelection_Button : UISelection
{
    public Button button;
    public Text buttonText;
    public CTooltipTarget tooltip;

    /// <summary>
    /// A null tooltipID clears the tooltip text rather than looking up a key.
    /// </summary>
    public void Set(string buttonTextID, string tooltipID = null)
    {
        buttonText.text = SLoc.Get(buttonTextID);
        tooltip.text = tooltipID != null ? SLoc.Get(tooltipID) : null;
        active = true;
    }

    
}

[Serializable]
[MoonSharpUserData]
public class UISelection_ButtonToggle : UISelection
{
    public Toggle toggle;
    public Text text;
    public CTooltipTarget tooltip;

    public void Set(string textID, bool state = false, string tooltipID = null)
    {
        // The isOn setter can fire the toggle's change event, unlike SetIsOnWithoutNotify in the
        // subtext variant.
        toggle.isOn = state;
        text.text = SLoc.Get(textID);
        tooltip.text = tooltipID != null ? SLoc.Get(tooltipID) : null;
        active = true;
    }
}

[Serializable]
[MoonSharpUserData]
public class UISelection_ButtonToggleSubtext : UISelection
{
    public Toggle toggle;
    public Text text;
    public Text subText;
    public CTooltipTarget tooltip;
    public Text shortcut;

    public void Set(string textID, string subTextId = null, bool state = false, string tooltipID = null, bool isMultiSelectDifferent = false)
    {
        // Without notify, refreshing the display does not trigger the toggle's listeners.
        toggle.SetIsOnWithoutNotify(state);
        // The child is found by name under the toggle and is shown only when
        // isMultiSelectDifferent is true.
        toggle.transform.Find("MultiSelectDifferent").gameObject.SetActive(isMultiSelectDifferent);
        text.text = SLoc.Get(textID);
        shortcut.text = GInputs.itemAction2.GetShortcutName();
        subText.text = subTextId != null ? SLoc.Get(subTextId) : null;
        tooltip.text = tooltipID != null ? SLoc.Get(tooltipID) : null;
        active = true;
    }
}

[Serializable]
[MoonSharpUserData]
public class UISelection_Input : UISelection
{
    public Text text;
    public InputField input;
    /// <summary>
    /// strDesc is a localization key, while strInput is written into the field as given.
    /// </summary>
    public void Set(string strDesc, string strInput)
    {
        text.text = SLoc.Get(strDesc);
        input.text = strInput;
        active = true;
    }
}

[Serializable]
[MoonSharpUserData]
public class UISelection_BuildMode : UISelection
{
    public Button mirror;
    public Button rotate;
    public void Set()
    {
        active = true;
    }
}

[Serializable]
[MoonSharpUserData]
public class UISelection_Item : UISelection
{
    public CUiItem uiItem;
    public Text shortcut;

    /// <summary>
    /// The shortcut label is shown only when the item button is interactable.
    /// </summary>
    public void Set(CItem item_, bool isInteractable, string text)
    {
        uiItem.button.interactable = isInteractable;
        uiItem.SetItem(item_, -1);
        uiItem.textAdditional.text = text;
        shortcut.gameObject.SetActive(isInteractable);
        shortcut.text = GInputs.itemAction.GetShortcutName();
        active = true;
    }
}

[Serializable]
[MoonSharpUserData]
public class UISelection_ItemList : UISelection
{
    public CUiItemList cUiItemList;

    /// <summary>
    /// Both overloads fill the same list, one from stacks and one from silo data.
    /// </summary>
    public void Set(CStacks stacks)
    {
        cUiItemList.SetItemsFromStacks(stacks);
        active = true;
    }

    public void Set(CItem_ContentSilo itemSilo, SFarms.SiloData siloData)
    {
        cUiItemList.SetItemsFromSiloData(itemSilo, siloData);
        active = true;
    }
}

[Serializable]
[MoonSharpUserData]
public class UISelection_ButtonFollowCamera : UISelection
{
    public Button button;
    public void Set()
    {
        active = true;
    }
}
[Serializable]
[MoonSharpUserData]
public class UISelection_DropdownList : UISelection
{
    public Text title;
    public Dropdown dropdown;

    /// <summary>
    /// The old options are cleared before value is assigned, so value indexes the new list.
    /// </summary>
    public void Set(string textID, List<string> options, int value)
    {
        title.text = SLoc.Get(textID);
        dropdown.ClearOptions();
        dropdown.AddOptions(options);
        dropdown.value = value;
        active = true;
    }
}

[Serializable]
[MoonSharpUserData]
public class UISelection_ProductionStats : UISelection
{
    public Transform parent;
    public CUiStatLine prefabStatLine;
    public Transform background;
    public Transform finishedProductsParent;
    public GameObject finishedProductRef;
    public Color colorTextTitle;
    public Color colorTextItem;

    /// <summary>
    /// Flags per city, merged across all selected hexes: isIn, isOut and isSpecializedLabo choose
    /// which city recipes are summed later in Set.
    /// </summary>
    private Dictionary<CCity, (bool isIn, bool isOut, bool isSpecializedLabo)> cities = new Dictionary<CCity, (bool isIn, bool isOut, bool isSpecializedLabo)>();
    /// <summary>
    /// Rates per item, accumulated as (consumption, production) from factories, extractors and
    /// farms; the next two dictionaries hold the same pairs for one city at a time and for vehicle
    /// lines.
    /// </summary>
    private Dictionary<CItem, (float consumption, float production)> _productionStats = new Dictionary<CItem, (float consumption, float production)>();
    private Dictionary<CItem, (float consumption, float production)> _cityProductionStats = new Dictionary<CItem, (float consumption, float production)>();
    private Dictionary<CItem, (float consumption, float production)> _linesProductionStats = new Dictionary<CItem, (float consumption, float production)>();
    /// <summary>
    /// Factory outputs that do not go into output containers, summed per item.
    /// </summary>
    private Dictionary<CItem, float> _finishedProductsStats = new Dictionary<CItem, float>();
    /// <summary>
    /// Row pools reused across refreshes; they only grow, and unused entries are hidden.
    /// </summary>
    private List<CUiStatLine> statLines = new List<CUiStatLine>();
    private List<GameObject> finishedProducts = new List<GameObject>();

    private System.Globalization.NumberFormatInfo numberFormat;
    /// <summary>
    /// Restored into active on frames when the selection has not changed.
    /// </summary>
    private bool _lastFrameActive;

    /// <summary>
    /// Destroys every child of parent except background and finishedProductsParent.
    /// </summary>
    public void Init()
    {
        for (int i = parent.childCount - 1; i >= 0; --i)
        {
            Transform t = parent.GetChild(i);
            if (t != background && t != finishedProductsParent) GameObject.Destroy(t.gameObject);
        }
        finishedProductRef.SetActive(false);
        // A new CultureInfo is built so its NumberFormat can be edited. With no decimals, space
        // grouping and groups of 3, 12345 prints as "12 345".
        numberFormat = new System.Globalization.CultureInfo(System.Globalization.CultureInfo.CurrentCulture.Name).NumberFormat;
        numberFormat.NumberDecimalDigits = 0;
        numberFormat.NumberGroupSeparator = " ";
        numberFormat.NumberGroupSizes = new int[] { 3 };
    }

    public void Set()
    {
        // When the selection did not change, the previous visibility is kept and nothing is
        // recomputed.
        if (!SSingleton<SSelection>.Inst.hasChangedLastFrame)
        {
            active = _lastFrameActive;
            return;
        }
        // active becomes true again only through DisplayProductionStats, when one of the
        // dictionaries it displays has entries.
        active = false;

        if (parent.TryGetComponent<CTooltipTarget>(out var tooltipTarget))
        {
            tooltipTarget.text = SLoc.Get("UI_Selection_StatTooltip");
        }

        // _cityProductionStats is cleared per city in the display loop instead.
        cities.Clear();
        _productionStats.Clear();
        _linesProductionStats.Clear();
        _finishedProductsStats.Clear();

        // True only when every selected hex holds city content; an empty selection leaves it true.
        bool onlyCitySelected = true;
        for (int i = 0; i < SSingleton<SSelection>.Inst.selection.Count; ++i)
        {
            if (!(SSingleton<SWorld>.Inst.GetContent(SSingleton<SSelection>.Inst.selection[i].coords) is CItem_ContentCity))
            {
                onlyCitySelected = false;
                break;
            }
        }

        // A fresh stamp lets each field hex be counted once in this refresh, even if several
        // selected farms share it.
        int versionCount = ++GWorld.hexesVersionCounter;
        for (int i = 0; i < SSelection.Inst.selection.Count; ++i)
        {
            int2 coords = SSelection.Inst.selection[i].coords;
            CItem_Content cont = SWorld.Inst.GetContent(coords);
            if (cont is CItem_ContentCityInOut)
            {
                CCityInOutData data = (cont as CItem_ContentCityInOut).GetInOutData(coords);
                if (data != null)
                {
                    (bool isIn, bool isOut, bool isSpecializedLabo) = cities.GetValueOrDefault(data.city, (false, false, false));
                    // An out hex sets isOut and any other in/out hex sets isIn, keeping the flags
                    // already set for that city.
                    if ((cont as CItem_ContentCityInOut).isOut) cities[data.city] = (isIn, true, isSpecializedLabo);
                    else cities[data.city] = (true, isOut, isSpecializedLabo);
                }
            }
            else if (cont is CItem_ContentCity && onlyCitySelected)
            {
                int cityID = (cont as CItem_ContentCity).dataCityID.GetValue(coords);
                // A city hex counts only when the whole selection is cities, and it turns on all
                // three flags.
                cities[GGame.cities[cityID]] = (true, true, true);
            }
            else if (cont is CItem_ContentLabo)
            {
                CCity city = (cont as CItem_ContentLabo).GetFirstConnectedCity(coords);
                if (city != null)
                {
                    (bool isIn, bool isOut, bool isSpecializedLabo) = cities.GetValueOrDefault(city, (false, false, false));
                    // A labo marks only its first connected city, and only for specialized-labo
                    // output.
                    cities[city] = (isIn, isOut, true);
                }
            }
            else if (cont is CItem_ContentFactory)
            {
                var factory = cont as CItem_ContentFactory;
                CRecipe recipe = factory.GetRecipe(coords);
                // Rates are 300 divided by recipe duration; with duration 60, an input with nb 2
                // adds 2 × 5 = 10 to consumption.
                float coef = 300 / recipe.duration;
                for (int c = 0; c < recipe.inputs.Count; ++c)
                {
                    var elem = recipe.inputs[c];
                    (float consumption, float production) p = _productionStats.GetValueOrDefault(elem.item, (0, 0));
                    _productionStats[elem.item] = (elem.nb * coef + p.consumption, p.production);
                }
                for (int c = 0; c < recipe.outputs.Count; ++c)
                {
                    var elem = recipe.outputs[c];
                    // Outputs count as production only when the factory fills output containers;
                    // otherwise they go to the finished-products list.
                    if (factory.producesOutputContainers)
                    {
                        (float consumption, float production) p = _productionStats.GetValueOrDefault(elem.item, (0, 0));
                        _productionStats[elem.item] = (p.consumption, elem.nb * coef + p.production);
                    }
                    else
                    {
                        float p = _finishedProductsStats.GetValueOrDefault(elem.item, 0);
                        _finishedProductsStats[elem.item] = elem.nb * coef + p;
                    }
                }
            }
            else if (cont is CItem_ContentExtractor)
            {
                var extrac = cont as CItem_ContentExtractor;
                CItem item = extrac.GetStack(coords, 0).item;
                (float consumption, float production) p = _productionStats.GetValueOrDefault(item, (0, 0));
                // With dataProgress.valueMax 600, the rate is 300 / 60 = 5.
                _productionStats[item] = (p.consumption, 300 / (extrac.dataProgress.valueMax/10f) + p.production);
            }
            else if (cont is CItem_ContentFarm)
            {
                var farm = cont as CItem_ContentFarm;

                SFarms.SiloData data = SSingleton<SFarms>.Inst.GetSiloData(coords);
                int nbFields = 0;
                for (int f = 0; f < data.neiFieldsArea.Count; ++f)
                {
                    var cur = data.neiFieldsArea[f];
                    // A hex counts only if it holds a field and has not been stamped with this
                    // refresh's version.
                    if (GHexes.version[cur.x, cur.y] != versionCount && SSingleton<SWorld>.Inst.GetContent(cur) is CItem_ContentField)
                    {
                        ++nbFields;
                        GHexes.version[cur.x, cur.y] = versionCount;
                    }
                }

                (float consumption, float production) p = _productionStats.GetValueOrDefault(farm.itemIn, (0, 0));
                // Both sides scale with 2 per field; 3 fields with plantingCost 1 add 6 to the
                // consumption of itemIn.
                _productionStats[farm.itemIn] = (nbFields * 2 * farm.plantingCost + p.consumption, p.production);

                p = _productionStats.GetValueOrDefault(farm.itemOut, (0,0));
                _productionStats[farm.itemOut] = (p.consumption, nbFields * 2 * farm.harvestReward + p.production);
            }
            else if (cont is CItem_WayStop)
            {
                CItem_WayStop wayStop = cont as CItem_WayStop;
                // An origin stop counts the line's computed speed as consumption and any other
                // stop counts it as production; lines with no transported item are skipped.
                bool isOrigin = wayStop.IsOrigin(coords);
                CLine line = SSingleton<SWays>.Inst.GetLine(coords);
                if (line != null && line.itemTransported != null)
                {
                    float speedSent = wayStop.GetSpeedComputed(line);
                    (float consumption, float production) p = _linesProductionStats.GetValueOrDefault(line.itemTransported, (0, 0));
                    if (isOrigin) _linesProductionStats[line.itemTransported] = (speedSent + p.consumption, p.production);
                    else _linesProductionStats[line.itemTransported] = (p.consumption, speedSent + p.production);
                }
            }
        }

        // Every pooled row is hidden first, so rows left over from a longer earlier list do not
        // remain visible.
        for (int i = 0; i < statLines.Count; ++i) statLines[i].gameObject.SetActive(false);
        for (int i = 0; i < finishedProducts.Count; ++i) finishedProducts[i].SetActive(false);

        int statLineIndex = 0;
        if(_productionStats.Count > 0)
        {
            // This header sits at index 0, so AddStatLine gives it title colour without title
            // height.
            AddStatLine(null, SLoc.Get("UI_Selection_TitleFactories"), SLoc.Get("UI_Selection_Consumption"), SLoc.Get("UI_Selection_Production"), ref statLineIndex);
            DisplayProductionStats(_productionStats, ref statLineIndex);
        }
        foreach ((CCity city, (bool isIn, bool isOut, bool isSpecLabo)) in cities)
        {
            _cityProductionStats.Clear();
            // The city name row gets title height only when rows already exist above it.
            AddStatLine(null, city.name, SLoc.Get("UI_Selection_ConsumptionCity"), SLoc.Get("UI_Selection_ProductionCity"), ref statLineIndex, statLineIndex > 0);
            if (isIn)
            {
                CCityInOutData data = city.GetInOutData(false);
                for (int c = 0; c < data.recipe.inputs.Count; ++c)
                {
                    var elem = data.recipe.inputs[c];
                    (float consumption, float production) p = _cityProductionStats.GetValueOrDefault(elem.item, (0, 0));
                    // The coefficient is recomputed per input, and each input adds the coefficient
                    // itself, without elem.nb. Oxygen is further scaled by the planet multiplier.
                    float coef = 300 / CCity.GetRecipeDuration(data.recipe, city.population);
                    if(elem.item == GItems.itemO2)
                    {
                        coef *= SSingleton<SPlanet>.Inst.GetO2NeedMultiplier();
                    }
                    _cityProductionStats[elem.item] = (coef + p.consumption, p.production);

                }
            }
            if (isOut)
            {
                CCityInOutData data = city.GetInOutData(true);
                for (int c = 0; c < data.recipe.outputs.Count; ++c)
                {
                    var elem = data.recipe.outputs[c];
                    (float consumption, float production) p = _cityProductionStats.GetValueOrDefault(elem.item, (0, 0));
                    _cityProductionStats[elem.item] = (p.consumption, 300 / CCity.GetRecipeDuration(data.recipe, city.population) + p.production);
                }
            }
            // Specialized output is added only when the city has a specialization. It uses the
            // outputs of the first recipe of the city's first registered labo.
            if (isSpecLabo && city.laboSpecialisationId != -1)
            {
                float localCD = CCity.GetRecipeInDuration(city.population);
                float coef = 300 / localCD;
                List<CRecipe.CRecipeElement> outputs = ((SSingleton<SWorld>.Inst.GetContent(city.registeredLaboCoords.First()) as CItem_ContentLabo).recipes[0].outputs);
                for (int c = 0; c < outputs.Count; ++c)
                {
                    CRecipe.CRecipeElement elem = outputs[c];
                    (float consumption, float production) p = _cityProductionStats.GetValueOrDefault(elem.item, (0, 0));
                    _cityProductionStats[elem.item] = (p.consumption, elem.nb * coef + p.production);
                }
            }
            DisplayProductionStats(_cityProductionStats, ref statLineIndex);
        }
        if(_linesProductionStats.Count > 0)
        {
            AddStatLine(null, SLoc.Get("UI_Selection_TitleVehicles"), SLoc.Get("UI_Selection_ConsumptionVehicles"), SLoc.Get("UI_Selection_ProductionVehicles"), ref statLineIndex, statLineIndex > 0);
            DisplayProductionStats(_linesProductionStats, ref statLineIndex);
        }

        if(_finishedProductsStats.Count > 0)
        {
            // The title row has empty columns; the products themselves are drawn as pooled icon
            // objects, not stat lines.
            AddStatLine(null, SLoc.Get("UI_Selection_TitleFinishedProducts"), "", "", ref statLineIndex, statLineIndex > 0);
            int curProduct = 0;
            foreach ((CItem item, float nbPerDay) in _finishedProductsStats)
            {
                if (curProduct >= finishedProducts.Count) finishedProducts.Add(GameObject.Instantiate(finishedProductRef, finishedProductsParent));
                GameObject current = finishedProducts[curProduct];
                current.transform.Find("Icon").GetComponent<Image>().sprite = item.icon.Asset;
                // The count is floored, so 4.9 shows as "4".
                current.transform.Find("Count").GetComponent<Text>().text = Mathf.FloorToInt(nbPerDay).ToString();
                current.SetActive(true);
                ++curProduct;
            }
            // Moving the container to the last sibling keeps it below stat lines instantiated
            // after it.
            finishedProductsParent.SetSiblingIndex(parent.childCount - 1);
        }

        _lastFrameActive = active;
    }

    private void DisplayProductionStats(Dictionary<CItem, (float consumption, float production)> productionStats, ref int lineIndex)
    {
        // active is OR-ed, so one non-empty dictionary keeps the section visible.
        active |= productionStats.Count > 0;
        foreach ((CItem item, (float consumption, float production)) in productionStats)
        {
            // Consumption is rounded up and production down; 2.1 consumed shows "3", 2.9 produced
            // shows "2".
            AddStatLine(item.icon.Asset, item.localizedName, Mathf.CeilToInt(consumption).ToString("N", numberFormat), Mathf.FloorToInt(production).ToString("N", numberFormat), ref lineIndex);
        }
    }

    /// <summary>
    /// Reuses the pooled line at index, or instantiates one when the pool is short. Title rows are
    /// 25 high and others 20. The first row has no separator and uses title colour. A null icon
    /// hides the icon's container. index is advanced for the next call.
    /// </summary>
    private void AddStatLine(Sprite icon, string title, string text1, string text2, ref int index, bool isTitle = false)
    {
        if (index >= statLines.Count)
            statLines.Add(GameObject.Instantiate(prefabStatLine, parent));
        CUiStatLine line = statLines[index];
        RectTransform tr = line.transform as RectTransform;
        tr.sizeDelta = new Vector2(tr.sizeDelta.x, isTitle ? 25 : 20);
        line.separator.SetActive(index > 0);
        line.icon.transform.parent.gameObject.SetActive(icon != null);
        line.iconName.color = (isTitle || index == 0) ? colorTextTitle : colorTextItem;
        line.icon.sprite = icon;
        line.iconName.text = title;
        line.consumption.text = text1;
        line.production.text = text2;
        line.gameObject.SetActive(true);
        ++index;
    }

}
