/*
 * Drives the build bar: a row of group toggles and, under the selected group, a panel of item
 * toggles, plus delete and undo controls. Reset builds the group elements from one template;
 * RefreshItemsUI_ then rebuilds the item elements from a reused pool each time the selection,
 * unlock state or debug flags change. The current group and item live in
 * GSceneHud.groupInBarSelected and GSceneHud.itemInBarSelected, which the toggle callbacks set and
 * other code reads. OnUpdate handles keyboard shortcuts and keeps counters and the undo button
 * current each frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SSceneHud_ItemsBars : SSceneSingleton<SSceneHud_ItemsBars>
{
    /////////////////////////////////////////////////////////////////////
    // Event system methods
    /////////////////////////////////////////////////////////////////////
    public override bool TryCancel(bool isEscape)
    {
        bool found = false;

        // Stop selecting any item
        if (toggleDelete.isOn)
        {
            toggleDelete.isOn = false;
            found = true;
        }
        else if (GSceneHud.itemInBarSelected != null)
        {
            // An item whose own TryCancel returns true has consumed the cancel itself, so it stays
            // selected and the bar is left as is.
            if(GSceneHud.itemInBarSelected.TryCancel() == false)
            {
                UnselectItemBar();
                RefreshItemsUI_();
            }

            found = true;
        }
        else if (GSceneHud.groupInBarSelected != null)
        {
            UnselectGroupsBar();
            RefreshItemsUI_();

            found = true;
        }

        return found;
    }

    public void RefreshItemUI()
    {
        RefreshItemsUI_();
    }

    public void UnselectItemAndDeleteButtonIFN()
    {
        UnselectItemBar();
        toggleDelete.isOn = false;
    }

    public bool IsDeleteOn()
    {
        return toggleDelete.isOn;
    }

    public CItem_Content GetMouseoverDeletableContent(bool shiftForced = false)
    {
        return GetDeletableContent(GScene3D.mouseoverCoords, shiftForced);
    }

    public CItem_Content GetDeletableContent(int2 coords, bool shiftForced = false)
    {
        // Content on a tile whose line still has vehicles is deletable only while shift is held or
        // shiftForced is passed; otherwise null is returned.
        CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coords);
        CLine line = SSingleton<SWays>.Inst.GetLine(coords);
        if(line != null && line.vehicles.Count > 0)
        {
            // Trying destroying a line with an active shift or shiftForced => allow
            if(GInputs.shift.IsKey() || shiftForced)
            {
                return content;             // Return the optional base (building, infra, item, roof)
            }
            else
            {
                return null;
            }
        }
        else
        {
            return content;                 // Return the optional base (building, infra, item, roof)
        }
    }

    public CCursor GetCursorDelete()
    {
        // Null outside delete mode; in delete mode the animated cursor shows that something under
        // the mouse can be deleted.
        if (IsDeleteOn() == false) return null;

        return GetMouseoverDeletableContent() != null ? GMouse.cursorDeleteAnim : GMouse.cursorDelete;
    }

    public void SelectItem(CItem item)
    {
        // Turns on the item's group toggle first, because RefreshItemsUI_ rebuilds _uiItems from
        // the selected group and the item's element can only be found after that.
        CUiBarElement itemGroup = _uiGroups.Find(x => x.ItemGroup == item.uiGroup);
        if (itemGroup == null) return;
        itemGroup.toggle.isOn = true;
        RefreshItemsUI_();

        CUiBarElement itemUI = _uiItems.Find(x => x.Item == item);
        if (itemUI == null) return;
        itemUI.toggle.isOn = true;
    }

    public override void Reset()
    {
        // The first bar element found under panelItemsGroups is the template: it is kept, reused
        // as the first group and cloned for the rest.
        var bugFixElement = panelItemsGroups.GetComponentInChildren<CUiBarElement>();

        // Init item groups
        GSceneHud.itemGroupsInBar = GItemsUIGroups.uiGroups.FindAll(x => x.showInItemBar || x.showInItemBar_IfDevMode || x.showInItemBar_IfCreative);

        _uiGroups.Clear();
        // Destroy existing element
        // Destroy children except the element prefab and toggleDelete (from a reconstruct) and the Undo
        for (int i = bugFixElement.transform.parent.childCount - 1; i >= 0; i--)
        {
            Transform child = bugFixElement.transform.parent.GetChild(i);
            // Toggle delete and the undo button share the template's parent and must survive the
            // clear. Everything else left from an earlier Reset is destroyed.
            if (child != bugFixElement.transform && child != toggleDelete.transform && child != buttonUndo.transform)
            {
                Destroy(child.gameObject);
            }
        }

        for (int i = 0; i < GSceneHud.itemGroupsInBar.Count; i++)
        {
            CItemUIGroup itemGroup = GSceneHud.itemGroupsInBar[i];
            // Reuse the bugfix panel for the first element in groups and clone the others
            CUiBarElement element = i == 0 ? bugFixElement : Instantiate(bugFixElement, bugFixElement.transform.parent, false);
            element.Init(i, itemGroup);
            element.SetCallback(OnGroupToggleChange);
            _uiGroups.Add(element);
        }

        // Put undo button at last pos
        buttonUndo.transform.SetAsLastSibling();

        // Put remove button at last pos
        toggleDelete.transform.SetAsLastSibling();

        // The hidden item template, found even while inactive. RefreshItemsUI_ clones it to grow
        // the item pool.
        _uiItemRef = panelItems.GetComponentInChildren<CUiBarElement>(true);
        _uiItemRef.gameObject.SetActive(false);

        RefreshItemsUI_();
        base.Reset();
    }

    protected override void OnInit()
    {
        base.OnInit();
        SSingleton<SGame>.Inst.EventLevelUp += RefreshItemUI;
    }

    protected override void OnActivate()
    {
        RefreshItemsUI_();
    }

    protected override void OnDeactivate()
    {
    }

    protected override void OnUpdate()
    {
        // Packs four flags into one bitmask so any change triggers a refresh; for example AllFree
        // plus creative mode gives 2 + 8 = 10.
        if (_controlDebug.IsChanged((GGame.AllUnlocked ? 1 : 0) + (GGame.AllFree ? 2 : 0) + (GGame.debugDevMode ? 4 : 0) + (GCreativeMode.creativeOn ? 8 : 0)))
        {
            RefreshItemsUI_();
        }

        if (GInputs.itemShortcutClose.IsKeyDown())
        {
            UnselectGroupsBar();
            RefreshItemsUI_();
        }

        // Update undo button
        buttonUndo.interactable = SSingleton<SHistory>.Inst.historyBuild.Count() > 0;

        for (int i = 0; i < _uiItems.Count; i++)
        {
            _uiItems[i].RefreshNumber();

            // Select a new tool/item by using shortcut)
            if (GSceneHud.groupInBarSelected != null && i < GInputs.itemShortcuts.Length && GInputs.itemShortcuts[i].IsKeyDown())
            {
                _uiItems[i].toggle.isOn = true;
            }
        }

        int itemId = 0;
        for (int i = 0; i < _uiGroups.Count; i++)
        {
            // With no group open, shortcuts map to groups instead. Only groups with showInItemBar
            // advance itemId, so dev-only or creative-only groups take no shortcut number.
            if (_uiGroups[i].ItemGroup.showInItemBar && GSceneHud.groupInBarSelected == null)
            {
                if (GInputs.itemShortcuts[itemId].IsKeyDown())
                {
                    _uiGroups[i].toggle.isOn = true;
                }
                itemId++;
            }
        }

        if (GInputs.deleteSelection.IsKeyDown())
        {
            if (SSingleton<SSelection>.Inst.selection.Count > 0 && GScene3D.actionMode == GScene3D.ActionModes.Select)
            {
                SSingleton<SSelection>.Inst.DestroySelection();
            }
        }

        if (GInputs.delete.IsKeyDown())
        {
            SSingleton<SSelection>.Inst.UnselectAll();
            // Pressing delete always clears the 3D selection and switches to delete mode, then
            // flips the delete toggle, whose change runs OnDeleteToggleChange.
            GScene3D.actionMode = GScene3D.ActionModes.Delete;
            toggleDelete.isOn = !toggleDelete.isOn;
        }
    }

    public override void LateUpdateScene()
    {
    }

    public void OnDeleteToggleChange(bool value)
    {
        // Deactivate any selected ui item
        if (value == true)
        {
            UnselectItemBar();
            RefreshItemsUI_();
            SSingleton<SSelection>.Inst.UnselectAll();
            SSceneSingleton<SScene3D>.Inst.ResetAction();
        }

        SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
    }

    public void OnGroupToggleChange(bool value)
    {
        GSceneHud.groupInBarSelected = null;
        for (int i = 0; i < _uiGroups.Count; i++)
        {
            // If several group toggles are on, the last one in bar order wins; none on leaves the
            // group null.
            if (_uiGroups[i].toggle.isOn) GSceneHud.groupInBarSelected = GSceneHud.itemGroupsInBar[i];
        }

        // Reset item selection toogle
        for (int i = 0; i < _uiItems.Count; i++) _uiItems[i].toggle.isOn = false;

        // Turn off delete toggle
        if (value == true) toggleDelete.isOn = false;

        RefreshItemsUI_();
    }

    public void OnItemToggleChange(bool value)
    {
        SSingleton<SSelection>.Inst.UnselectAll();
        SSceneSingleton<SScene3D>.Inst.ResetAction();

        // Special check for a tool (need to know to disable the tool state before activating the new tool)
        GSceneHud.itemInBarSelected?.OnUnselectItemInItemBar();
        GSceneHud.itemInBarSelected = null;

        for (int i = 0; i < _uiItems.Count; i++)
        {
            // The last item toggle that is on becomes the selected item, and every element
            // refreshes to show the new state.
            if (_uiItems[i].toggle.isOn) GSceneHud.itemInBarSelected = _uiItems[i].Item;
            _uiItems[i].Refresh();
        }
        GSceneHud.itemInBarSelected?.OnSelectItemInItemBar();

        // Turn off delete toggle
        if (value == true) toggleDelete.isOn = false;

        RefreshItemsUI_();
    }

    // state 0: false (not favorite)
    // state 1: true (favorite)
    public void OnToggleItemFavorites(CUiBarElement uiItem, bool state)
    {         
        // Deselect item if needed when removing fav. in fav bar
        if (state == false && GSceneHud.groupInBarSelected == GItemsUIGroups.itemGroupFavorites)
        {
            // Removing an item from favorites while the favorites group is open drops the item
            // selection, since the item is about to leave that list.
            UnselectItemBar();
        }

        uiItem.Item.isFavorite = state;
        RefreshItemsUI_();
    }

    /////////////////////////////////////////////////////////////////////
    // Item number availaible
    /////////////////////////////////////////////////////////////////////
    public void OnItemNumberClick(CUiBarElement uiItem)
    {
        if (uiItem != null)
        {
            // Kept so the popup callback knows which element the typed value belongs to.
            _itemNbMaxClicked = uiItem;
            SSceneSingleton<SSceneUIOverlay>.Inst.popup.Show(
                SLoc.Get("POPUP_ITEM_NB_MAX", uiItem.Item.localizedName), "COMMON_CONFIRM", "COMMON_CANCEL", OnItemNumberCallback, uiItem.Item.nbOwnedMax.ToString(), true);
        }
    }

    public void OnItemNumberCallback()
    {
        // Set value
        int intResult;
        // Input that does not parse as an integer stores -1.
        _itemNbMaxClicked.Item.nbOwnedMax =
            int.TryParse(SSceneSingleton<SSceneUIOverlay>.Inst.popup.inputField.text, out intResult) ? intResult : -1;
        _itemNbMaxClicked.RefreshNumber();
    }

    public void OnUndo()
    {
        SSingleton<SHistory>.Inst.historyBuild.Undo();
    }

    /////////////////////////////////////////////////////////////////////
    // Data fields
    /////////////////////////////////////////////////////////////////////
    public RectTransform panelItemsGroups;
    public RectTransform panelItems;
    public Toggle toggleDelete;
    public Image toggleDeleteIcon;
    public Button buttonUndo;

    // Private
    private CUiBarElement _uiItemRef;
    private controlValue<int> _controlDebug;
    private CUiBarElement _itemNbMaxClicked;

    /////////////////////////////////////////////////////////////////////
    // Private
    /////////////////////////////////////////////////////////////////////
    public void UnselectItemBar()
    {
        GSceneHud.itemInBarSelected?.OnUnselectItemInItemBar();
        GSceneHud.itemInBarSelected = null;

        for (int i = 0; i < _uiItems.Count; i++)
        {
            if (_uiItems[i].toggle.isOn)
            {
                SSingleton<SSounds>.Inst.PlayUnselectNextFrame();
            }
            _uiItems[i].toggle.isOn = false;
        }
    }

    private void UnselectGroupsBar()
    {
        SSingleton<SSounds>.Inst.PlayUnselectNextFrame();
        GSceneHud.groupInBarSelected = null;
        for (int i = 0; i < _uiGroups.Count; i++)
        {
            _uiGroups[i].toggle.isOn = false;
        }
    }

    private bool IsItemVisibleInBar(CItem item, CItemUIGroup itemGroup)
    {
        // Visible if the item belongs to the group, or is a favorite and the group is favorites,
        // and it is not hidden. It must also be unlocked or be one of the initial items.
        if (item != null && 
            (item.uiGroup == itemGroup || (item.isFavorite && itemGroup == GItemsUIGroups.itemGroupFavorites)))
        {
            if (item.hiddenInItemBar == false && (item.IsItemUnlocked() 
                || GItems.initialItems.Any(x => x.GetType().IsSubclassOf(typeof(CItem)) && (x as CItem) == item)))
                return true;
        }

        return false;
    }

    // Refresh UI elements added to hud
    private List<CUiBarElement> _uiGroups = new List<CUiBarElement>();
    private List<CUiBarElement> _uiItems = new List<CUiBarElement>();
    private void RefreshItemsUI_()
    {
        // UI for item groups initialization
        for (int i = 0; i < _uiGroups.Count; i++)
        {
            // Relies on _uiGroups being index-aligned with itemGroupsInBar as built in Reset.
            CItemUIGroup uiGroup = GSceneHud.itemGroupsInBar[i];

            _uiGroups[i].gameObject.SetActive(uiGroup.IsDisplayed());
            // A group with no visible item stays shown but cannot be clicked.
            _uiGroups[i].toggle.interactable = GItems.items.Exists(x => IsItemVisibleInBar(x, uiGroup));
            _uiGroups[i].Refresh();
        }

        // Un-select group if not visible anymore
        if (GSceneHud.groupInBarSelected != null && GSceneHud.groupInBarSelected.IsDisplayed() == false)
        {
            // The selected group is no longer displayed, so TryCancel drops a layer of selection;
            // it refreshes the bar again if it unselects the group.
            TryCancel(false);
        }

        // UI for items initialization
        int itemNb = 0;
        for (int i = 0; i < GItems.items.Count; i++)
        {
            if (GSceneHud.groupInBarSelected != null && IsItemVisibleInBar(GItems.items[i], GSceneHud.groupInBarSelected))
            {
                // The pool grows only when more items are needed than elements exist. The toggle
                // listener is added once, when an element is created, so it does not pile up on
                // reuse.
                if (itemNb >= _uiItems.Count)
                {
                    _uiItems.Add(Instantiate(_uiItemRef, _uiItemRef.transform.parent, false));
                    _uiItems[_uiItems.Count - 1].toggle.onValueChanged.AddListener(OnItemToggleChange);
                }

                CUiBarElement uiItem = _uiItems[itemNb];
                uiItem.Init(GItems.items[i]);
                uiItem.gameObject.SetActive(true);
                uiItem.Refresh();

                // On item number removing all subscribers and adding new relevant ones
                uiItem._numberBt.onClick.RemoveAllListeners();
                uiItem._numberBt.onClick.AddListener(() => { OnItemNumberClick(uiItem); });

                // Adding onValueChanged to the favorite toggle
                uiItem.toggleFavorite.onValueChanged.RemoveAllListeners();
                // Set without notify so showing the saved favorite state does not call
                // OnToggleItemFavorites.
                uiItem.toggleFavorite.SetIsOnWithoutNotify(uiItem.Item.isFavorite);
                uiItem.toggleFavorite.onValueChanged.AddListener((bool state) => { OnToggleItemFavorites(uiItem, state); });

                // && binds tighter than ||, so the count button shows for a non-free item when not
                // all is free, and always in dev mode.
                uiItem._numberBt.gameObject.SetActive(!GGame.AllFree && !uiItem.Item.isFree || GGame.debugDevMode);
                itemNb++;
            }
        }

        // Destroy unused card in case of a level up
        for (int i = _uiItems.Count - 1; i >= itemNb; i--) Destroy(_uiItems[i].gameObject);
        _uiItems.RemoveRange(itemNb, _uiItems.Count - itemNb);

        panelItems.gameObject.SetActive(itemNb > 0);

        // Refresh items panel width and position according to the group selected position
        var gridLayout = panelItems.GetComponentInChildren<GridLayoutGroup>();

        // One more constraint line per nine items: 8 items give 1, 9 to 17 give 2.
        gridLayout.constraintCount = (itemNb / 9) + 1;

        float x = 0;
        for (int i = 0; i < _uiGroups.Count; i++)
        {
            // x is the local position of the active group toggle, or 0 if none is on.
            if (_uiGroups[i].toggle.isOn) x = _uiGroups[i].toggle.transform.localPosition.x;
        }

        float itemWidth = 80f;
        // For example, 10 items give constraintCount 2 and 5 columns, so the width is both
        // paddings + 4 spacings + 5 × 80.
        int columnNb = Mathf.CeilToInt((float)itemNb / gridLayout.constraintCount);
        float width = gridLayout.padding.right + gridLayout.padding.left + (columnNb - 1) * gridLayout.spacing.x + (columnNb) * itemWidth;
        // Clamps 0 into a window around x that is 45 units narrower than width/2 on each side. The
        // panel stays centred at 0 unless the selected group is far enough off-centre, then it
        // moves to the nearest window edge.
        float x2 = Mathf.Clamp(0, x - (width / 2f) + 45f, x + (width / 2f) - 45f);
        RectTransform rTr = panelItems.transform as RectTransform;
        rTr.anchoredPosition = new Vector2(x2, rTr.anchoredPosition.y);
    }
}
