/*
 * Runs a dump hex whose stacks only supply items and which removes itself once nothing is left in
 * them. The dump has no container layout of its own. For each hex it stores the index of the
 * content stock it replaced, and it uses that stock's models and container positions, placed at
 * altitude 0 and lowered by the water depth when that stock floats. Build attaches stacks and
 * notifies SItems before it marks them as producers. Destroy counts the destroyed containers per
 * item and warns once a waste item's count reaches 200.
 */
using System.Collections.Generic;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentDump : CItem_ContentStock
{
    /// <summary>
    /// For each hex, holds the index in GItems.items of the replaced content stock; 0 means nothing
    /// was recorded, and the default stock is used instead.
    /// </summary>
    public CItemData dataOldContentStock = new CItemData(8, byte.MaxValue);
    public CItem_ContentStock defaultOldContentStock;
    /// <summary>
    /// Items whose running count of destroyed containers can raise the waste-deletion warning in
    /// Destroy.
    /// </summary>
    public CItem[] wastes;

    //--------------------------------------------------------------

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        uiSelection.itemList.Set(GHexes.stacks[coords.x, coords.y]);
        base.FillSelectionUI(fullReset, coords, uiSelection);
    }

    public override void RefreshStacksInfos(int2 coords, CStacks stacks)
    {
        // Every stack is forced to Producer, so the dump only gives items out and never asks for
        // them.
        for (int i = 0; i < stacks.stacks.Length; i++)
            stacks.stacks[i].demand = CStack.Demand.Producer;
    }

    // Self destroy if no items left
    public override void Update01s(int2 coords)
    {
        base.Update01s(coords);

        var stacks = GetStacks(coords);
        if (stacks != null)
        {
            // FindIndex returns -1 when no stack has items left after pending gives. An empty
            // stacks array gives the same result, so the dump is destroyed in that case too.
            if (System.Array.FindIndex(stacks.stacks, (CStack x) => x.Nb_AfterGiven > 0) < 0)
                Destroy(coords);
        }
    }

    //--------------------------------------------------------------

    // Use previous content stock models
    public override void SpawnContainersModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords, bool forceOnAltitude0 = false)
    {
        if (this == null)
        {
            Debug.LogError($"Error in ContentDump.SpawnContainersModels, this={this} coords={coords}");
            return;
        }
        CItem_ContentStock oldContentStock = GetPreviousItemContent(coords);
        int count = hexModelsTrs.Count;
        // Remembering count lets only the models just added by the old stock be moved down, not
        // models already in the list.
        oldContentStock?.SpawnContainersModels(parentTr, hexModelsTrs, coords, true);   // forceOnAltitude0=true to have spawned containers in dump correctly placed
        if (oldContentStock?.isFloatable == true)
            for (int i = count; i < hexModelsTrs.Count; i++)
                hexModelsTrs[i].position -= GHexes.upVector[coords.x, coords.y] * GHexes.water[coords.x, coords.y]; // Dump sunk in water
    }

    public override CTransform GetStackContainerTr(CStacks stacks, int iStack, int iContainer, int2 coords = default, bool forceOnAltitude0 = false)
    {
        CItem_ContentStock oldContentStock = GetPreviousItemContent(coords);
        if (oldContentStock == null)
        {
            // Falls back to defaultOldContentStock so that a container position is still returned.
            Debug.LogError($"Corrupted ContentDump at coords={coords} dataOldStock={dataOldContentStock.GetValue(coords)} oldContent={GItems.items[dataOldContentStock.GetValue(coords)].codeName}");
            oldContentStock = defaultOldContentStock;
        }
        CTransform tr = oldContentStock.GetStackContainerTr(stacks, iStack, iContainer, coords, true);  // forceOnAltitude0=true to have containers in dump correctly placed
        // For example, with a water depth of 2, a floatable stock's container is moved 2 units
        // down along the hex's up vector.
        if (oldContentStock.isFloatable)
            tr.pos -= GHexes.upVector[coords.x, coords.y] * GHexes.water[coords.x, coords.y];
        return tr;
    }
    
    //--------------------------------------------------------------

    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        GHexes.contentId[coords.x, coords.y] = id;

        // Stacks already on the hex are kept, so their items stay in the dump.
        if (GHexes.stacks[coords.x, coords.y] == null)
            GHexes.stacks[coords.x, coords.y] = new CStacks((CItem_ContentStock)this);

        SSingleton<SItems>.Inst.OnChangeContent(this, coords, EModification.replaced);
        BuildFinalize(coords, false);   // No fx on build
        // Demand is set to Producer only after finalizing, on the stacks now attached to the hex.
        RefreshStacksInfos(coords, GetStacks(coords));
    }

    //--------------------------------------------------------------

    // Item kept by the system if it's a contenStock type
    CItem_ContentStock GetPreviousItemContent(int2 coords)
    {
        // If any required reference is missing, the method logs and returns the default stock
        // instead of indexing the item table.
        if (dataOldContentStock == null || SSingleton<SItems>.Inst == null || GItems.items == null || this == null)
        {
            Debug.LogError($"Error in ContentDump.GetPReviousItemContent, data={defaultOldContentStock} Inst={SSingleton<SItems>.Inst} items={GItems.items} this={this} coords={coords}");
            return defaultOldContentStock;
        }

        int indexItem = dataOldContentStock.GetValue(coords);
        // Index 0 marks that nothing was recorded. The cast gives null if the stored item is not a
        // content stock.
        if (indexItem != 0)
            return GItems.items[indexItem] as CItem_ContentStock;
        return defaultOldContentStock;
    }

    //--------------------------------------------------------------

    public override void ConvertItemsIdAtLoad(int2 coords)  // Update item id if removed
    {
        int itemId = dataOldContentStock.GetValue(coords);
        int itemId2 = SSingleton<SItems>.Inst.ConvertItemId(itemId);
        if (itemId2 != itemId)
            Debug.Log("- Item of ItemDump converted at "+ coords +" from id="+ itemId+" to id="+ itemId2 + ")");
        // The converted id is always written back, but the log above only appears when the id
        // changed.
        dataOldContentStock.SetValue(coords, itemId2); // w/ item replacement
    }

    //--------------------------------------------------------------

    public override void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
    {        
        CStacks stacks = GetStacks(coords);
        for (int i = 0; stacks?.stacks != null && i < stacks.stacks.Length; i++)
        {
            CStack stack = stacks.stacks[i];
            if (stack.item != null)
            {
                // The count grows for every item. For waste items it resets only after the
                // warning, for example 190 plus a stack of 15 gives 205, which shows the message
                // and sets the count back to 0.
                stack.item.containersDumpDestroyed += stack.nb;
                if (stack.item.containersDumpDestroyed >= 200 && System.Array.IndexOf(wastes, stack.item) >= 0)
                {
                    SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Warning_WasteDeletion"), SSceneUIOverlay.MessageType.Error, 10, 2);
                    stack.item.containersDumpDestroyed = 0;
                }
            }
        }

        base.Destroy(coords, dumpContainers, fx);
    }
}
