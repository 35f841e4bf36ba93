/*
 * Places, previews, checks and removes the content item that sits on a hex. Update_TryToBuild
 * collects the hexes in range into _bufferResults and draws a preview for each one using
 * IsBuildable. It calls Build_IFP when the action key is released, or when the cursor moves to a
 * new hex while the key is held. Build_IFP checks the hex again, calls Build, records history and
 * refunds the item that was overwritten. Build and Destroy write the GHexes arrays before they
 * notify the world, view and item systems. A 7-hex item also places or removes GItems.itemNei on
 * the neighbours found in the shared _neis scratch array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

using MoonSharp.Interpreter;

using UnityEngine;
using static UnityEngine.Object;

[MoonSharpUserData]
public class CItem_Content : CItem
{
    /// <summary>
    /// When set, the item also occupies the neighbour hexes returned by GetNeighborsCoords. Those
    /// hexes are filled with GItems.itemNei, and range building is disabled.
    /// </summary>
    public bool is7Hex;
    public bool isDynamic;
    public CAssetSoundLooped sound;
    public bool isBuildableOnMountains;
    public bool isBuildableInWater;
    public int hideGroundModels = 1;
    /// <summary>
    /// Building is refused once the hex water reaches this level, unless isBuildableInWater or
    /// debugDevMode is set; for example, water 0.02 &gt;= 0.015 blocks it.
    /// </summary>
    public float waterLevelStopBuildings = 0.015f;
    /// <summary>
    /// Content with this flag can be overwritten without holding shift (see NeedShiftToOverwrite).
    /// </summary>
    public bool isDestructibleAuto = false;
    public bool preventDrag = false;
    public bool preventDestroy = false;
    /// <summary>
    /// A nonzero value makes Destroy ask the water view to recompute altitude at the hex.
    /// </summary>
    public float damHeight = 0;
    /// <summary>
    /// Links items into upgrade families that can replace one another without shift.
    /// </summary>
    public CItem_Content upgradeOfItem = null;
    public bool preventDuplicate = false;

    // Build bufferz
    private int2[] _neis = new int2[7];
    /// <summary>
    /// Reused on every Update_TryToBuild call to avoid a new list per frame.
    /// </summary>
    private List<int2> _bufferResults = new List<int2>();
    
    public override Color GetColorGroundMesh(int2 coords)
    {
        // A rate of exactly 1 skips the ground lookup, since the lerp would return
        // colorGroundSpecific anyway.
        if (colorGroundSpecificRate == 1)
            return colorGroundSpecific;
        
        // The rate blends from the underlying ground colour toward the specific colour; for
        // example, 0.25 keeps 75% ground.
        return Color.Lerp(SSingleton<SWorld>.Inst.GetGround(coords).GetColorGroundMesh(coords), colorGroundSpecific, colorGroundSpecificRate);
    }

    public override void Init()
    {
        // isSelectable is set before base.Init runs, and the item data is initialised only after
        // the base is ready.
        isSelectable = true;
        base.Init();

        Init_AllItemData();
    }

    public virtual void ConvertItemsIdAtLoad(int2 coords)
    {
    }

    public virtual void OnLoadDynamic(int2 coords)
    {
    }

    /// <summary>
    /// Walks the public fields in the order GetFields returns them. Each CItemData field, or each
    /// element of a CItemData array, gets Init with a shared bitsOffset, so consecutive data blocks
    /// receive consecutive bit ranges; null fields are skipped.
    /// </summary>
    private void Init_AllItemData()
    {
        FieldInfo[] fields = GetType().GetFields();
        int bitsOffset = 0;
        for (int i = 0; i < fields.Length; i++)
        {
            Type type = fields[i].FieldType.IsArray ? fields[i].FieldType.GetElementType() : fields[i].FieldType;
            if (type.IsSubclassOf(typeof(CItemData)) || type == typeof(CItemData))
            {
				object value = fields[i].GetValue(this);
				if (value != null)
				{
                    if (fields[i].FieldType.IsArray)
						foreach (CItemData o in (value as IEnumerable))
							o.Init(ref bitsOffset);
					else
                        (value as CItemData).Init(ref bitsOffset);
                }
            }
        }
    }

    public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int indexInSelection)
    {
        int2 coordsJustBuilt = int2.negative;
        // Range building applies only when it is enabled, the item is not 7-hex and fewer than two
        // items are selected; otherwise range 0 covers a single hex.
        int range = GScene3D.isRangeBuilding && !is7Hex && SSingleton<SSelection>.Inst.selection.Count < 2 ? GScene3D.debugCtrlRange : 0;

        // Check if entered/leaved and if last entered an LMB is pressed -> Build a line of range
        if (GScene3D.mouseMovedHex && GInputs.action.IsKey() && coordsLastFrame.Positive)
        {
            // Crossing into a new hex with the action key held builds around the previous frame's
            // hex, so dragging leaves a continuous line.
            SSingleton<SWorld>.Inst.ApplyOnNeighbors(coordsLastFrame, range, true, delegate (int _, int2 coord, int __)
            {
                Build_IFP(coord, indexInSelection, ref coordsJustBuilt);
            });
        }
        
        // Generation of neighbors preview (white cursor and items information)
        SSingleton<SWorld>.Inst.GetNeighborsCoordsRange(coords, range, true, null, _bufferResults);
        for (int i = 0; i < _bufferResults.Count; ++i)
        {
            int2 c = _bufferResults[i];
            bool buildable = IsBuildable(c);
            bool buildableWithShift = IsBuildable(c, true);

            // Each previewed hex gets its own preview slot, offset by i from indexInSelection.
            GenerateItemBuildingMesh(c, buildable, this, buildableWithShift, indexInSelection + i);

            // Releasing the key builds on every hex currently previewed.
            if (GInputs.action.IsKeyUp())
                Build_IFP(c, indexInSelection, ref coordsJustBuilt);
        }
        
        // coordsJustBuilt starts negative, so the method returns true only if at least one build
        // happened during this call.
        return coordsJustBuilt.Positive;
    }

    public virtual bool Update_IfSelected(int2 coords, int indexInSelection)
    {
        return false;
    }

    public virtual void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
    {
    }

    public virtual void Update_IfGlobal(int2 coords, GameObject model)
    {
    }

    public virtual void Update01s(int2 coords)
    {
    }
    
    public virtual void Update10s_Planet(int2 coords, float period)
    {
    }

    public virtual void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
    {
        // The content id is cleared before the notifications, so listeners see the hex already
        // empty.
        GHexes.contentId[coords.x, coords.y] = 0;
        SSingleton<SItems>.Inst.OnChangeContent(this, coords, EModification.removed);
        SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.ContentChanged | SViewArea.FlagsUpdate.CoveredRedoMinerals | SViewArea.FlagsUpdate.RedoMinerals | SViewArea.FlagsUpdate.Neighbors);
        SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords);              // 1 neighbor (to visually disable coastAbove, and minerals)
        SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxBuildings(coords);         // 7 neighbors

        if (damHeight != 0)
            SSingleton<SViewWater>.Inst.UpdateWaterAltitudeChanged(coords);

        if (fx)
            SpawnDestroyFX(coords);

        // The neighbour tiles of a 7-hex item are removed after the centre.
        Destroy7HexNeiIFP(coords, true, fx);
    }

    public void Destroy7HexNeiIFP(int2 coords, bool dumpContainers = true, bool fx = false)
    {
        if (is7Hex)
        {
            int nbNeis = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
            for (int i = 0; i < nbNeis; i++)
            {
                // A neighbour is removed only if its Get7HexCenter points back at this hex, so
                // tiles belonging to an adjacent 7-hex item stay.
                CItem_ContentNei itemNei = SSingleton<SWorld>.Inst.GetContent(_neis[i]) as CItem_ContentNei;
                if (itemNei != null && itemNei.Get7HexCenter(_neis[i]) == coords)
                    GItems.itemNei.Destroy(_neis[i], dumpContainers, fx);
            }
        }
    }

    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        GHexes.contentId[coords.x, coords.y] = id;
        // Data and stacks are reset; Build_IFP reads the old stacks before calling Build so that
        // stock items can carry them over.
        GHexes.contentData[coords.x, coords.y] = 0;
        GHexes.stacks[coords.x, coords.y] = null;
        SSingleton<SItems>.Inst.OnChangeContent(this, coords, EModification.replaced);

        BuildFinalize(coords, fx);
        // Neighbour tiles are built with selection index -1.
        if (is7Hex)
        {
            int nbNeis = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
            for (int i = 0; i < nbNeis; ++i)
                GItems.itemNei.Build(_neis[i], -1, fx);
        }
    }

    public virtual void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        if (models != null)
        {
            CTransform hexTransform = SSingleton<SWorld>.Inst.GetHexTransform(coords, isFloatable);
            // The model choice and rotation come from randoms seeded by the hex coords, so a
            // respawned hex shows the same model and orientation.
            int index = SMisc.RandomInt(coords.x, coords.y, 0, 0);
            GameObject modelGO = models.GetAt(index);
            Transform trs = Instantiate(modelGO, hexTransform.pos, hexTransform.rot, parentTr).transform;
            // A random sixth-turn applies only when forcedOrientation is negative and the model
            // name lacks the suffix; otherwise forcedOrientation is used as degrees. For example,
            // random 0.55 gives (int)3.3 = 3, which is 180°.
            trs.Rotate(0f, forcedOrientation < 0 && !modelGO.name.EndsWith("FixedOrientation") ? (int)(SMisc.Random(coords.x, coords.y, 0, 0) * 6) * 60 : forcedOrientation, 0f, Space.Self);

            hexModelsTrs.Add(trs);
        }

        // Runs with updateAtBuild true even when no model was spawned.
        Update_IfVisible(coords, hexModelsTrs, true);
    }

    public virtual void OnNewlyVisible(List<Transform> hexModelsTrs, int2 coords)
    {
        // The first model of a floatable item is snapped to the surface height when the hex
        // becomes visible.
        if (isFloatable && hexModelsTrs != null && hexModelsTrs.Count > 0)
            hexModelsTrs[0].position = SSingleton<SWorld>.Inst.GetPosAbove(coords, 0f, true);
    }

    public virtual void OnDrag(int2 from, int2 to)
    {
    }

    public virtual bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
    {
        CItem_Content oldItemNotNei;
        // Every 7-hex neighbour must pass first; the recursive flag stops the neighbours from
        // checking their own neighbours.
        if (is7Hex && !isRecursiveCall)
        {
            int nbNeis = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
            for (int i = 0; i < nbNeis; ++i)
                if (!IsBuildable(_neis[i], simulateShift, true))
                    return false;
        }
        // This reads the hex's current content, which is compared below against this item,
        // CItem_ContentNei and is7Hex.
        oldItemNotNei = SSingleton<SWorld>.Inst.GetContent(coords);

        // In Drag mode one extra count is allowed, so an item with nbOwned 0 can still be moved.
        // Rebuilding over the same item also passes. The last two terms refuse to overwrite any
        // part of a 7-hex item.
        return coords.Positive && GHexes.IsHex(coords) && (isBuildableOnMountains || !GHexes.IsMountain(coords))
            // Check item count
            && (nbOwned + (GScene3D.actionMode == GScene3D.ActionModes.Drag ? 1 : 0) > 0 || oldItemNotNei == this || GGame.AllFree || isFree)
            // Is buildable near water
            && (isBuildableInWater || GHexes.water[coords.x, coords.y] < waterLevelStopBuildings || GGame.debugDevMode)
            // Check if needs shift
            && !(NeedShiftToOverwrite(coords) && !(GInputs.shift.IsKey() || simulateShift))
            && !(oldItemNotNei is CItem_ContentNei)
            && (oldItemNotNei == null || !oldItemNotNei.is7Hex);
    }

    public virtual string GetBuildFailedInfosMessageId(int2 coords)
    {
		CItem_Content oldItemNotNei = SSingleton<SWorld>.Inst.GetContent(coords);

		bool isOverMountain = !isBuildableOnMountains && GHexes.IsMountain(coords);
		bool notEnoughItem = nbOwned <= 0 && oldItemNotNei != this && !GGame.AllFree && !isFree;
		bool tooWater = !isBuildableInWater && GHexes.water[coords.x, coords.y] >= waterLevelStopBuildings && !GGame.debugDevMode;
		// The shift message is suppressed when the mountain message already applies.
		bool needshift = !isOverMountain && NeedShiftToOverwrite(coords) && !GInputs.shift.IsKey();

		// Checks run in fixed priority, and the first match wins. Null is returned for failures
		// with no message, such as a neighbour tile, and then only the error sound plays.
		if (isOverMountain)
			return "Message_BuildOverMountain";
		else if (notEnoughItem)
			return "Message_NotEnoughItem";
		else if (tooWater)
			return "Message_TooMuchWater";
		else if (needshift)
			return "Message_NeedShiftToOverwrite";
        else if (is7Hex && coords == GScene3D.mouseoverCoords)
        {
            // For a 7-hex item under the cursor, the first failing neighbour's message is
            // reported.
            int nbNeis = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
            for (int i = 0; i < nbNeis; ++i)
            {
                string message = GetBuildFailedInfosMessageId(_neis[i]);
                if (!string.IsNullOrEmpty(message))
                    return message;
            }
        }
        return null;
    }

    public bool Build_IFP(int2 coords, int indexInSelection, ref int2 coordsJustBuilt, bool addToHistory = true, bool fx = true)
    {
        bool built = false;
        CItem_Content oldItemNotNei = SSingleton<SWorld>.Inst.GetContent(coords);
        // The old owned count is captured before Build, which may change it.
        int oldItemNb = oldItemNotNei != null ? oldItemNotNei.nbOwned : 0;
        if (IsBuildable(coords))
        {
            bool recordOld = addToHistory && oldItemNotNei != null;
            // The old content is snapshotted before Build overwrites the hex.
            SSelection.SelectedContent oldContent = recordOld ? new SSelection.SelectedContent(coords) : default;

            CStacks oldStack = GHexes.stacks[coords.x, coords.y];
            Build(coords, indexInSelection, fx);
            built = true;
            if (recordOld && SSingleton<SWorld>.Inst.GetContent(coords) == this) // mouveup may not have OK build (from invalidcontenttype warning)
                SSingleton<SHistory>.Inst.historyBuild.doing.Add(oldContent, SHistory.ActionType.Destroyed);

            // Keep old stacks (at least for stockpiles)
            CStacks newStack = GHexes.stacks[coords.x, coords.y];
            // A stockpile can merge the stacks that existed before the rebuild into its new ones.
            if (this is CItem_ContentStock)
                (this as CItem_ContentStock).KeepOldStacks_IFP(oldStack, newStack);

            coordsJustBuilt = coords;
            if (addToHistory)
                SSingleton<SHistory>.Inst.historyBuild.doing.Add(new SSelection.SelectedContent(coords), SHistory.ActionType.Built);

            // The overwritten item is refunded once, unless it is this same item with a zero
            // count; for example, replacing an item that has nbOwned 2 raises it to 3.
            if (oldItemNotNei != null && SSingleton<SWorld>.Inst.GetContent(coords) == this // Build Succeed ! (if not valid it can't destroy old content)
                && GItems.refundItemsOnDestroy && (oldItemNotNei != this || oldItemNb != 0))
                oldItemNotNei.nbOwned++;
        }
        else
        {
            string message = GetBuildFailedInfosMessageId(coords);

            if (!string.IsNullOrEmpty(message))
                SSceneUIOverlay.Inst.ShowMessage(SLoc.Get(message), SSceneUIOverlay.MessageType.Normal, 5f, 5f);

            GAudio.buildError.Play(int2.negative);
        }

        return built;
    }

    /// <summary>
    /// Shift is needed only for different, non-auto-destructible content outside this item's
    /// upgrade family. Siblings sharing a non-null upgradeOfItem need no shift, but two items that
    /// both have a null upgradeOfItem do.
    /// </summary>
    private bool NeedShiftToOverwrite(int2 coords)
    {
        CItem_Content oldItemNotNei = SSingleton<SWorld>.Inst.GetContent(coords);
        return oldItemNotNei != null && oldItemNotNei != this && !oldItemNotNei.isDestructibleAuto
            && oldItemNotNei.upgradeOfItem != this && oldItemNotNei != upgradeOfItem && (oldItemNotNei.upgradeOfItem != upgradeOfItem || upgradeOfItem == null);
    }
}
