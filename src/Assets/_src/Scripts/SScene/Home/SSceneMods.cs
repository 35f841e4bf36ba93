/*
 * Builds one row per installed mod and lets the player reorder, create, upload and delete mods.
 * GMods.mods is the shared list. Dragging, deleting and creating edit that list, and SaveOrder
 * then writes each mod's index to PlayerPrefs. OnModsInfosChanged notifies listeners after a
 * change and whenever the screen closes. Refresh rebuilds the rows on activation, and again when
 * SMods reports a list change while the screen is active.
 */
using System;
using System.IO;
using UnityEngine;

public class SSceneMods : SSceneSingleton<SSceneMods>
{
    public CUiMod modPrefab;
    public RectTransform modsParent;

    public event Action OnModsInfosChanged;

    CUiMod _dragged;

    protected override void OnInit()
    {
        base.OnInit();
        // The handler is added once at init and is never removed. It skips the rebuild while the
        // screen is hidden, because activation refreshes anyway.
        SMods.Inst.OnModListChanged += () => { if (Active) Refresh(); };
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        Refresh();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        _dragged = null;
        OnModsInfosChanged?.Invoke();
    }

    public override bool TryCancel(bool isEscape = false)
    {
        if (isEscape)
            OnClose();
        return true;
    }

    void Refresh()
    {
        // Clears the rows of the previous refresh. One row is then cloned from the template for
        // each mod, in GMods.mods order.
        modsParent.DestroyChildren(modPrefab.transform);
        foreach (CMod mod in GMods.mods)
        {
            CUiMod ui = Instantiate(modPrefab, modsParent);
            ui.gameObject.SetActive(true);
            ui.mod = mod;
            ui.title.text = mod.title;
            ui.textId.text = mod.IsInStore() ? mod.storeInfos.id.ToString() : "";
            ui.textOwnerId.text = mod.IsOwnedByUser() ? SStore.Inst.PlayerId : "";
            ui.OnInit();
        }
    }

    // Order of the mods = order of loading, kept in PlayerPrefs "order"+path (read by SMods)
    void SaveOrder()
    {
        for (int i = 0; i < GMods.mods.Count; i++)
            PlayerPrefs.SetInt("order" + GMods.mods[i].path, i);
        PlayerPrefs.Save();
    }

    public void OnUpdateItemClick(CMod mod)
    {
        SSceneUIOverlay.Inst.popup.Show(SLoc.Get("MODS_UPLOAD"), "COMMON_CONFIRM", "COMMON_CANCEL", () =>
        {
            SStore.Inst.UploadMod(mod, SSceneUIOverlay.Inst.popup.inputField.text);
        }, "", false);
    }

    public void DeleteMod(CMod mod)
    {
        Debug.Log("- Delete mod " + mod.path);
        if (mod.IsInStore())
            SStore.Inst.DeleteModOnStore(mod);
        else if (Directory.Exists(mod.path))
            Directory.Delete(mod.path, true);

        // Both PlayerPrefs keys of the mod are removed. The order of the remaining mods is then
        // rewritten, so the indices stay consecutive.
        PlayerPrefs.DeleteKey(mod.path);
        PlayerPrefs.DeleteKey("order" + mod.path);
        GMods.mods.Remove(mod);
        SaveOrder();
        Refresh();
        OnModsInfosChanged?.Invoke();
    }

    public void OnModDrag(CUiMod ui, bool isStart)
    {
        if (isStart)
        {
            _dragged = ui;
            return;
        }
        // The order is saved only when the drag ends, not on each row swap during the drag.
        _dragged = null;
        SaveOrder();
        OnModsInfosChanged?.Invoke();
    }

    // While dragging, the dragged row takes the place of the row under the mouse
    public void OnModMouseEnter(CUiMod ui)
    {
        if (_dragged == null || ui == _dragged)
            return;
        GMods.mods.Remove(_dragged.mod);
        // The dragged mod is removed first, which shifts later indices down. For example, with
        // A,B,C,D, dragging B (sibling 1) onto D (sibling 3) inserts B at IndexOf(D)+1 = 3, giving
        // A,C,D,B. Dragging D onto B inserts D at 1, giving A,D,B,C.
        GMods.mods.Insert(GMods.mods.IndexOf(ui.mod) + (_dragged.transform.GetSiblingIndex() < ui.transform.GetSiblingIndex() ? 1 : 0), _dragged.mod);
        _dragged.transform.SetSiblingIndex(ui.transform.GetSiblingIndex());
    }

    #region BUTTONS

    public void OnClick_NewMod()
    {
        SSceneUIOverlay.Inst.popup.Show(SLoc.Get("MODS_NEW"), "COMMON_CONFIRM", "COMMON_CANCEL", () =>
        {
            OnCreateMod(SSceneUIOverlay.Inst.popup.inputField.text);
        }, "", false);
    }

    public void OnCreateMod(string title)
    {
        // Splitting on invalid file-name characters and joining the pieces removes those
        // characters: "My:Mod?" becomes "MyMod". Null becomes empty, and an empty or blank result
        // creates nothing.
        title = string.Concat((title ?? "").Split(Path.GetInvalidFileNameChars())).Trim();
        if (title.Length == 0)
            return;
        // The order is saved and listeners are told only when SMods reports that the mod was
        // created.
        if (SMods.Inst.TryCreateNewMod(title))
        {
            SaveOrder();
            OnModsInfosChanged?.Invoke();
        }
    }

    public void OnClose()
    {
        GAudio.uiBack.Play();
        Deactivate();
    }

    #endregion
}
