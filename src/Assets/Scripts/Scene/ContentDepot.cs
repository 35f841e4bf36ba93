/*
 * Manages a depot that holds one stack of a single container item on a hex. Each hex also stores a
 * priority value and a secondary supply flag. The first Init builds static tables shared by every
 * depot: three layouts of container slots and, for each layout, counts of how many containers fill
 * each footprint cell at each fill level. GetStackContainerTr and SpawnContainersModels pick one
 * of those three layouts from the hex coordinates. Build carries over the container item, count,
 * flag and priority from a depot or dump it replaces, or else finds the item from neighbors and
 * notifies the drone system. SetPriority derives the priority from neighboring depots, producers,
 * consumers and way stops.
 */
using UnityEngine;
using static UnityEngine.Object;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentDepot : CItem_ContentStock
{
    /// <summary>
    /// Upper bound passed to dataPriority. SetPriority uses priorityLow as the top clamp when only
    /// producers are nearby.
    /// </summary>
    public const int priorityMax = 1023;
    public const int priorityLow = 340;
    public const int priorityPerContainer = 19;
    /// <summary>
    /// Subtracted in SetPriority from the highest neighboring depot priority, so a depot next to
    /// producers ranks just below its depot neighbors.
    /// </summary>
    public const int priorityPerHexDistanceFromConsumers = 20;
    public Vector3[] dronesPosOffset;
    /// <summary>
    /// One array per layout, 48 slots each. The first 40 are sorted by distance to the layout's
    /// center, and 8 unsorted slots follow. GetStackContainerTr reads it by container index.
    /// </summary>
    static List<Vector3[]> _containersPos;
    /// <summary>
    /// Also the stride of the depotMeshes index in SpawnContainersModels. Init only logs an error
    /// when a stack allows more than this.
    /// </summary>
    public const int nbContainersMax = 40;
    /// <summary>
    /// Entry [(n - 1) * 10 + x] counts how many of the first n slots in the layout fall in
    /// footprint cell x (0..9).
    /// </summary>
    public static List<byte[]> containersStackSize { get; private set; }    // 400 values per style, 10 values for each stack size (from 1 to 40)

    public CItemData dataPriority = new CItemData(10, priorityMax);
    /// <summary>
    /// Per-hex flag read as 0 or 1. It drives the backup toggle, the extra model in
    /// SpawnContentModels, and is carried over by Build.
    /// </summary>
    public CItemData dataSecondarySupply = new CItemData(1, 1);

    public int nbDrones = 1;
    public int range = 1;
    public int nbContainersPerDrone = 1;

    /// <summary>
    /// Reused neighbor buffer filled by GetNeighborsCoords in SpawnContentModels. Only the first
    /// returned count of entries is valid.
    /// </summary>
    int2[] _neis = new int2[8];
    List<Material> _bufferMats = new List<Material>();

    public void SetItem(int2 coords, CItem item)
    {
        // Sets the main stack's item with a count of 0.
        GetStack(coords).SetItem(item, 0);
    }

    //--------------------------------------------------------------

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        // Both flags start true, so a single selection never enters the loop and counts as "same".
        bool mainStackSame = true;
        bool state2Same = true;
        // Compares each pair of consecutive selected hexes and stops early once both flags are
        // false.
        for (int i = 1; i < SSelection.Inst.selection.Count && (mainStackSame || state2Same); i++)
        {
            int2 coords2 = SSelection.Inst.selection[i - 1].coords;
            int2 coords3 = SSelection.Inst.selection[i].coords;

            CItem mainStackItem = GetMainStackItem(coords2);
            if (GetMainStackItem(coords3) != mainStackItem)
                mainStackSame = false;

            int state2 = dataSecondarySupply.GetValue(coords2);
            if (dataSecondarySupply.GetValue(coords3) != state2)
                state2Same = false;
        }

        // With a shared item, shows this hex's item and count. Otherwise shows the multi-selection
        // placeholder with a count of 0 and hides its icon.
        if (mainStackSame)
            uiSelection.item.Set(GetStack(coords).item, true,SLoc.Get("UI_Selection_DepotItem", GetStack(coords).nb));
        else
        {
            uiSelection.item.Set(GItems.itemMultiSelectionDifferent,true, SLoc.Get("UI_Selection_DepotItem",0));
            uiSelection.item.uiItem.imageIcon.enabled = false;
        }

        // The toggle is shown on only if every selected hex shares the flag and this hex's flag is
        // nonzero.
        bool toggleOn = state2Same && dataSecondarySupply.GetValue(coords) != 0;
        uiSelection.buttonToggleSubtext.Set("UI_Selection_BackupSupply", "UI_Selection_BackupSupply_Depot_Subtext", toggleOn, "UI_Selection_BackupSupply_Depot_Tooltip", !state2Same);

        base.FillSelectionUI(fullReset, coords, uiSelection);
    }

    public override void RefreshStacksInfos(int2 coords, CStacks stacks)
    {
        // Only the first stack is marked with depot demand. A depot has a single stack.
        stacks.stacks[0].demand = CStack.Demand.Depot;
    }

    public override CTransform GetStackContainerTr(CStacks stacks, int iStack, int iContainer, int2 coords = default, bool forceOnAltitude0 = false)
    {
        // Out-of-range stack or container indices log a warning and return CTransform.zero instead
        // of throwing.
        if (iStack < 0 || iStack >= stacksInfos.Length)
        {
            Debug.LogWarning("Depot invalid stack index. iStack=" + iStack);
            return CTransform.zero;
        }

        if (iContainer < 0 || iContainer >= stacksInfos[iStack].nbMax)
        {
            Debug.LogWarning("Depot invalid container index. i=" + iContainer + " iStack=" + iStack + " Stack=" + stacks.stacks[iStack].GetDebug());
            return CTransform.zero;
        }

        CTransform hexTr = SWorld.Inst.GetHexTransform(coords, isFloatable);
        Quaternion rot = hexTr.rot * Quaternion.Euler(0, stacksInfos[iStack].angle, 0);
        // Uses the same arguments and modulo as SpawnContainersModels. The two pick the same
        // layout as long as SMisc.RandomInt returns the same value for the same inputs.
        int containersStackSizeIndex = SMisc.RandomInt(coords.x * 100, coords.y * 100, 0, 0) % 3; // Random valid containerStackSize for this depot (3 possibilities)
        // iContainer is below nbMax, which Init expects to be at most 40, so only the sorted slots
        // are read in that case.
        Vector3 offset = Vector3.Scale(_containersPos[containersStackSizeIndex][iContainer], GItems.containersSpacing);
        List<Transform> hexModelsContent = GHexes.modelsContent[coords.x, coords.y];
        // Anchors on the first content model if one is spawned, else on the hex position. The
        // stack offset and slot offset are then rotated by the hex rotation plus the stack angle.
        CTransform trFinal = new CTransform((hexModelsContent != null && hexModelsContent.Count > 0 ? hexModelsContent[0].position : hexTr.pos) + rot * stacksInfos[iStack].pos + rot * offset, rot);

        // Offset if content is below sean level
        if (forceOnAltitude0)
            trFinal.pos -= rot * Vector3.up * stacksInfos[iStack].pos.y;

        return trFinal;
    }

    public override void SpawnContainersModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords, bool forceOnAltitude0 = false)
    {
        CTransform hexTr = SWorld.Inst.GetHexTransform(coords, isFloatable);
        CStack stack = GetStack(coords);
        // An empty depot spawns no container model.
        if (stack.nb == 0)
            return;
        Quaternion rot = hexTr.rot * Quaternion.Euler(0, stacksInfos[0].angle, 0);

        int indexStackSize = SMisc.RandomInt(coords.x * 100, coords.y * 100, 0, 0) % 3;
        var item = stack.item;
        // Also requires the count to lie within 0..nbMax before the mesh lookup below.
        if (item != null && item.containersModelsGenerated != null && stack.nb >= 0 && stack.nb <= stack.nbMax)
        {
            GameObject modelDepot = Instantiate(stack.item.containersModelsGenerated[0]);
            modelDepot.SetActive(true);
            List<Transform> hexModelsContent = GHexes.modelsContent[coords.x, coords.y];
            // Same anchor rule as GetStackContainerTr, without the per-slot offset.
            modelDepot.transform.SetPositionAndRotation((hexModelsContent != null && hexModelsContent.Count > 0 ? hexModelsContent[0].position : hexTr.pos) + rot * stacksInfos[0].pos, rot);
            modelDepot.transform.parent = parentTr;
            // Offset if content is below sean level
            if (forceOnAltitude0)
                modelDepot.transform.position -= rot * Vector3.up * stacksInfos[0].pos.y;
            (Mesh, Mesh) pair = stack.item.containersModels.depotMeshes[indexStackSize * nbContainersMax + stack.NbCapped - 1];
            // The pair comes from depotMeshes[indexStackSize * 40 + NbCapped - 1]. For example,
            // layout 2 with 5 containers reads index 84.
            Mesh meshStructure = pair.Item1;
            Mesh meshContent = pair.Item2;
            // Replaces the structure child's mesh first, then the content child's mesh, on the
            // instantiated model.
            GameObject content = stack.item.containersModels.GetContainerStructureModel(modelDepot);
            content.GetComponent<MeshFilter>().mesh = meshStructure;
            content = stack.item.containersModels.GetContainerContentModel(modelDepot);
            content.GetComponent<MeshFilter>().mesh = meshContent;
            hexModelsTrs.Add(modelDepot.transform);
        }
        else
            Debug.LogError("Invalid item in depot at coords=" + coords + " " + stack.GetDebug() + " st.item?.containersModelsGenerated=" + stack.item?.containersModelsGenerated);
    }

    public override void OnSelectItem(int2 coords)
    {
        base.OnSelectItem(coords);

        // An empty depot opens the item pick-up popup, but only when fewer than two hexes are
        // selected.
        if (GetStack(coords).item == null && SSelection.Inst.selection.Count < 2)
            SScenePopup.Inst.ShowItemsPickUp(coords);
    }

    public override void Init()
    {
        base.Init();

        // Only logged: Init continues with the oversized stack.
        if (stacksInfos[0].nbMax > nbContainersMax)
            Debug.LogError("Too many containers in depot " + codeName + " (max 40)");

        // Global containers depot static properties
        if (containersStackSize == null)
        {
            containersStackSize = new List<byte[]>();
            _containersPos = new List<Vector3[]>();

            // Stack sizes patterns: Weighted centers
            var centers = new Vector3[]
            {
                new Vector3(+ 0.8f, +0.2f, + 0.4f),
                new Vector3(- 0.8f, -0.5f, + 0.6f),
                new Vector3(- 0.4f, -0.8f, + 0.7f),
            };
            // Spawn container pos (first 40 containers are sorted by pattern, 8 more containers appended after them)
            for (int iStackSize = 0; iStackSize < centers.Length; iStackSize++)
            {
                Vector3 center = centers[iStackSize];
                var posArray = new List<Vector3>();
                int i, j = nbContainersMax;
                // Grid of 10 slots per layer: x = -2..2 from i % 5, layer y = i / 10, and z = +0.5
                // for i % 10 < 5, else -0.5. Forty slots fill four layers.
                for (i = 0; i < j; i++)
                    posArray.Add(new Vector3(-2f + i % 5, i / 10, -0.5f + (i % 10 < 5 ? 1 : 0)));
                // Sort by nearest to pattern center
                posArray.Sort((Vector3 a, Vector3 b) => (int)(100 * ((a - center).sqrMagnitude - (b - center).sqrMagnitude)));
                // The comparator above truncates 100 times the squared-distance difference to int,
                // so slots closer than 0.01 in squared distance compare equal. These 8 extra slots
                // (i = 40..47) start a fifth layer, y = 4, and stay unsorted.
                for (i = j; i < j + 8; i++)
                    posArray.Add(new Vector3(-2f + i % 5, i / 10, -0.5f + (i % 10 < 5 ? 1 : 0)));
                _containersPos.Add(posArray.ToArray());

                // 40 fill levels × 10 footprint cells.
                byte[] stackSizeValues = new byte[j * 10];
                for (i = 0; i < j; i++)
                {
                    // Maps a slot to cell 0..9: x + 2 gives 0..4, and z = -0.5 adds 5. For
                    // example, i = 7 gives x = 0, z = -0.5, so cell 7.
                    int x = (int)(posArray[i].x + 2f + (0.5 - posArray[i].z) * 5d);
                    // Slot i adds one to its cell at every fill level from i up, making each row a
                    // running total.
                    for (int height = i; height < j; height++)
                        stackSizeValues[height * 10 + x]++;
                }
                containersStackSize.Add(stackSizeValues);
            }
        }
    }
    

    //--------------------------------------------------------------

    public override bool Update_IfSelected(int2 coords, int indexInSelection)
    {
        // The range outline is drawn only when exactly one hex is selected.
        if (SSelection.Inst.selection.Count == 1)
            SScene3D.Inst.uiHex_DepotRange.GenerateDepotRange(coords, range, GColors.hexDepotRange_Exterior, GColors.hexDepotRange_Interior, indexInSelection);

        // Shortcut keys are handled only for the first selected hex, so they fire once per frame
        // for the whole selection.
        if (indexInSelection == 0)
        {
            // Button pick item/comtainer
            bool input = GInputs.itemAction.IsKeyUp();
            if (input && SSceneHud_Selection.Inst.uiSelection.item.active)
                SSceneHud_Selection.Inst.uiSelection.item.uiItem.button.onClick.Invoke();

            // Button toggle secondary supply
            input = GInputs.itemAction2.IsKeyUp();
            // Invokes the toggle with the inverse of this hex's flag: 1 gives false, any other
            // value gives true.
            if (input && SSceneHud_Selection.Inst.uiSelection.buttonToggleSubtext.active)
                SSceneHud_Selection.Inst.uiSelection.buttonToggleSubtext.toggle.onValueChanged.Invoke(dataSecondarySupply.GetValue(coords) != 1);
        }

        // Add or remove an extra container to debug drones
        if (GGame.debugDevMode)
        {
            var item = GetStack(coords).item;
            if (item != null)
            {
                if (GInputs.debugADD.IsKeyDown())
                {
                    // Debug input adds 1 container, or 40 with shift. The removal branch below
                    // takes 1, or 10 with shift. nbOwned changes by one either way, and is floored
                    // at 0 on removal.
                    GetStack(coords).AddIFP(GInputs.shift.IsKey() ? nbContainersMax : 1);
                    item.nbOwned++;
                    // Asks the view to refresh this hex's container models.
                    SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Containers);
                }
                if (GInputs.debugREMOVE.IsKeyDown())
                {
                    GetStack(coords).AddIFP(GInputs.shift.IsKey() ? -10 : -1);
                    item.nbOwned = Mathf.Max(0, item.nbOwned - 1);
                    SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Containers);
                }
            }
        }

        return base.Update_IfSelected(coords, indexInSelection);
    }

    public override void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
    {
        base.Destroy(coords, dumpContainers, fx);
        // The drone system is told after the base has destroyed the content.
        SSingleton<SDrones>.Inst.OnDepotDestroyed(coords);
    }

    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        // The previous occupant's content, stack, priority and flag are captured before
        // base.Build, so they can be compared or carried over afterward.
        CItem_Content itemContent = SSingleton<SWorld>.Inst.GetContent(coords);    // Old depot/dump content
        CStacks itemStack = GHexes.stacks[coords.x, coords.y];   // Old depot/dump stack

        int oldDepotPriority = dataPriority.GetValue(coords);
        int oldDepotSecondaryState = dataSecondarySupply.GetValue(coords);

        // Selection index -1 skips the Duplicate/Drag branch and falls through to the normal
        // placement paths.
        base.Build(coords, indexInSelection, fx);

        // If using Duplicate/Drag
        if (GScene3D.actionMode == GScene3D.ActionModes.Duplicate || GScene3D.actionMode == GScene3D.ActionModes.Drag)
        {
            // Duplicate/Drag depots/dumps
            if (indexInSelection != -1)
            {
                // Allow drag-dropping one container in old depot
                if (itemStack != null && itemStack.stacks[0].item != GetStack(coords).item)
                {
                    // Unload stock if on different containers
                    if (itemContent is CItem_ContentDepot || itemContent is CItem_ContentDump)
                        SSingleton<SItems>.Inst.DumpContainersAround(coords, itemStack.stacks[0].item, itemStack.stacks[0].nb);
                }

                // Copies the flag from the data stored in this hex's selection entry.
                dataSecondarySupply.SetValue(coords, dataSecondarySupply.GetValue(SSelection.Inst.selection[indexInSelection].data)); // load this for sure

                // Keep user priority if same as previously else reset it
                if (SSelection.Inst.selection[indexInSelection].item.id != itemContent?.id)
                    SSingleton<SDrones>.Inst.OnDepotBuilt(this, coords);
                else
                    dataPriority.SetValue(coords, oldDepotPriority);
                // Returning here skips automatic item detection and the final OnDepotBuilt call.
                return;
            }
        }

        // Place new depot with config is there is configs
        if (itemContent != null && (itemContent is CItem_ContentDepot || itemContent is CItem_ContentDump))
        {
            // Moves the old depot's or dump's first stack item and count into the new depot.
            GetStack(coords).SetItem(itemStack.stacks[0].item, itemStack.stacks[0].nb);

            // Only a replaced depot passes on its secondary flag. A replaced dump does not.
            if (itemContent is CItem_ContentDepot)
                dataSecondarySupply.SetValue(coords, oldDepotSecondaryState);

            // Keep user priority if same as previously else reset it
            if (itemContent.id != id)
                SSingleton<SDrones>.Inst.OnDepotBuilt(this, coords);
            else
                dataPriority.SetValue(coords, oldDepotPriority);
            // The same priority rule as the duplicate path applies: the old value is kept only
            // when the content id matches.
            return;
        }

        // Get container item from takeable containers or way lines around, else ask the user
        CItem item = FindItemAuto(coords);
        if (item != null)
        {
            SetItem(coords, item);
        }
        else
            SScenePopup.Inst.ShowItemsPickUp(coords);

        // Reached for both automatic and manual item selection, after the item has been set when
        // one was found.
        SSingleton<SDrones>.Inst.OnDepotBuilt(this, coords);
    }

    public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        // Recorded before the base adds models, so hexModelsTrs[count] below is the first model
        // the base added.
        int count = hexModelsTrs.Count;

        base.SpawnContentModels(parentTr, hexModelsTrs, coords);

        // To create volume for supply backup depots+satellite
        Transform modelDepotInfo = null;
        // The extra model spawns only for a nonzero flag and when modelsAlt2 is set.
        if (dataSecondarySupply.GetValue(coords) > 0 && modelsAlt2 != null)
        {
            CTransform tr = SSingleton<SWorld>.Inst.GetHexTransform(coords, isFloatable);
            modelDepotInfo = Instantiate(modelsAlt2.GetAt(0), tr.pos, tr.rot, parentTr).transform;
            hexModelsTrs.Add(modelDepotInfo);
        }

        // To replace standard container by a colored mesh of identical size
        modelDepotInfo = hexModelsTrs[count];
        CItem item = GetStack(coords).item;
        if (item != null)
        {
            // The first child's renderer gets the item's content material.
            MeshRenderer emptyMeshRenderer = modelDepotInfo.GetChild(0).GetComponent<MeshRenderer>();
            if (emptyMeshRenderer != null)
                emptyMeshRenderer.material = item.containerContentMat;
            else
                Debug.LogWarning("Mesh renderer not found in first child of " + modelDepotInfo.name + " for color change purpose");
        }

        // Models to see the depot connexions with the corresponding stock (only range 1)
        if (range == 1)
        {
            // Arrows are built only for range-1 depots, toward adjacent stocks holding the same
            // item.
            int nb = SWorld.Inst.GetNeighborsCoords(coords, _neis);
            for (int i = 0; i < nb; i++)
            {
                int2 coordsNei = _neis[i];
                CItem_ContentStock itemStock = SSingleton<SWorld>.Inst.GetContentStock(coordsNei);
                if (itemStock == null || itemStock.GetStacks(coordsNei) == null)
                    continue;
                CStacks stacks = itemStock.GetStacks(coordsNei);
                for (int j = 0; j < stacks.stacks.Length; j++)
                {
                    if (stacks.stacks[j].item != GetStack(coords).item)
                        continue;
                    // A producer neighbor gets a "takes" arrow and a consumer neighbor a "gives"
                    // arrow. A range-1 depot neighbor gets a balance arrow only from the hex with
                    // the smaller index x * GWorld.size.y + y, so each pair spawns one. For
                    // example, with size.y 100, (2,3) gives 203 and (2,4) gives 204, so only (2,3)
                    // spawns it.
                    if (stacks.stacks[j].IsProducer)
                        SpawnModelArrow(parentTr, hexModelsTrs, coords, coordsNei, false); // Takes
                    else
                    if (stacks.stacks[j].IsConsumer)
                        SpawnModelArrow(parentTr, hexModelsTrs, coords, coordsNei, true); // Gives
                    else
                    if (stacks.stacks[j].IsDepot && coordsNei.x * GWorld.size.y + coordsNei.y > coords.x * GWorld.size.y + coords.y && (itemStock as CItem_ContentDepot).range == 1)
                        SpawnModelArrow(parentTr, hexModelsTrs, coords, coordsNei); // Balance
                }
            }
        }
    }

    public override void OnNewlyVisible(List<Transform> hexModelsTrs, int2 coords)
    {
        base.OnNewlyVisible(hexModelsTrs, coords);
        List<Transform> hexModelsContent = GHexes.modelsContent[coords.x, coords.y];
        List<Transform> hexModelsContainers = GHexes.modelsContainers[coords.x, coords.y];
        // Realigns the first container model to the first content model plus the rotated stack
        // offset, as in SpawnContainersModels without the altitude adjustment.
        if (hexModelsContent != null && hexModelsContainers != null && hexModelsContent.Count > 0 && hexModelsContainers.Count > 0)
        {
            Quaternion rot = SSingleton<SWorld>.Inst.GetHexTransform(coords, isFloatable).rot * Quaternion.Euler(0, stacksInfos[0].angle, 0);
            hexModelsContainers.First().position = hexModelsContent.First().position + rot * stacksInfos.First().pos;
        }
    }

    private void SpawnModelArrow(Transform parentTr, List<Transform> hexModelsTrs, int2 coords, int2 neiCoords, bool? isGiving = null)
    {
        if (models != null)
        {
            Vector3 posHex = GHexes.Pos(coords);
            Vector3 posHexNei = GHexes.Pos(neiCoords);
            // The arrow sits midway between the two hex centers.
            Vector3 pos = (posHex + posHexNei) / 2;
            // Forward points toward the neighbor when giving, otherwise back toward the depot. The
            // up hint is the sum of both positions.
            Quaternion rot = Quaternion.LookRotation((posHexNei - posHex) * (isGiving == true ? +1 : -1), posHex + posHexNei);
            // Variant 0 is used for giving, 1 for taking, and 2 for balance (null).
            Transform trs = Instantiate(modelsAlt.GetAt(isGiving == true ? 0 : isGiving == false ? 1 : 2), pos, rot, parentTr).transform;
            hexModelsTrs.Add(trs);
        }
    }

    CItem FindItemAuto(int2 coords)
    {
        CItem item = null;
        // Scans every hex within this depot's range.
        List<int2> neighboors = SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, range);
        for (int i = 0; i < neighboors.Count; i++)
        {
            CItem_Content itemContent = SSingleton<SWorld>.Inst.GetContent(neighboors[i]);
            CItem item2 = null;
            if (itemContent != null)
            {
                // If depot/warehouse neighboor, use its item
                if (itemContent is CItem_ContentStock)
                {
                    // Reads the neighbor's stacks through this depot's GetStacks with the
                    // neighbor's coordinates. Any stock whose stack count is not 1 aborts the
                    // search.
                    var stacks = GetStacks(neighboors[i]).stacks;
                    if (stacks.Length != 1)
                        return null;  // If depot contains multiple types of container, return error
                    item2 = stacks[0].item;
                }
                // Get way line item
                else if (itemContent is CItem_WayStop)
                    item2 = SSingleton<SWays>.Inst.GetLine(neighboors[i])?.itemTransported;
                else
                    continue;
                // Check everything matches
                if (item != item2)
                {
                    if (item == null)
                        item = item2;
                    else
                        return null;
                }
            }
        }
        return item;
    }

    //--------------------------------------------------------------

    public override void GenerateItemBuildingMesh(int2 coords, bool isValid, CItem item, bool validWithShift = false, int index = 0)
    {
        base.GenerateItemBuildingMesh(coords, isValid, item, validWithShift, index);
        // The range preview shows only for zero or one selected hex. While range building, it is
        // drawn only under the mouse, with the range enlarged by debugCtrlRange.
        if (SSelection.Inst.selection.Count <= 1)
            if (!GScene3D.isRangeBuilding || coords == GScene3D.mouseoverCoords)
                SScene3D.Inst.uiHex_DepotRange.GenerateDepotRange(coords, range + (GScene3D.isRangeBuilding ? GScene3D.debugCtrlRange : 0), GColors.hexDepotRange_Exterior, GColors.hexDepotRange_Interior, index);
    }

    //-------------------------------------------------------------------------------------------------

    /// <summary>
    /// Sets the depot priority from its neighbors: depots with the same item, producers, consumers and way stops transporting the same item.
    /// Returns true if the priority changed.
    /// </summary>
    public bool SetPriority(int2 depotCoords, CDrone drone)
    {
        CItem depotContent = GetStack(depotCoords).item;
        int countDepots = 0;
        int score = 0;
        bool neiProducer = false;
        bool neiConsumer = false;
        // Stays -1 when no depot neighbor shares the item, which drives the producer case down to
        // the clamp floor of 1.
        int maxFoundInDepots = - 1;

        // Check in range 1 (neighbors hexes) for a common item, if found, groups the 2 depots or priotizes the way connection
        List<int2> neighboorDeltas = drone.GetNeisDelta();
        // Starts at index 1, so the first delta returned by GetNeisDelta is not examined.
        for (int i = 1; i < neighboorDeltas.Count; i++)
        {
            int2 neighboorCoords = drone.GetNei(neighboorDeltas, i);
            CStacks neighboorStack = GetStacks(neighboorCoords);
            if (neighboorStack != null)
            {
                CItem_ContentDepot contentDepot = SWorld.Inst.GetContent(neighboorCoords) as CItem_ContentDepot;
                // Only depots whose first stack holds this item feed the average and maximum. Any
                // other stock, including a depot with a different item, is checked stack by stack
                // below.
                if (contentDepot != null && neighboorStack.stacks[0].item == depotContent)
                {
                    countDepots++;
                    int p = contentDepot.dataPriority.GetValue(neighboorCoords);
                    score += p;
                    maxFoundInDepots = Mathf.Max(maxFoundInDepots, p);
                }
                else
                {
                    for (int iStack = 0; iStack < neighboorStack.stacks.Length; iStack++)
                        if (neighboorStack.stacks[iStack].item == depotContent)
                        {
                            // A matching stack that is not a producer is counted as a consumer.
                            if (neighboorStack.stacks[iStack].IsProducer)
                                neiProducer = true;
                            else
                                neiConsumer = true;
                        }
                }
            }

            CItem neiItem = SWorld.Inst.GetContent(neighboorCoords);
            if (neiItem is CItem_WayStop line)
            {
                CLine lineReal = SSingleton<SWays>.Inst.GetLine(neighboorCoords);
                if (lineReal == null)
                    Debug.LogWarning("Stop at " + neighboorCoords + " with null line");
                if (lineReal != null && lineReal.itemTransported == depotContent)
                {
                    // For a line carrying this item with more than one stop, being stop 0 marks a
                    // consumer and being stop 1 marks a producer. Other stop positions mark
                    // nothing.
                    if (lineReal.stops.Count > 1 && lineReal.stops[0].coords == neighboorCoords)
                        neiConsumer = true;
                    else if (lineReal.stops.Count > 1 && lineReal.stops[1].coords == neighboorCoords)
                        neiProducer = true;
                }
            }
        }

        // Higher replacement priority in case we need to compress items in this depot
        int maxDepot = 681;

        // Set the priority
        int priority;
        // Case order matters: a consumer anywhere wins unless there are only producers. For
        // example, producers only with a top depot priority of 500 gives 480, clamped to 340.
        // Depots at 300 and 400 with no producers or consumers give 350.
        if (neiProducer && !neiConsumer)        // Most witin range was producer (always looks towards requirements)
            priority = Mathf.Clamp(maxFoundInDepots - priorityPerHexDistanceFromConsumers, 1, priorityLow);
        else
        if (neiConsumer)                        // If neighboor depot already takes it (mode requirement/balanced get same result)
            priority = dataPriority.valueMax;
        else
        if (countDepots > 0)                    // Or keep old value (merging with existing depots)
            priority = Mathf.RoundToInt((float)score / countDepots);   // Groups close depots with same item together
        else
            priority = maxDepot;                // Push content to this depot by default

        // Returns true to rebuild drones tasks
        bool changed = priority != dataPriority.GetValue(depotCoords);
        // The value is written even when unchanged. The return value only reports whether it
        // differs.
        dataPriority.SetValue(depotCoords, priority);
        return changed;
    }
}
