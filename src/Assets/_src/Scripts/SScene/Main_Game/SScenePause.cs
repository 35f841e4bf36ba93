/*
 * Pause menu shown during a game. It shows the planet name and offers resume, options, quick save,
 * load, and two quit paths that write a quit save first. Save and quit to menu closes the pause,
 * levels, charts and info screens, lets SLoad quit the game and UI, and then opens the home
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class SScenePause : SSceneSingleton<SScenePause>
{
    public Text textPlanetName;

    protected override void OnActivate()
    {
        base.OnActivate();
        textPlanetName.text = GPlanet.name;
    }

    public override bool TryCancel(bool isEscape = false)
    {
        // the screens opened from the pause menu are closed first
        if (SSceneSingleton<SSceneOptions>.Inst.Active || SSceneSingleton<SSceneChooseLoad>.Inst.Active)
            return false;
        // A cancel that is not Escape is accepted without closing the menu.
        if (isEscape)
            OnClick_Resume();
        return true;
    }

    #region BUTTONS

    public void OnClick_Resume()
    {
        GAudio.uiBack.Play();
        Deactivate();
    }

    public void OnClick_Options()
    {
        SSceneSingleton<SSceneOptions>.Inst.Activate();
    }

    public void OnClick_Save()
    {
        SSave.Inst.Save(SSave.SaveType.QuickSave);
    }

    public void OnClick_Load()
    {
        SSceneSingleton<SSceneChooseLoad>.Inst.Activate();
    }

    public void OnClick_SaveAndQuitToMenu()
    {
        // The save is written before any screen is closed or the game is torn down.
        SSave.Inst.Save(SSave.SaveType.QuitSave);
        Deactivate();
        if (SSceneSingleton<SSceneLevels>.Inst.Active) SSceneSingleton<SSceneLevels>.Inst.Deactivate();
        if (SSceneSingleton<SSceneCharts>.Inst.Active) SSceneSingleton<SSceneCharts>.Inst.Deactivate();
        if (SSceneSingleton<SSceneHud_Infos>.Inst.Active) SSceneSingleton<SSceneHud_Infos>.Inst.Deactivate();
        SSingleton<SLoad>.Inst.QuitGameAndUI();
        SSceneSingleton<SSceneHome>.Inst.Activate();
    }

    public void OnClick_SaveAndQuitGame()
    {
        SSave.Inst.Save(SSave.SaveType.QuitSave);
        Debug.Log("- Quit");
        Application.Quit();
    }

    #endregion
}
