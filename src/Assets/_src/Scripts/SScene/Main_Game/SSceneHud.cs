/*
 * Runs the in-game HUD. Each frame it refreshes the warnings, date, temperature, population, level
 * progress and a status bar for the hex under the mouse. The controlValue fields hold the
 * last-seen values, so the text is rebuilt only when a tracked value changes. It also handles the
 * save, load, speed, help and enhanced-view hotkeys. The minimap and info toggles are written and
 * read in a fixed order by Save and Load. The speed toggles map onto GSceneHud.speeds, and the
 * previous speed is remembered so the pause control can restore it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;
using UnityEngine.EventSystems;
using System;

public class SSceneHud : SSceneSingleton<SSceneHud>
{
    [System.Serializable]
    public struct StatusBar
    {
        public Image imageBackground;
        public Text textDesc;
    }

    public StatusBar uiStatusBar;
    public Text textPlanetName;
    public Text textLevelNumber, textLevel;
    public Button btLevel;
    public RectMask2D sliderLevel;
    public Text textGlobalInfos, textTemperature, textPopulation, textDate;
    public Toggle[] btsSpeed;
    public Toggle toggleEnhancedView, toggleMinimap, toggleInfos;

    public GameObject nextWarning;
    public Text textNbWarnings;

    controlValue<int> _controlValueDate;
    controlValue<float> _controlValueTemperature;
    controlValue<long> _controlValuePopulation;
    controlValue<int2, int> _controlValueStatusBar;
    controlValue<int> _controlValueWarnings;

    List<string> monthsLoc = new List<string>();

    int _lastSpeedIndex = 1; // We need a speed != 0 at start

    bool _enhancedViewToggled;
    float _lastClicTime;

    /// <summary>
    /// Only Escape is handled: it opens the pause scene and returns true to report the cancel as
    /// consumed. Other cancels return false.
    /// </summary>
    public override bool TryCancel(bool isEscape)
    {
        if (isEscape)
        {
            SScenePause.Inst.Activate();
            GAudio.uiPause.Play(int2.negative);
            return true;
        }
        else return false;
    }

    protected override void OnInit()
    {
    }

    public override void Reset()
    {
        base.Reset();
        // SetIsOnWithoutNotify changes the toggle without firing its value-changed listeners, so
        // no sound or panel change happens here.
        toggleMinimap.SetIsOnWithoutNotify(true);
        toggleInfos.SetIsOnWithoutNotify(false);

        monthsLoc.Clear();
        // The month names are rebuilt here because the date display indexes this list with the
        // 0-based month, while the keys are 1-based.
        for (int i = 0; i < GPlanet.monthsPerYear; i++)
        {
            monthsLoc.Add(SLoc.Get("GlobalInfos_month" + (i + 1)));
        }
    }
    protected override void OnActivate()
    {
        OnPressButtonSpeed(1);
        toggleEnhancedView.isOn = false;

        RefreshPlanetName();
        // The toggle handlers are called directly so the minimap and info panels match the stored
        // toggle states each time the HUD activates.
        OnToggle_Minimap(toggleMinimap.isOn);
        OnToggle_Infos(toggleInfos.isOn);
    }

    void RefreshPlanetName()
    {
        textPlanetName.text = GPlanet.name;
        if (GCreativeMode.creativeOn) textPlanetName.text += "*";
    }

    protected override void OnDeactivate()
    {
    }

    protected override void OnUpdate()
    {
        UpdateSpeedToggles();

        int2 coords = GScene3D.mouseoverCoords;

        // Next warning
        int w = SWarnings.Inst.warnings.Count;
        nextWarning.SetActive(w > 0);
        textNbWarnings.transform.parent.gameObject.SetActive(w > 1);
        // The count badge shows only for two or more warnings, and its text is rewritten only when
        // the count changes.
        if ((w > 1) && _controlValueWarnings.IsChanged(w))
        {
            textNbWarnings.text = w.ToString();
        }

        // Global Infos           
        if (_controlValueDate.IsChanged(SPlanet.Inst.GetDayOfYear()))
        {
            // The date text is rebuilt once per new day of the year, and the day of the month is
            // shown 1-based.
            textDate.text = SLoc.Get("GlobalInfos_date", SPlanet.Inst.GetDayOfMonth() + 1, monthsLoc[SPlanet.Inst.GetMonth()], SPlanet.Inst.GetYear());
        }
        var temperatureAverage = SMisc.Round(SPlanet.Inst.GetTemperatureAveragePlanet(), 1);
        // The detector is fed the value rounded to one decimal, so the text is rebuilt only when
        // the displayed tenth changes.
        if (_controlValueTemperature.IsChanged(temperatureAverage - 1000))
        {
            textTemperature.text = string.Format(SLoc.Get("GlobalInfos_Temperature"), SPlanet.Inst.GetTemperatureAveragePlanet());
        }
        if (_controlValuePopulation.IsChanged(GGame.population))
        {
            textPopulation.text = SMisc.FormatNumberRegional(GGame.population);
        }

        // Level
        if (GGame.level != null)
        {
            // Right padding hides the unreached part of the bar: progress 0.25 on a 400-wide bar
            // gives 300.
            sliderLevel.padding = new Vector4(0, 0, (1f - GGame.level.GetObjectiveProgress()) * sliderLevel.rectTransform.rect.width, 0);
            textLevel.text = GGame.level.GetObjectiveProgress_GeneratedText();
            textLevelNumber.text = GGame.level.levelNumberAsString;
        }

        // Status Bar
        if (_controlValueStatusBar.IsChanged(coords, (int)(GMain.simuPlanetTime / 10)))
        {
            if (coords.Negative)
            {
                uiStatusBar.textDesc.text = "";
            }
            else
            {
                angles a = new angles(GHexes.Pos(coords));

                int v1, v2;

                int tMoy0 = UnityEngine.Mathf.RoundToInt(SPlanet.Inst.GetTemperatureMinMax(coords, out v1, out v2));
                CItem item = SWorld.Inst.GetContentOrGround(GScene3D.mouseoverCoords);
                if (item is CItem_ContentNei)
                {
                    // Neighbour content is resolved to the content at its 7-hex centre, so
                    // hovering any cell of a large building describes the building.
                    item = SWorld.Inst.GetContentOrGround((item as CItem_ContentNei).Get7HexCenter(GScene3D.mouseoverCoords));
                }
                string name = (SWorld.Inst.GetIceValue(coords) >= 0.5f && item is CItem_GroundDirt) ? SLoc.Get("UI_Statusbar_ice").ToUpper() : item.localizedName;
                float value = GHexes.water[coords.x, coords.y];
                // Depth above 0.01 is shown in metres. Lower values fall into ground-water bands,
                // so 0.0005 gives Damp and anything below 0.00001 gives None.
                string water = value > 0.01f ? SLoc.Get("UI_Statusbar_water", value * GWorld.hexSizeInMeter) : SLoc.Get(value >= 0.001f ? "GroundWater_Saturated" : value >= 0.0001f ? "GroundWater_Damp" : value >= 0.00001f ? "GroundWater_Arid" : "GroundWater_None");

                string s = SLoc.Get("UI_Statusbar", a.beta * 57.29578f - 90, a.alpha * 57.29578f, SLoc.Get("UI_Statusbar_alt", (int)(GHexes.altitude[coords.x, coords.y] * GWorld.hexSizeInMeter)), SLoc.Get("UI_Statusbar_temps", tMoy0, "<color=#e0df3fff>", "</color>"), SLoc.Get("UI_Statusbar_temps", v1, "<color=#8acbdfff>", "</color>"), SLoc.Get("UI_Statusbar_temps", v2, "<color=#ff8b9eff>", "</color>"), water, name, "<color=#e0df3fff>", "</color>");

                uiStatusBar.textDesc.text = s;
            }

            // The planet name is refreshed here, so a creative-mode change updates the asterisk at
            // the same pace as the status bar.
            RefreshPlanetName();
        }


        if (GInputs.help.IsKeyDown())
        {
            SSceneHud_Infos.Inst.Toggle();
        }

        // Shortcuts toggle
        if (GInputs.quickSave.IsKeyDown())
        {
            if (GInputs.shift.IsKey())
            {
                // With Shift held, a rename popup opens with the quicksave type name as its
                // default text, and confirming saves to "<planet>_<input>.save".
                SSceneUIOverlay.Inst.popup.Show(
                    SLoc.Get("QUICKSAVE_RENAME"),
                    "CONFIRM",
                    "CANCEL",
                    delegate { SSave.Inst.Save(GPlanet.name + "_" + SSceneUIOverlay.Inst.popup.inputField.text + ".save"); },
                    SSave.SaveType.QuickSave.ToString(),
                    false);
            }
            else
            {
                SSave.Inst.Save(SSave.SaveType.QuickSave);
            }
        }

        // Load
        if (GInputs.quickLoad.IsKeyDown() && SLoad.Inst.CanContinue())
        {
            SLoad.Inst.LoadFromFile();
        }

        // Speed hotkeys
        if (GInputs.pause.IsKeyDown()) OnPressButtonSpeed(0);
        if (GInputs.speed1_v2.IsKeyDown()) OnPressButtonSpeed(1);
        if (GInputs.speed2_v2.IsKeyDown()) OnPressButtonSpeed(2);
        if (GInputs.speed3_v2.IsKeyDown()) OnPressButtonSpeed(3);

        // Enhanced view
        #region ENHANCEDVIEW

        bool e = GInputs.enhancedView.IsKey();
        bool ed = GInputs.enhancedView.IsKeyDown();

        var results = SScenesManager.Inst.GetMouseRaycastResults();

        if (results.Count > 0)
        {
            if (results[0].gameObject.transform.parent == toggleEnhancedView.transform)
            {
                // A mouse press on the enhanced-view toggle counts like the key; the toggle is
                // detected by the parent of the topmost raycast hit.
                e |= Input.GetMouseButton(0);
                ed |= Input.GetMouseButtonDown(0);
            }
        }

        // Hover the toggle and toggle with double click
        if (ed && Time.unscaledTime - _lastClicTime < 0.3f)
        {
            _enhancedViewToggled = true;
        }
        else if (ed)
        {
            _lastClicTime = Time.unscaledTime;
            _enhancedViewToggled = false;
        }
        e |= _enhancedViewToggled;

        toggleEnhancedView.SetIsOnWithoutNotify(e);
        SViewWorld.Inst.OnToggleViewEnhanced(e);

        #endregion

        // Debug
        if (Input.GetKeyDown(KeyCode.T) && Application.isEditor)
        {
            SSceneTech.Inst.ActivateToggle();
        }
    }


    public override void LateUpdateScene()
    {

    }

    public override void Load(CBinaryReader r)
    {
        // Read in the same order Save writes. Assigning isOn, unlike SetIsOnWithoutNotify, raises
        // the value-changed event when the value differs.
        toggleMinimap.isOn = r.ReadBoolean();
        toggleInfos.isOn = r.ReadBoolean();
    }

    public override void Save(CBinaryWriter w)
    {
        w.Write(toggleMinimap.isOn);
        w.Write(toggleInfos.isOn);
    }

    int indexWarning = 0;
    public void OnClickWarning()
    {
        // The index wraps before use, so it stays within range after warnings are removed. The
        // current focus is pushed to camera history before the camera moves.
        indexWarning %= SWarnings.Inst.warnings.Count;
        SHistory.Inst.historyCamera.Add(GCamera.focusCoords);
        SCamera.Inst.MoveCameraTo(SWarnings.Inst.warnings[indexWarning].coords, -1);
        indexWarning++;
    }

    #region Buttons

    public void OnClick_Pause()
    {
        SScenePause.Inst.ActivateToggle();
    }

    public void OnClick_Chart()
    {
        SSceneCharts.Inst.ActivateToggle();
    }

    public void OnClick_Levels()
    {
        SSceneLevels.Inst.ActivateToggle();
    }

    public void OnToggle_Minimap(bool state)
    {
        if (state) GAudio.uiOpen.Play();
        else GAudio.uiBack.Play();

        if (state == true) SSceneHud_Minimap.Inst.Activate();
        else SSceneHud_Minimap.Inst.Deactivate();
    }

    public void OnToggle_Infos(bool state)
    {
        if (state) GAudio.uiOpen.Play();
        else GAudio.uiBack.Play();

        if (state == true) SSceneHud_Infos.Inst.Open();
        else SSceneHud_Infos.Inst.Close();
    }

    #region SPEED

    public void OnToggle_Speed(int index)
    {
        // Only the toggle that turns on acts, so the deselect event of the previous toggle does
        // nothing.
        if (btsSpeed[index].isOn) OnPressButtonSpeed(index);
    }

    void OnPressButtonSpeed(int index)
    {
        if (GGame.isAnimalMode) return;

        float newSpeed = GSceneHud.speeds[index];

        // Pressing the active speed toggles pause. If paused, it restores the remembered speed;
        // otherwise it goes to index 1. Running at speeds[2] and pressing 2 gives speeds[1].
        if (newSpeed == GMain.userGameSpeed) // Toggle pause
        {
            if (newSpeed == 0)
            {
                SetSpeed(_lastSpeedIndex);
            }
            else SetSpeed(1);
        }
        else SetSpeed(index);
    }

    void SetSpeed(int index)
    {
        // Records the index of the current speed before overwriting it, and IndexOf's -1 for a
        // speed outside the table becomes 0. Going from speeds[2] to pause stores 2, so pressing
        // pause again returns to speeds[2].
        _lastSpeedIndex = Mathf.Max(0, Array.IndexOf(GSceneHud.speeds, GMain.userGameSpeed));
        GMain.userGameSpeed = GSceneHud.speeds[index];
    }

    void UpdateSpeedToggles()
    {
        for (int i = 0; i < btsSpeed.Length; i++)
        {
            // Compares against Time.timeScale, so the highlighted toggle follows the applied time
            // scale. The first child's image is hidden on the selected toggle.
            btsSpeed[i].SetIsOnWithoutNotify(GSceneHud.speeds[i] == Time.timeScale);
            btsSpeed[i].transform.GetChild(0).GetComponent<Image>().enabled = !btsSpeed[i].isOn;
        }
    }
    #endregion

    #endregion
}
