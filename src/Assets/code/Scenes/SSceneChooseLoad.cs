/*
 * A load-game screen lists planet saves newest first, tracks the save picked through SetFilename,
 * and can load, delete or open the save folder. Activating it rebuilds the list and clears the
 * pick. Play and Delete stay disabled until a file is picked, and closing the screen refreshes the
 * play screen's buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SSceneChooseLoad : SSceneSingleton<SSceneChooseLoad>
{
    //attributes
    public CUiSavePlanetInfos savePrefab;

    //ref
    public RectTransform saveRef;
    public ToggleGroup toggleGroupSavesList;
    public Button      buttonPlay;
    public Button      buttonDelete;

    string _filename;

    protected override void OnActivate()
    {
        Refresh();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        SScenePlay.Inst.UpdateButtons();
        GAudio.uiBack.Play();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Both buttons follow the pick each frame, so they turn off again as soon as Refresh
        // clears it.
        buttonPlay  .interactable = _filename != null;
        buttonDelete.interactable = _filename != null;

        if (GInputs.delete.IsKeyDown() && buttonDelete.interactable) OnDelete();
    }

    public void SetFilename(string f)
    {
        _filename = f;
    }

    //input system
    public override bool TryCancel(bool escape = false)
    {
        // Cancel is always reported as handled, but the screen only closes on escape.
        if (escape) OnCancel();
        return true;
    }

    //callback
    public void OnPlay()
    {
        // A game in progress is saved as a quit save before it is replaced by the loaded file.
        if (GGame.isPlaying) SSave.Inst.Save(SSave.SaveType.QuitSave);
        SLoad.Inst    .LoadFromFile(_filename);
        Deactivate();
        SSceneHome  .Inst.Deactivate();
        SScenePause .Inst.Deactivate();
    }

    public void OnCancel()
    {
        Deactivate();
    }

    public void OnDelete()
    {
        // The delete runs only in the confirm callback, and Refresh then clears the now stale
        // pick.
        SSceneUIOverlay.Inst.popup.Show(SLoc.Get("CHOOSE_LOAD_DELETE"), "COMMON_CONFIRM", "COMMON_CANCEL", (() =>
        {
            SSaveUtils.Inst.Delete(_filename);
            Refresh();
        }));
    }

    public void OnFolder()
    {
        Application.OpenURL("file://" + SSaveUtils.Inst.GetSaveFolder());
    }

    void Refresh()
    {
        //planets
        List<SSaveUtils.Header> headersPlanet = SSaveUtils.Inst.GetPlanetSavesByDate();

        // The list is rebuilt from scratch, with every entry joined to one toggle group so only
        // one save can be picked at a time.
        saveRef.DestroyChildren();
        for (int i = 0; i < headersPlanet.Count; i++)
        {
            CUiSavePlanetInfos ui = Instantiate(savePrefab, saveRef);
            ui.toggle.group = toggleGroupSavesList;
            ui.Refresh(headersPlanet[i]);
        }

        _filename = null;
    }
}
