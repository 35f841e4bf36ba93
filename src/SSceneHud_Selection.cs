/*
 * Drives the HUD's selection panel, which describes whatever the player has selected in the 3D
 * world, an animal being followed by the camera, or the terrain tool chosen in the item bar. Each
 * frame OnUpdate decides whether a full rebuild is needed, and RefreshSelectionPanel then hides
 * every sub-widget, fills the title, description and icons, and lets the picked item add its own
 * widgets. The widget callbacks wired in OnInit act on the first selected coordinates or on every
 * selected coordinate, and several of them re-run RefreshSelectionPanel afterwards. The selection
 * singleton, the current action mode and the item selected in the bar are the state that all of
 * these read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static GGame;

public class SSceneHud_Selection : SSceneSingleton<SSceneHud_Selection>
{
    /// <summary>
    /// References to every part of the panel, kept in one serializable struct so they can be set in
    /// the Unity inspector; the MoonSharp attribute also lets Lua scripts read it, and the whole
    /// struct is passed to each item's FillSelectionUI.
    /// </summary>
    [Serializable, MoonSharp.Interpreter.MoonSharpUserData]
    public struct UI
    {
        public GameObject rootPanel;
        public Text titleText;
        public Button titleCloseButton;

        public Image descIconBG;
        /// <summary>
        /// Slots for up to four distinct selection icons; RefreshSelectionPanel indexes slots 0 to
        /// 3 directly, so the list must hold at least four entries.
        /// </summary>
        public List<Image> descIcons;
        public GridLayoutGroup descIconGrid;
        public Text descText;
        public Text warningText;

        public UISelection_TextAdditional textAdditional;
        public UISelection_ProgressBar progress;
        public UISelection_Item item;
        public UISelection_ButtonToggle buttonToggle;
        public UISelection_ButtonToggleSubtext buttonToggleSubtext;
        public UISelection_Button button;
        public UISelection_Recipe uiRecipeNew;
        public UISelection_ValueModifiable valueModifiable;
        public UISelection_Vehicles vehicles;
        public UISelection_Input input;
        public UISelection_Rotate rotate;
        public UISelection_ItemList itemList;
        public UISelection_ButtonFollowCamera buttonFollowCamera;
        public UISelection_DropdownList dropdownList;
        public UISelection_SelectionCommon selectionCommon;
        public UISelection_BuildMode buildMode;
        public UISelection_TerrainTool terrainTool;
        public UISelection_ProductionStats prodStats;
    }

    public UI uiSelection;

    /// <summary>
    /// Remembers the last inputs passed to IsChanged, whose result decides whether OnUpdate asks
    /// for a full reset.
    /// </summary>
    private controlValue<
        int, // time
        int, // actionMode
        bool // selection changed
        > _controlValueSelection = new();

    /// <summary>
    /// Escape or cancel on this panel is handled entirely by the 3D scene's cancel logic.
    /// </summary>
    public override bool TryCancel(bool isEscape = false)
    {
        return SScene3D.Inst.TryCancel(isEscape);
    }

    /// <summary>
    /// Rebuilds the panel. With fullReset false, only the root visibility, the item's
    /// FillSelectionUI with fullReset false and the production stats run, so values can update
    /// without every widget being hidden and shown again.
    /// </summary>
    public void RefreshSelectionPanel(bool fullReset = true)
    {
        // True when several entries are selected or a rectangle selection is in progress; in that
        // case the panel shows the multiple-selection title rather than a single item's details.
        bool hasNoCurrentSelection = (SSelection.Inst.selection.Count > 1 || GScene3D.actionMode == GScene3D.ActionModes.RectSelect);

        // Only the first selected entry supplies the coordinates used for item details.
        var selection = SSelection.Inst.selection.Count >= 1 ? SSelection.Inst.selection[0] : null;
        CItem itemPicked = null;
        if (selection != null)
        {
            itemPicked = SWorld.Inst.GetContentOrGround(selection.coords);
        }
        // A terrain tool chosen in the bar replaces whatever world item was picked, so the panel
        // shows the tool's settings even with nothing selected.
        if (GSceneHud.itemInBarSelected is CItem_TerrainTool t)
        {
            itemPicked = t;
        }
        var cinefollow = SSceneCinematic.Inst?.cameraFollow;
        bool isInAnimalFollow = GScene3D.actionMode == GScene3D.ActionModes.Animal && cinefollow != null && cinefollow.animalFollowing != null;
            
        // The panel stays hidden during Drag mode even when items are selected.
        uiSelection.rootPanel.SetActive((itemPicked != null || SSelection.Inst.selection.Count > 0 || isInAnimalFollow) && GScene3D.actionMode != GScene3D.ActionModes.Drag);

        if (fullReset)
        {
            // Every sub-widget is marked inactive first; the fillers below turn on only what
            // applies, and the flags are applied together at the end.
            uiSelection.textAdditional.active = false;
            uiSelection.progress.active = false;
            uiSelection.item.active = false;
            uiSelection.buttonToggle.active = false;
            uiSelection.buttonToggleSubtext.active = false;
            uiSelection.button.active = false;
            uiSelection.uiRecipeNew.active = false;
            uiSelection.vehicles.active = false;
            uiSelection.valueModifiable.active = false;
            uiSelection.input.active = false;
            uiSelection.rotate.active = false;
            uiSelection.itemList.active = false;
            uiSelection.buttonFollowCamera.active = false;
            uiSelection.dropdownList.active = false;
            uiSelection.selectionCommon.active = false;
            uiSelection.buildMode.active = false;
            uiSelection.terrainTool.active = false;
            uiSelection.prodStats.active = false;

            uiSelection.warningText.transform.parent.gameObject.SetActive(false);

            // Clears the four icon slots so sprites from an earlier selection cannot linger.
            for (int i = 0; i < 4; i++) {
                uiSelection.descIcons[i].gameObject.SetActive(false);
                uiSelection.descIcons[i].sprite = null;
            }
            //determine how many unique icons are in the selection and show them in the UI
            int nbUniqueIcons = 0;
            // Collects distinct sprites in selection order; for example items with sprites A, B,
            // A, C fill slots with A, B, C and stop after a fourth distinct sprite.
            for (int i = 0; i < SSelection.Inst.selection.Count; i++) {
                var spr = SSelection.Inst.selection[i].item.icon.Asset;
                bool sprIsInList = false;
                for (int j = 0; j < nbUniqueIcons; j++) {
                    if (spr == uiSelection.descIcons[j].sprite) {
                        sprIsInList = true;
                        break;
                    }
                }
                if (nbUniqueIcons == 0 || sprIsInList == false) {
                    uiSelection.descIcons[nbUniqueIcons].sprite = spr;
                    uiSelection.descIcons[nbUniqueIcons].gameObject.SetActive(true); 
                    nbUniqueIcons++;
                }
                if (nbUniqueIcons >= 4) { //max 4
                    break;
                }
            }
            // Several icons share the grid at 35 pixels, while a single icon is drawn at 80, so
            // three distinct sprites give 35 and one sprite repeated ten times gives 80.
            uiSelection.descIconGrid.cellSize = Vector2.one * (nbUniqueIcons > 1 ? 35 : 80);
            
            // Following an animal takes precedence over any selection for title, description and
            // icon.
            if (isInAnimalFollow) {
                var animal = cinefollow?.animalFollowing?.GetComponent<CAnimal>();
                var codeName = animal?.infos?.codeName;
                uiSelection.titleText.text = SLoc.Get("UI_Selection_Animal_" + codeName);
                // Animals without a dedicated description key fall back to the shared DescOthers
                // text.
                var descid = SLoc.Exists("UI_Selection_Animal_Desc_" + codeName) ? "UI_Selection_Animal_Desc_" + codeName : "UI_Selection_Animal_DescOthers";
                uiSelection.descText.text = SLoc.Get("UI_Selection_Animal_Desc", SLoc.Get(descid));
                // Overwrites the first icon slot so the followed animal's icon replaces any
                // selection icon.
                uiSelection.descIcons[0].sprite = animal?.infos.Icon().Asset;
                uiSelection.descIcons[0].gameObject.SetActive(true);
            } else if (hasNoCurrentSelection) {
                // Drag and Duplicate both count as moving the selection and get the build-mode
                // widgets (mirror and rotate) instead of copy, cut and delete.
                var isTranslateMode = GScene3D.actionMode == GScene3D.ActionModes.Drag || GScene3D.actionMode == GScene3D.ActionModes.Duplicate;
                uiSelection.titleText.text = isTranslateMode ? SLoc.Get("Selection_BuildMode_Title") : SLoc.Get("Selection_Multiple_Title");
                uiSelection.descText.text = SLoc.Get("Selection_Multiple_Description", SSelection.Inst.selection.Count);
                if (isTranslateMode) {
                    uiSelection.buildMode.Set();
                } else {
                    // With several items selected, the common actions are always offered as
                    // movable; only single selections check preventDestroy.
                    uiSelection.selectionCommon.Set(SSelection.Inst.CanDragSelection(), true);
                }
            } else if (SSelection.Inst.selection.Count == 1 || itemPicked is CItem_TerrainTool) {
                if (itemPicked != null) {
                    uiSelection.titleText.text = itemPicked.localizedName;
                    uiSelection.descText.text = itemPicked.localizedDesc;
                    
                    if(SSelection.Inst.selection.Count > 0) {
                        // A warning registered for the coordinates is preferred; only when there
                        // is none is a blocked line at those coordinates checked.
                        string warning = SSingleton<SWarnings>.Inst.GetWarning(selection.coords)?.text;
                        if (warning == null) {
                            var line = SSingleton<SWays>.Inst.GetLine(selection.coords);
                            if(line != null && line.IsBlocked()) {
                                warning = line.GetBlockedWarning();
                            }
                        }

                        if (warning != null) {
                            uiSelection.warningText.transform.parent.gameObject.SetActive(true);
                            uiSelection.warningText.text = warning;
                        }
                        var content = SSelection.Inst.GetSelectionFirstItem() as CItem_Content;
                        // Content flagged preventDestroy is reported as not movable; ground or
                        // non-content items count as movable.
                        bool isMovable = !(content?.preventDestroy ?? false);
                        uiSelection.selectionCommon.Set(SSelection.Inst.CanDragSelection(), isMovable);
                    }
                }
            }
        }

        // for pointed coords in the world we might show some additional infos to the select
        if ( selection != null
            && selection.coords.Positive
            && itemPicked!=null 
            && GScene3D.actionMode != GScene3D.ActionModes.Drag
        ) {
            // True when a single item is selected, as opposed to several or a rectangle selection
            // in progress.
            bool notNoMoreOnePicked = !hasNoCurrentSelection;
            // actual little workaround to not show additional details for 
            // content depo and factory when selecteing more than one
            bool isOnlyOneContentDepoOrFactoryTyped = 
                SSelection.Inst.IsOnlyOneType() && (
                itemPicked is CItem_ContentDepot || 
                itemPicked is CItem_ContentFactory);

            // Details are shown for a single selection, or for several selected items when they
            // are all one type and that type is a depot or factory.
            bool canItemAdditionalDetails = notNoMoreOnePicked || isOnlyOneContentDepoOrFactoryTyped;
            
            if (canItemAdditionalDetails && !isInAnimalFollow)
            {
                // The item itself decides which sub-widgets to enable and fill, using the shared
                // UI struct.
                itemPicked.FillSelectionUI(fullReset, selection.coords, uiSelection);
            }
        }

        if (itemPicked is CItem_TerrainTool)
        {
            // The terrain tool is filled from the coordinates under the mouse, not from a
            // selection.
            itemPicked.FillSelectionUI(fullReset, GScene3D.mouseoverCoords, uiSelection);
        }

        if (SSelection.Inst.selection.Count >= 1) {
            // Production stats are refreshed for any non-empty selection, on partial updates too.
            uiSelection.prodStats.Set();
        }

        // Runs after every filler, so each widget receives the final active flag chosen during
        // this pass.
        if (fullReset)
        {
            uiSelection.textAdditional.Refresh_ActiveState();
            uiSelection.progress.Refresh_ActiveState();
            uiSelection.item.Refresh_ActiveState();
            uiSelection.buttonToggle.Refresh_ActiveState();
            uiSelection.buttonToggleSubtext.Refresh_ActiveState();
            uiSelection.button.Refresh_ActiveState();
            uiSelection.uiRecipeNew.Refresh_ActiveState();
            uiSelection.vehicles.Refresh_ActiveState();
            uiSelection.valueModifiable.Refresh_ActiveState();
            uiSelection.input.Refresh_ActiveState();
            uiSelection.rotate.Refresh_ActiveState();
            uiSelection.itemList.Refresh_ActiveState();
            uiSelection.buttonFollowCamera.Refresh_ActiveState();
            uiSelection.dropdownList.Refresh_ActiveState();
            uiSelection.selectionCommon.Refresh_ActiveState();
            uiSelection.buildMode.Refresh_ActiveState();
            uiSelection.terrainTool.Refresh_ActiveState();
            uiSelection.prodStats.Refresh_ActiveState();
        }
    }

    /// <summary>
    /// Hides the panel and connects each widget's events to the handlers below; the panel is then
    /// shown by RefreshSelectionPanel.
    /// </summary>
    protected override void OnInit()
    {
        uiSelection.rootPanel.SetActive(false);
        uiSelection.titleCloseButton.onClick.AddListener(OnClick_Close);
        uiSelection.buttonToggle.toggle.onValueChanged.AddListener(OnClick_ButtonToggle);
        uiSelection.buttonToggleSubtext.toggle.onValueChanged.AddListener(OnClick_ButtonToggleSubtext);
        uiSelection.button.button.onClick.AddListener(OnClick_Button);
        uiSelection.item.uiItem.SetCallback(OnClick_Item);
        uiSelection.vehicles.btDestroy.onClick.AddListener(OnClick_VehicleDestroy);
        uiSelection.vehicles.btInverse.onClick.AddListener(OnClick_VehicleInverse);
        uiSelection.vehicles.btRefresh.onClick.AddListener(OnClick_VehicleRefresh);
        // Index 0 means the line's start stop and 1 its end stop, matching line.stops in the
        // handlers.
        uiSelection.vehicles.btLocateStart.onClick.AddListener(() => OnClick_VehicleLocate(0));
        uiSelection.vehicles.btLocateEnd.onClick.AddListener(() => OnClick_VehicleLocate(1));
        
        uiSelection.vehicles.btSetStart.onClick.AddListener(()=> OnClick_VehicleSet(0));
        uiSelection.vehicles.btSetEnd.onClick.AddListener(()=> OnClick_VehicleSet(1));
        // The remove and add buttons send -1 and +1 vehicles; OnClick_ModifiedValue scales them by
        // ten with shift held.
        uiSelection.valueModifiable.buttonRemove.onClick.AddListener(() => OnClick_ModifiedValue(-1));
        uiSelection.valueModifiable.buttonAdd.onClick.AddListener(() => OnClick_ModifiedValue(1));
        uiSelection.uiRecipeNew.uiRecipe.SetCallback(OnClick_RecipeProducts);
        uiSelection.input.input.onValueChanged.AddListener(OnValueChange_Input);
        // The clockwise button sends -1 and the counter-clockwise button +1.
        uiSelection.rotate.buttonClockwise.onClick.AddListener(() => OnClick_Rotate(-1));
        uiSelection.rotate.buttonCounterClockwise.onClick.AddListener(() => OnClick_Rotate(1));
        uiSelection.buttonFollowCamera.button.onClick.AddListener(OnClick_FollowCamera);
        uiSelection.dropdownList.dropdown.onValueChanged.AddListener(OnValueChange_DropdownList);
        uiSelection.selectionCommon.copy.onClick.AddListener(OnClick_MultiSelectionCopy);
        uiSelection.selectionCommon.cut.onClick.AddListener(OnClick_SelectionCut);
        uiSelection.selectionCommon.delete.onClick.AddListener(OnClick_SelectionDelete);
        uiSelection.selectionCommon.exportToClipboard.onClick.AddListener(OnClick_SelectionExport);
        uiSelection.buildMode.mirror.onClick.AddListener(OnClick_BuildModeMirror);
        uiSelection.buildMode.rotate.onClick.AddListener(OnClick_BuildModeRotate);
        // Each toggle reacts only when switched on; the handler then finds the active child, so
        // child order must match the BuildModeType values.
        for (int i = 0; i < uiSelection.terrainTool.buildMode.transform.childCount; i++)
            uiSelection.terrainTool.buildMode.transform.GetChild(i).GetComponent<Toggle>().onValueChanged.AddListener((isOn) => { if (isOn) OnClick_ToggleBuildMode(); });
        // Same scheme for effect modes: a child's position stands for its EffectModeType value.
        for (int i = 0; i < uiSelection.terrainTool.effectMode.transform.childCount; i++)
            uiSelection.terrainTool.effectMode.transform.GetChild(i).GetComponent<Toggle>().onValueChanged.AddListener((isOn) => { if (isOn) OnClick_ToggleEffectMode(); });
        uiSelection.terrainTool.effectRadius.onValueChanged.AddListener(OnChange_SliderEffectRadius);
        uiSelection.terrainTool.borderRadius.onValueChanged.AddListener(OnChange_SliderBorderRadius);
        uiSelection.terrainTool.altitude.onValueChanged.AddListener(OnChange_SliderAltitude);
        uiSelection.prodStats.Init();
    }

    protected override void OnActivate()
    {

    }

    protected override void OnDeactivate()
    {

    }

    /// <summary>
    /// Runs every frame. A full reset happens when IsChanged reports a change; otherwise only the
    /// partial refresh runs.
    /// </summary>
    protected override void OnUpdate()
    {
        // Time is truncated to whole seconds, so that input moves once per second alongside action
        // mode and selection changes.
        var changed = _controlValueSelection.IsChanged((int)Time.time, (int)GScene3D.actionMode, SSelection.Inst.hasChangedLastFrame);
        RefreshSelectionPanel(changed);
    }
    
    /// <summary>
    /// Turning the toggle on prepares selection data before entering Duplicate mode; turning it off
    /// returns to Normal mode.
    /// </summary>
    private void OnValueChange_ToggleCopy(bool value)
    {
        if (value) {
            SSelection.Inst.ComputeSelectionData();
        }
        GScene3D.actionMode = value ? GScene3D.ActionModes.Duplicate : GScene3D.ActionModes.Normal;
    }
    /// <summary>
    /// Closing clears the whole selection and resets the current 3D action.
    /// </summary>
    private void OnClick_Close()
    {
        SSelection.Inst.UnselectAll();
        SScene3D.Inst.ResetAction();
    }

    /// <summary>
    /// Opens a rename popup for the city at the first selected coordinates; on confirm the input
    /// field's text becomes the name and the city's landmark label is redrawn.
    /// </summary>
    private void OnClick_Button()
    {
        var city = SGame.Inst.GetCity(SSelection.Inst.GetSelectionFirstCoords());
        if (city != null) {
            SSceneUIOverlay.Inst.popup.Show(SLoc.Get("Selection_City_RenamePopup", city.name), "COMMON_CONFIRM", "COMMON_CANCEL", delegate {
                city.name = SSceneUIOverlay.Inst.popup.inputField.text;
                SGame.Inst.GetLandmark(city).RefreshText();
            }, city.name, false);
        }
    }

    /// <summary>
    /// Passes the minimap flag to the landmark at the first selected coordinates; other item types
    /// ignore it.
    /// </summary>
    private void OnClick_ButtonToggle(bool state)
    {
        var selectedCoords = SSelection.Inst.GetSelectionFirstCoords();
        if (SWorld.Inst.GetContentOrGround(selectedCoords) is CItem_ContentLandmark landmark) {
            landmark.OnChange_IsInMinimap(selectedCoords, state);
        }
    }

    /// <summary>
    /// Sets the secondary supply flag (1 on, 0 off) for every selected coordinate, using the data
    /// object of the item found at the first coordinates, and marks each hex and its surroundings
    /// for a view refresh.
    /// </summary>
    private void OnClick_ButtonToggleSubtext(bool state)
    {
        CItem item = SWorld.Inst.GetContentOrGround(SSelection.Inst.GetSelectionFirstCoords());
        if (item is CItem_ContentDepot depot) {
            for (int selectionIndex = 0; selectionIndex < SSelection.Inst.selection.Count; selectionIndex++) {
                int2 coords = SSelection.Inst.selection[selectionIndex].coords;
                depot.dataSecondarySupply.SetValue(coords, state ? 1 : 0);
                SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.LANDMARK_REFRESH | SViewArea.FlagsUpdate.REFRESH_SURROUNDING);
            }
        }
        if (item is CItem_ContentCityInOut landMark) {
            for (int selectionIndex = 0; selectionIndex < SSelection.Inst.selection.Count; selectionIndex++) {
                int2 coords = SSelection.Inst.selection[selectionIndex].coords;
                landMark.dataSecondarySupply.SetValue(coords, state ? 1 : 0);
                SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.LANDMARK_REFRESH | SViewArea.FlagsUpdate.REFRESH_SURROUNDING);
            }
        }
    }

    /// <summary>
    /// Only depots and way stops open the pick-up popup, after which the panel is rebuilt.
    /// </summary>
    private void OnClick_Item(CUiItem itemPicked)
    {
        Debug.Log("OnClickItem");
        var landmark = SWorld.Inst.GetContentOrGround(SSelection.Inst.GetSelectionFirstCoords());
        if (landmark is CItem_ContentDepot || landmark is CItem_WayStop) {
            SScenePopup.Inst.ShowItemsPickUpAllSelection();
            RefreshSelectionPanel();
        }
    }

    /// <summary>
    /// Removes the line through the selected way stop. If the vehicle item has a default way the
    /// selection data is recomputed; otherwise the selection is cleared.
    /// </summary>
    void OnClick_VehicleDestroy()
    {
        if (SSelection.Inst.GetSelectionFirstItem() is CItem_WayStop wayStop) {
            var line = SWays.Inst.GetLine(SSelection.Inst.GetSelectionFirstCoords());
            if (line != null) {
                SWays.Inst.RemoveLine(line);
                if (line.itemVehicle.wayDefault != null) {
                    SSelection.Inst.ComputeSelectionData();
                }
                else {
                    SSelection.Inst.UnselectAll();
                }
            }
        }
    }

    /// <summary>
    /// Reverses the direction of the line through the selected way stop, if one exists.
    /// </summary>
    private void OnClick_VehicleInverse()
    {
        if (SSelection.Inst.GetSelectionFirstItem() is CItem_WayStop wayStop) {
            var line = SWays.Inst.GetLine(SSelection.Inst.GetSelectionFirstCoords());
            if (line != null) {
                line.Inverse();
            }
        }
    }

    /// <summary>
    /// Asks the line through the selected way stop to reroute; nothing happens when there is no
    /// line.
    /// </summary>
    private void OnClick_VehicleRefresh()
    {
        if (SSelection.Inst.GetSelectionFirstItem() is CItem_WayStop wayStop) {
            SWays.Inst.GetLine(SSelection.Inst.GetSelectionFirstCoords())?.RerouteIFP();
        }
    }

    /// <summary>
    /// Moves the camera to the start or end stop and selects that stop instead. The earlier focus
    /// is pushed to the camera history first so it can be returned to.
    /// </summary>
    private void OnClick_VehicleLocate(int stopId)
    {
        if (SSelection.Inst.GetSelectionFirstItem() is CItem_WayStop wayStop) {
            var line = SWays.Inst.GetLine(SSelection.Inst.GetSelectionFirstCoords());
            if (line != null) {
                SHistory.Inst.historyCamera.Add(GCamera.focusCoords);
                SSceneCinematic.Inst.cameraMovement.SetDestination(line.stops[stopId].coords, -1);
                SSceneCinematic.Inst.cameraMovement.Play();

                SSelection.Inst.UnselectAll();
                SScene3D.Inst.ResetAction();
                SSelection.Inst.Select(line.stops[stopId].coords);

            }
        }
    }

    /// <summary>
    /// Re-enters line editing with the vehicle item chosen in the bar. The opposite stop stays
    /// fixed: stopId 0 passes stops[1]'s coordinates and true, stopId 1 passes stops[0] and false.
    /// </summary>
    private void OnClick_VehicleSet(int stopId)
    {
        var line = SWays.Inst.GetLine(SSelection.Inst.GetSelectionFirstCoords());
        if (SSelection.Inst.GetSelectionFirstItem() is CItem_WayStop wayStop && line != null) {
            SSceneHud_ItemsBars.Inst.SelectItem(wayStop.itemVehicle);
            wayStop.itemVehicle.ModifyLine(line.stops[1 - stopId].coords, stopId == 0, line);
        }
    }

    /// <summary>
    /// Changes the vehicle count of the selected stop's line, then rebuilds the panel.
    /// </summary>
    private void OnClick_ModifiedValue(int nb)
    {
        if (GInputs.shift.IsKey())
            nb *= 10;

        if (SSelection.Inst.GetSelectionFirstItem() is CItem_WayStop wayStop) {
            var line = SWays.Inst.GetLine(SSelection.Inst.GetSelectionFirstCoords());
            if (nb > 0)
                line.ChangeNbVehicles(GGame.AllFree ? nb : Mathf.Min(nb, line.ItemVehicle.nbOwned));
            if (nb < 0)
                line.ChangeNbVehicles(Mathf.Min(nb, line.vehicles.Count));

            this.RefreshSelectionPanel(true);
        }
    }

    /// <summary>
    /// Only a factory opens the recipe picker for the whole selection, after which the panel is
    /// rebuilds.
    /// </summary>
    private void OnClick_RecipeProducts()
    {
        if (SWorld.Inst.GetContentOrGround(SSelection.Inst.GetSelectionFirstCoords()) is CItem_ContentFactory factory)
        {
            SScenePopup.Inst.Show_Factory_RecipePickAllSelection();
            RefreshSelectionPanel();
        }
    }

    /// <summary>
    /// Text typed in the input field is stored on the landmark content at the first selected
    /// coordinates; ground is not checked here.
    /// </summary>
    private void OnValueChange_Input(string value)
    {
        if (SWorld.Inst.GetContent(SSelection.Inst.GetSelectionFirstCoords()) is CItem_ContentLandmark landmark)
        {
            landmark.OnChange_Text(SSelection.Inst.GetSelectionFirstCoords(), value);
        }
    }

    /// <summary>
    /// The pump at the first coordinates rotates every selected coordinate in the given direction.
    /// </summary>
    private void OnClick_Rotate(int direction)
    {

        if (SWorld.Inst.GetContent(SSelection.Inst.GetSelectionFirstCoords()) is CItem_ContentDamPump pump)
        {
            for (int j = 0; j < SSelection.Inst.selection.Count; j++)
                pump.Rotate(SSelection.Inst.selection[j].coords, direction);
        }
    }

    /// <summary>
    /// Stock content follows from its coordinates; a way stop follows its vehicle. The return keeps
    /// the two cases exclusive.
    /// </summary>
    private void OnClick_FollowCamera()
    {
        if (SSelection.Inst.GetSelectionFirstItem() is CItem_ContentStock)
        {
            SSceneCinematic.Inst.cameraFollow.PlayFromCoords(SSelection.Inst.GetSelectionFirstCoords());
            return;
        }

        if (SSelection.Inst.GetSelectionFirstItem() is CItem_WayStop)
        {
            SSceneCinematic.Inst.cameraFollow.PlayFromVehicle();
        }
    }

    /// <summary>
    /// The chosen dropdown index becomes the landmark's shortcut key for the first selected
    /// coordinates.
    /// </summary>
    private void OnValueChange_DropdownList(int value)
    {
        if (SWorld.Inst.GetContent(SSelection.Inst.GetSelectionFirstCoords()) is CItem_ContentLandmark landmark)
        {
            landmark.OnChange_ShortcutKey(SSelection.Inst.GetSelectionFirstCoords(), value);
        }
    }

    /// <summary>
    /// Selection data must be computed before copying; the mode then switches to Duplicate so the
    /// copy can be placed.
    /// </summary>
    private void OnClick_MultiSelectionCopy()
    {
        SSelection.Inst.ComputeSelectionData();
        SSelection.Inst.CopySelectionToClipboard(false);
        GScene3D.actionMode = GScene3D.ActionModes.Duplicate;
    }

    /// <summary>
    /// Cuts, copies to the clipboard, then enters Drag mode to move the cut content.
    /// </summary>
    private void OnClick_SelectionCut()
    {
        SSelection.Inst.ComputeSelectionData();
        SSelection.Inst.CutSelection();
        SSelection.Inst.CopySelectionToClipboard(false);
        GScene3D.actionMode = GScene3D.ActionModes.Drag;
    }

    /// <summary>
    /// Destroys the selected content and resets the current 3D action.
    /// </summary>
    private void OnClick_SelectionDelete()
    {
        SSelection.Inst.DestroySelection();
        SScene3D.Inst.ResetAction();
    }

    /// <summary>
    /// Same clipboard copy as the copy button but with true for the flag.
    /// </summary>
    private void OnClick_SelectionExport()
    {
        SSelection.Inst.CopySelectionToClipboard(true);
    }

    /// <summary>
    /// Mirror and rotate act on the selection being moved in build mode.
    /// </summary>
    private void OnClick_BuildModeMirror()
    {
        SSelection.Inst.Mirror();
    }

    private void OnClick_BuildModeRotate()
    {
        SSelection.Inst.Rotate();
    }
    
    /// <summary>
    /// Assumes the bar holds a terrain tool; the cast throws for any other item type. The first
    /// toggle that is on sets the mode by its child index.
    /// </summary>
    private void OnClick_ToggleBuildMode()
    {
        var terrainItem = (CItem_TerrainTool)GSceneHud.itemInBarSelected;
        for (int i = 0; i < uiSelection.terrainTool.buildMode.transform.childCount; i++)
            if (uiSelection.terrainTool.buildMode.transform.GetChild(i).GetComponent<Toggle>().isOn) {
                terrainItem.BuildMode = (CItem_TerrainTool.BuildModeType)i;
                break;
            }
    }

    /// <summary>
    /// Same lookup as build mode, applied to the effect mode.
    /// </summary>
    private void OnClick_ToggleEffectMode()
    {
        var terrainItem = (CItem_TerrainTool)GSceneHud.itemInBarSelected;
        for (int i = 0; i < uiSelection.terrainTool.effectMode.transform.childCount; i++)
            if (uiSelection.terrainTool.effectMode.transform.GetChild(i).GetComponent<Toggle>().isOn) {
                terrainItem.EffectMode = (CItem_TerrainTool.EffectModeType)i;
                break;
            }
    }

    /// <summary>
    /// The slider value is truncated to an int, so 3.7 becomes 3.
    /// </summary>
    private void OnChange_SliderEffectRadius(float value)
    {
        var terrainItem = (CItem_TerrainTool)GSceneHud.itemInBarSelected;
        terrainItem.EffectRadius = (int)value;
    }

    private void OnChange_SliderBorderRadius(float value)
    {
        var terrainItem = (CItem_TerrainTool)GSceneHud.itemInBarSelected;
        terrainItem.BorderRadius = (int)value;
    }

    /// <summary>
    /// The slider value is halved, so 4 becomes an offset of 2.
    /// </summary>
    private void OnChange_SliderAltitude(float value)
    {
        var terrainItem = (CItem_TerrainTool)GSceneHud.itemInBarSelected;
        terrainItem.upOffset = value / 2f; // magic number because of half size cutbox
    }
}
