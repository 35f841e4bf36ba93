/*
 * Keeps the current hex selection as a list of SelectedContent snapshots and provides the
 * operations on it: select, unselect, destroy, cut, copy, paste, mirror and rotate. The Select
 * overloads resolve each coordinate first: neighbor-type content snaps to its 7-hex center, and a
 * way segment resolves to the first stop of its line. Selected and unselected items are notified,
 * and the mouseover is refreshed. ComputeSelectionData chooses a center hex and fills each entry's
 * relative coords and way-neighbor bitmask. CopySelectionToClipboard serializes those fields, and
 * CreateSelectionFromClipboard reads them back as detached entries with negative coords.
 * GHexes.version stamps, bumped from GWorld.hexesVersionCounter, act as per-call marks for
 * membership tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SSelection : SSingleton<SSelection>
{
    /// <summary>
    /// In the single-coordinate Select, INTERSECT removes a hex that is already selected, and any
    /// other type leaves it alone. REPLACE only has an effect in the list overload, which clears
    /// the selection first.
    /// </summary>
    public enum Type
    {
        ADD,
        REPLACE,
        INTERSECT
    }

    public bool hasChangedLastFrame;
    public controlValue<int> controlHasChanged;

    public int2 GetSelectionFirstCoords()
    {
        // Returns int2.negative when nothing is selected.
        return selection.Count > 0 ? selection[0].coords : int2.negative;
    }

    public CItem GetSelectionFirstItem()
    {
        return selection.Count > 0 ? selection[0].item : null;
    }

    public string GetDebug()
    {
        string debug = "";
        foreach (SelectedContent c in selection) debug += c.GetDebug() + " | ";
        return debug;
    }

    /// <summary>
    /// Adds weighted coords and item id for each entry, so the order of entries does not change the
    /// result. For example, one entry at (1,2) with item id 3 gives 1700021 + 5000018 + 10500051 =
    /// 17200090.
    /// </summary>
    public int GetHash()
    {
        int hash = 0;
        for (int s = 0; s < selection.Count; s++)
            hash += selection[s].coords.x * 1700021 + selection[s].coords.y * 2500009 + (selection[s].item?.id ?? 0) * 3500017;
        return hash;
    }

    /// <summary>
    /// Snapshot of one selected hex. Negative coords mean the entry is not tied to a map hex; such
    /// entries are either detached or built from clipboard data.
    /// </summary>
    public class SelectedContent
    {
        public CItem item;
        public uint data;
        public int2 coords = int2.negative;
        public int2 coordsFrom = int2.negative;
        public int2 relativeCoords = int2.zero;
        public CStacks stacks;
        public byte wayNeis;
        public float altitude;
        public ushort groundData;
        public byte groundId;

        /// <summary>
        /// Reads the hex's current item, data, altitude and ground fields, and clones its stacks.
        /// For negative coords, only coords is set and item stays null.
        /// </summary>
        public SelectedContent(int2 coords)
        {
            this.coords = coords;
            if (coords.Negative) return;
            item = SSingleton<SWorld>.Inst.GetContentOrGround(coords);
            data = GHexes.contentData[coords.x, coords.y];
            stacks = GHexes.stacks[coords.x, coords.y]?.Clone();

            altitude = GHexes.altitude[coords.x, coords.y];
            groundData = GHexes.groundData[coords.x, coords.y];
            groundId = GHexes.groundId[coords.x, coords.y];
        }

        /// <summary>
        /// Builds an entry from clipboard data. It has relative coords only, so coords keeps its
        /// int2.negative default. Altitude is float.MinValue rather than a captured value.
        /// </summary>
        public SelectedContent(byte itemId, uint data, int2 relativeCoords, CStacks stacks, byte wayNeis)
        {
            item = GItems.items[itemId];
            this.data = data;
            this.relativeCoords = relativeCoords;
            this.stacks = stacks;
            this.wayNeis = wayNeis;
            altitude = float.MinValue;
        }

        /// <summary>
        /// Copies coords, data, item, stacks, altitude and ground fields. It does not copy
        /// relativeCoords, coordsFrom or wayNeis, and the stacks reference is shared with the
        /// source.
        /// </summary>
        public SelectedContent(SelectedContent other)
        {
            coords = other.coords;
            data = other.data;
            item = other.item;
            stacks = other.stacks;
            altitude = other.altitude;
            groundData = other.groundData;
            groundId = other.groundId;
        }

        public string GetDebug()
        {
            return $"{coords} rel={relativeCoords} item={item?.codeName} GetContent()={SSingleton<SWorld>.Inst.GetContent(coords)?.codeName}";
        }
    }

    public List<SelectedContent> selection = new List<SelectedContent>();

    public void Select(int2 coords, bool skipLine = false, Type selectionType = Type.ADD, bool refresh = true)
    {
        // if selected hex is less than 7, we add the center instead
        CItem_ContentNei contentNei = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentNei;
        // The content at the clicked hex is replaced by its 7-hex center, so any cell of such
        // content maps to one selection entry.
        if (contentNei != null)
            coords = contentNei.Get7HexCenter(coords);

        // if selected hex is a way, add the whole line
        CItem_Way wayItem = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_Way;
        if (wayItem != null && !skipLine)
        {
            // Fills GScene3D.mouseoverLines with the lines through this hex. A non-stop way hex is
            // then replaced by the first stop of the first line; clicking a stop keeps the stop
            // itself.
            SSingleton<SWays>.Inst.SetMouseoverLinesAtCoord(coords, GScene3D.mouseoverLines);

            if (wayItem is CItem_WayStop == false && GScene3D.mouseoverLines.Count > 0)
                coords = GScene3D.mouseoverLines[0].stops[0].coords;
        }

        // Duplicates are never added, because coords are compared after the snapping above. Under
        // INTERSECT, a repeated hex is toggled off.
        if (selection.FindIndex(x => x.coords == coords) >= 0)
        {
            if (selectionType == Type.INTERSECT)
                Unselect(coords);

            return;
        }

        // The snapshot is taken at the resolved coords, not at the coords originally passed in.
        SelectedContent sc = new SelectedContent(coords);
        selection.Add(sc);
        sc.item?.OnSelectItem(coords);

        if (refresh) // if no refresh several calls to the function are more efficient
        {
            // Cleaning only happens with two or more entries. A single non-multi-selectable item
            // can be selected alone, but it is dropped once another hex joins.
            if (selection.Count > 1)
                CleanSelection();

            SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
        }
    }
    /// <summary>
    /// Each hex is added with refresh off, then cleanup and the mouseover refresh run once at the
    /// end. The selection type is passed through, so INTERSECT still toggles hexes that are already
    /// selected.
    /// </summary>
    public void Select(List<int2> coords, bool skipLine = false, Type selectionType = Type.REPLACE)
    {
        if (selectionType == Type.REPLACE)
            UnselectAll();

        for (int c = 0; c < coords.Count; c++)
            Select(coords[c], skipLine, selectionType: selectionType, refresh: false);

        if (selection.Count > 1)
            CleanSelection();

        SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
    }

    /// <summary>
    /// Re-selects by the stored coords only, with skipLine true so way entries keep their exact
    /// hexes instead of jumping to a line's first stop.
    /// </summary>
    public void Select(List<SelectedContent> selectedContents)
    {
        for (int c = 0; c < selectedContents.Count; c++)
            Select(selectedContents[c].coords, skipLine: true, refresh: false);

        if (selection.Count > 1)
            CleanSelection();

        SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
    }

    public bool IsSelected(int2 coords)
    {
        for (int s = 0; s < selection.Count; s++)
        {
            if (selection[s].coords == coords)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Notifies whatever content is currently at coords. With refresh off, the entry is not removed
    /// from the list; the list overload removes entries in bulk afterwards.
    /// </summary>
    public void Unselect(int2 coords, bool refresh = true)
    {
        SSingleton<SWorld>.Inst.GetContent(coords)?.OnUnselectItem(coords);

        if (refresh)
        {
            selection.RemoveAll(x => x.coords == coords);
            SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
        }
    }

    public void Unselect(List<int2> coords)
    {
        // A fresh version stamp marks every hex to remove. A single RemoveAll then matches entries
        // by stamp instead of scanning the list once per coordinate.
        int version = ++GWorld.hexesVersionCounter;
        for (int c = 0; c < coords.Count; c++)
        {
            Unselect(coords[c], refresh: false);
            GHexes.version[coords[c].x, coords[c].y] = version;
        }

        selection.RemoveAll(x => GHexes.version[x.coords.x, x.coords.y] == version);

        SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
    }

    public void UnselectAll()
    {
        // Notifies through the item stored in each entry, not the world content at its coords.
        for (int c = 0; c < selection.Count; c++)
            selection[c].item?.OnUnselectItem(selection[c].coords);

        selection.Clear();
        SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
    }

    /// <summary>
    /// An empty selection returns true. Any entry whose item is not CItem_Content, such as ground,
    /// blocks dragging.
    /// </summary>
    public bool CanDragSelection()
    {
        for (int s = 0; s < selection.Count; s++)
        {
            CItem_Content c = selection[s].item as CItem_Content;
            if (c == null || c.preventDrag)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Same rule as CanDragSelection, but checked against preventDuplicate.
    /// </summary>
    public bool CanCopySelection()
    {
        for (int s = 0; s < selection.Count; s++)
        {
            CItem_Content c = selection[s].item as CItem_Content;
            if (c == null || c.preventDuplicate)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Reusable buffer for GetNeighborsCoords in ComputeWayNeiInfos. It holds up to 7 entries, so
    /// neighbor bits fit in a byte.
    /// </summary>
    private int2[] _neis = new int2[7];
    public void CleanSelection()
    {
        // Drops every entry whose current content fails CanAddToMultiSelection. Ground-only hexes
        // are dropped because GetContent yields no content for them.
        selection.RemoveAll(x => CanAddToMultiSelection(x.coords) == false);
    }

    public bool CanAddToMultiSelection(int2 c)
    {
        CItem_Content content = SSingleton<SWorld>.Inst.GetContent(c);
        return content != null && content.IsSelectable(c) && content.isMultiSelectable;
    }

    /// <summary>
    /// Compares neighbors by item reference. Empty and single-entry selections count as one type.
    /// </summary>
    public bool IsOnlyOneType()
    {
        for (int s = 1; s < selection.Count; s++)
        {
            if (selection[s - 1].item != selection[s].item)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns int2.negative for an empty selection. Otherwise it refreshes each entry from the
    /// world and returns the chosen center, which the relative coords are measured from.
    /// </summary>
    public int2 ComputeSelectionData()
    {
        if (selection.Count == 0)
            return int2.negative;

        int2 center = ComputeCenter();
        // All selected hexes are stamped before any entry is processed, so ComputeWayNeiInfos can
        // check neighbors that come later in the list.
        int version = ++GWorld.hexesVersionCounter;


        // compute new versions to find selected items
        for (int c = 0; c < selection.Count; c++)
        {
            if (selection[c].coords.Positive)
                GHexes.version[selection[c].coords.x, selection[c].coords.y] = version;
        }

        for (int s = 0; s < selection.Count; s++)
        {
            SelectedContent select = selection[s];
            // Detached entries are logged and left unchanged.
            if (select.coords.Negative)
            {
                Debug.LogError("try to compute selection " + select.GetDebug());
                continue;
            }

            select.item = SSingleton<SWorld>.Inst.GetContentOrGround(selection[s].coords);
            select.data = GHexes.contentData[selection[s].coords.x, selection[s].coords.y];
            select.stacks = GHexes.stacks[selection[s].coords.x, selection[s].coords.y];
            select.relativeCoords = ComputeRelativeCoords(select.coords, center);
            select.wayNeis = ComputeWayNeiInfos(select.coords, select.item, version);
        }

        return center;
    }

    public void Detach()
    {
        // Unties entries from their hexes while keeping item, data and relative coords.
        // DestroySelection and CutSelection skip entries with negative coords.
        for (int c = 0; c < selection.Count; c++)
            selection[c].coords = int2.negative;

        SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
    }

    /// <summary>
    /// Inverse of ComputeRelativeCoords. Rows are offset directly, and targets on row 0 or past the
    /// last row give int2.negative. Columns are walked one valid hex at a time. For example, center
    /// (10,5) with relative (2,1) gives row 6; both rows are odd, so x becomes 3, and the walk
    /// makes three steps right from (10,6).
    /// </summary>
    public int2 GetCoordsTranslated(int2 relativeCoords, int2 center)
    {
        if (center.Negative)
            return int2.negative;

        int2 target = center;
        target.y += relativeCoords.y;
        if (target.y >= GWorld.size.y || target.y <= 0)
            return int2.negative;

        if (center.y % 2 != 0 && relativeCoords.y % 2 != 0)
            relativeCoords.x++;

        if (!GHexes.IsHex(target))
            target = SSingleton<SWorld>.Inst.GetNextValidCoords(target, 1);

        for (int c = 0; c < Mathf.Abs(relativeCoords.x); c++)
            target = SSingleton<SWorld>.Inst.GetNextValidCoords(target, relativeCoords.x < 0 ? -1 : 1);

        return target;
    }

    /// <summary>
    /// Counts the hex cells, not raw columns, between coords and the center column on coords' row,
    /// wrapping with SMisc.Mod. The sign of SMisc.DistanceSignedLooped picks the step direction,
    /// and ret.x is reduced by the signed step at each hex reached.
    /// </summary>
    private int2 ComputeRelativeCoords(int2 coords, int2 center)
    {
        int2 size = GWorld.size;
        int2 ret = new int2(0, coords.y - center.y);
        int2 current = new int2(center.x, coords.y);
        int moveOffset = SMisc.DistanceSignedLooped(coords.x, center.x, size.x) > 0 ? 1 : -1;
        if (!GHexes.IsHex(current))
            current = SSingleton<SWorld>.Inst.GetNextValidCoords(current, 1);

        while (coords.x != current.x)
        {
            coords.x = SMisc.Mod(coords.x + moveOffset, size.x);
            if (GHexes.IsHex(coords))
                ret.x -= moveOffset;
        }

        // Offsets the odd-row shift so that GetCoordsTranslated, which adds one in the same case,
        // returns the original hex.
        if (center.y % 2 != 0 && coords.y % 2 == 0)
            ret.x--;

        return ret;
    }

    /// <summary>
    /// Sets bit n when neighbor n holds the same way item and carries this call's version stamp,
    /// that is, when it is also selected. Items that are not ways get 0.
    /// </summary>
    private byte ComputeWayNeiInfos(int2 coords, CItem item, int version)
    {
        byte wayInfos = 0;
        if (item is CItem_Way)
        {
            for (int n = 0, nbNeighbors = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, false); n < nbNeighbors; n++)
            {
                if (SSingleton<SWorld>.Inst.GetContent(_neis[n]) == item && GHexes.version[_neis[n].x, _neis[n].y] == version)
                    wayInfos |= (byte)(1 << n);
            }
        }

        return wayInfos;
    }

    /// <summary>
    /// The center row is the integer midpoint of the lowest and highest rows; rows 3 and 8 give 5.
    /// The column is searched in both directions from the first entry's column, keeping the hex
    /// with the smallest worst-case distance.
    /// </summary>
    private int2 ComputeCenter()
    {
        int2 ret = selection[0].coords;
        int minY = ret.y;
        int maxY = ret.y;

        for (int s = 0; s < selection.Count; s++)
        {
            int2 coords = selection[s].coords;
            minY = Mathf.Min(minY, coords.y);
            maxY = Mathf.Max(maxY, coords.y);
        }

        ret.y = (minY + maxY) / 2;

        float centerDist = float.MaxValue;
        // The rightward search starts at the first entry's own column. The leftward search starts
        // one column to its left, so that column is not evaluated twice.
        FindBestCenterX(new int2(selection[0].coords.x, ret.y), 1, ref ret, ref centerDist);
        FindBestCenterX(new int2(selection[0].coords.x - 1, ret.y), -1, ref ret, ref centerDist);
        return ret;
    }

    /// <summary>
    /// Scans at most the world width, evaluating only hex cells. It stops at the first hex whose
    /// score is worse than the best so far; equal scores still move the center. The Mod lets a
    /// start of -1 wrap to the last column.
    /// </summary>
    private void FindBestCenterX(int2 coord, int offset, ref int2 center, ref float centerDist)
    {
        coord.x = SMisc.Mod(coord.x, GWorld.size.x);

        for (int x = 0; x < GWorld.size.x; x++)
        {
            if (GHexes.HasFlag(coord, GHexes.Flag.IsHex))
            {
                float newDist = ComputeDistToCenter(coord);
                if (newDist > centerDist)
                    break;

                center = coord;
                centerDist = newDist;
            }
            coord = SSingleton<SWorld>.Inst.GetNextValidCoords(coord, offset);
        }
    }

    /// <summary>
    /// Returns the largest squared world-space distance from the candidate to any selected hex.
    /// Minimizing it gives the hex whose farthest selected hex is nearest.
    /// </summary>
    private float ComputeDistToCenter(int2 coord)
    {
        float worst = 0;
        for (int s = 0; s < selection.Count; s++)
            worst = Mathf.Max(worst, (GHexes.Pos(selection[s].coords) - GHexes.Pos(coord)).sqrMagnitude);

        return worst;
    }

    public void DestroySelection()
    {
        for (int s = 0; s < selection.Count; s++)
        {
            if (selection[s].coords.Negative)
                continue;

            // The second lookup passes true. When only that lookup finds destroyable content,
            // nothing is destroyed and the shift-needed message is shown.
            CItem_Content o = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetDeletableContent(selection[s].coords);
            CItem_Content other = SSceneSingleton<SSceneHud_ItemsBars>.Inst.GetDeletableContent(selection[s].coords, true);
            if (o != null && o.preventDestroy == false)
            {
                // A snapshot of the hex goes into history before it is destroyed, so the record
                // holds its item, data and stacks.
                SHistory.Inst.historyBuild.doing.Add(new SelectedContent(selection[s].coords), SHistory.ActionType.Destroyed);
                o.Destroy(selection[s].coords);
                // Destroyed entries are marked with negative coords and removed in one pass after
                // the loop.
                selection[s].coords = int2.negative;
                if (GItems.refundItemsOnDestroy)
                    o.nbOwned++;
            }
            else if (other != null && other.preventDestroy == false)
                SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_NeedShiftToDestroy"), SSceneUIOverlay.MessageType.Normal, 5, 2);
        }

        selection.RemoveAll(x => x.coords.Negative);
        SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
        SSceneSingleton<SScene3D>.Inst.ResetAction();
    }

    /// <summary>
    /// Removes each attached entry's content from the world and credits the item back through
    /// nbOwned. The entries keep their coords, item and stacks, so CancelCut can rebuild them.
    /// </summary>
    public void CutSelection()
    {
        for (int s = 0; s < selection.Count; s++)
        {
            if (selection[s].coords.Negative)
                continue;

            (selection[s].item as CItem_Content).Destroy(selection[s].coords, false, false);
            selection[s].item.nbOwned++;
            SSingleton<SViewArea>.Inst.OnChangeHex(selection[s].coords, SViewArea.FlagsUpdate.All);
        }
    }

    public void CancelCut()
    {
        for (int s = 0; s < selection.Count; s++)
        {
            if (selection[s].coords.Negative)
                continue;

            int2 c = selection[s].coords;
            (selection[s].item as CItem_Content).Build(c, s, false);
            GHexes.stacks[c.x, c.y] = selection[s].stacks;
        }
    }

    /// <summary>
    /// Per-codeName record for the clipboard header: the item id, plus a map from recipe hash to
    /// recipe index for factories.
    /// </summary>
    private class ItemInfos
    {
        public byte id;
        public Dictionary<string, int> recipePairs = new Dictionary<string, int>();
    }

    /// <summary>
    /// Writes an int item-table count; for each name, a string, a byte id, an int pair count and
    /// (string hash, int index) pairs. Then it writes an int entry count; for each entry, a byte
    /// id, uint data, int2 relative coords, byte wayNeis, a byte stack count and one byte item id
    /// per stack, with 0 for an empty slot. The bytes are CLZF2-compressed, base64-encoded and
    /// prefixed with a name and the build number.
    /// </summary>
    public void CopySelectionToClipboard(bool exportToClipboard = false)
    {
        Dictionary<string, ItemInfos> itemInfos = new Dictionary<string, ItemInfos>();
        for (int i = 0; i < selection.Count; i++)
        {
            CItem_WayStop stop = selection[i].item as CItem_WayStop;
            if (stop != null)
                selection[i].item = stop.itemVehicle.wayDefault; // ensure we keep a way

            if (selection[i].item != null)
            {
                string itemName = selection[i].item.codeName;
                if (itemInfos.ContainsKey(itemName) == false)
                    itemInfos[itemName] = new ItemInfos();

                itemInfos[itemName].id = selection[i].item.id;

                if (selection[i].item is CItem_ContentFactory factory)
                {
                    int recipe = factory.dataRecipe.GetValue(selection[i].data);
                    CRecipe r = factory.recipes[recipe];
                    itemInfos[itemName].recipePairs[r.GetRecipeHash()] = recipe;
                }

                if (selection[i].stacks != null)
                {
                    CStack[] stacks = selection[i].stacks.stacks;
                    for (int j = 0; j < stacks.Length; j++)
                    {
                        if (stacks[j].item != null)
                        {
                            string name = stacks[j].item.codeName;
                            // Items found in stacks are added to the table too, so paste can remap
                            // stack ids by codeName.
                            if (stacks[j].item.id >= 0 && !itemInfos.ContainsKey(name))
                                itemInfos[name] = new ItemInfos() { id = stacks[j].item.id };
                        }
                    }
                }
            }
        }

        // Entries with no item cannot be written. They are removed, and the count is reported to
        // the player.
        int nbRemoved = selection.RemoveAll(x => x.item == null);
        if (nbRemoved > 0)
            SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CantCopy", nbRemoved), SSceneUIOverlay.MessageType.Normal, 5, 2);

        MemoryStream stream = new MemoryStream();
        CBinaryWriter s = new CBinaryWriter(stream);
        s.Write(itemInfos.Count);
        foreach (var (name, infos) in itemInfos)
        {
            s.Write(name);
            s.Write(infos.id);
            s.Write(infos.recipePairs.Count);

            foreach (var (hash, newRecipe) in infos.recipePairs)
            {
                s.Write(hash);
                s.Write(newRecipe);
            }
        }

        s.Write(selection.Count);

        for (int i = 0; i < selection.Count; i++)
        {
            s.Write(selection[i].item.id);
            s.Write(selection[i].data);
            s.Write(selection[i].relativeCoords);
            s.Write(selection[i].wayNeis);

            byte nbStacks = (byte)(selection[i].stacks?.stacks.Length ?? 0);
            s.Write(nbStacks);
            for (int j = 0; j < nbStacks; j++)
                s.Write(selection[i].stacks.stacks[j].item?.id ?? (byte)0);
        }

        byte[] compressedData = SCompressor_CLZF2.Compress(stream.ToArray());
        Clipboard.storedData = $"PlanBTerraform_{SBuildInfos.GetBuild()}_" + Convert.ToBase64String(compressedData);
        // Without this flag, the data is only kept in Clipboard.storedData for in-game paste.
        if (exportToClipboard)
        {
            Clipboard.Send();
            SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CopyToClipboard"), SSceneUIOverlay.MessageType.Normal, 5, 2);
        }
    }

    /// <summary>
    /// Reverses CopySelectionToClipboard. It returns false on empty input and on any parse or
    /// lookup failure; failures also clear the selection and show a message. On success, the
    /// selection holds detached entries with relative coords, and the action mode is set to
    /// Duplicate.
    /// </summary>
    public bool CreateSelectionFromClipboard(bool importFromClipboard = false)
    {
        string textData = importFromClipboard ? Clipboard.Receive() : Clipboard.storedData;
        if (string.IsNullOrEmpty(textData))
            return false;

        ComputeSelectionData();

        string log = "CLIPBOARD IMPORT\n";
        try
        {
            int versionNameBegin = textData.IndexOf('_');
            int versionNameEnd = textData.IndexOf('_', versionNameBegin + 1);
            // The text between the first two underscores is parsed as the build number, and
            // everything after the second underscore is the payload.
            int buildVersion = int.Parse(textData[(versionNameBegin + 1)..versionNameEnd]);

            textData = textData[(versionNameEnd + 1)..];
            byte[] compressedData = System.Convert.FromBase64String(textData);
            byte[] decompressed = SCompressor_CLZF2.Decompress(compressedData);

            CBinaryReader stream = new CBinaryReader(new MemoryStream(decompressed));

            Dictionary<int, int> itemIdTranslation = new Dictionary<int, int>();
            Dictionary<string, int> hashRecipeTranslation = new Dictionary<string, int>();
            UnselectAll();

            log += $"buildversion = {buildVersion}\n";
            {
                int nbSavedData = stream.ReadInt32();
                for (int i = 0; i < nbSavedData; i++)
                {
                    string oldCodeName = stream.ReadString();
                    byte oldId = stream.ReadByte();
                    // Items are matched by codeName first. If no match is found (-1) or the match
                    // is index 0, the saved id is used when it is within range.
                    int itemId = GItems.items.FindIndex(x => x != null && x.codeName == oldCodeName);
                    if (itemId <= 0 && oldId < GItems.items.Count)
                        itemId = oldId;

                    // The map is keyed by the saved id, so both entry ids and stack ids written at
                    // copy time can be translated.
                    itemIdTranslation[oldId] = itemId;
                    if (itemId != oldId)
                        log += $"Convert item {oldId} to {itemId}\t (savedName={oldCodeName}\t itemName={(itemId > 0 && itemId < GItems.items.Count ? GItems.items[itemId].codeName : "")})\n";

                    int count = stream.ReadInt32();
                    for (int j = 0; j < count; j++)
                    {
                        string oldRecipeHash = stream.ReadString();
                        int currentRecipe = stream.ReadInt32();
                        if (GItems.items[itemId] is CItem_ContentFactory factory)
                        {
                            int recipe = Array.FindIndex(factory.recipes, x => x.GetRecipeHash() == oldRecipeHash);
                            // The key is the hash of the recipe at the saved index in the current
                            // recipe list. The value is the current index of the recipe whose hash
                            // matches the saved hash, or the saved index when none matches.
                            hashRecipeTranslation[factory.recipes[currentRecipe].GetRecipeHash()] = recipe >= 0 ? recipe : currentRecipe;
                            if (recipe != currentRecipe)
                                log += $"Convert recipe {currentRecipe} to {recipe}\t (savedHash={oldRecipeHash}\t itemName={(itemId > 0 && itemId < GItems.items.Count ? GItems.items[itemId].codeName : "")})\n";
                        }
                    }
                }
            }

            Debug.Log(log);

            {
                int nbRead = stream.ReadInt32();
                for (int i = 0; i < nbRead; i++)
                {
                    // Any id missing from the table throws here and is handled by the catch below.
                    byte id = (byte)itemIdTranslation[stream.ReadByte()];
                    uint newData = stream.ReadUInt32();
                    int2 coords = stream.Readint2();
                    byte wayNeis = stream.ReadByte();

                    byte nbStacks = stream.ReadByte();
                    CStacks stacks = null;
                    if (nbStacks > 0)
                    {
                        stacks = new CStacks(GItems.items[id] as CItem_ContentStock);
                        for (int j = 0; j < nbStacks; j++)
                        {
                            byte oldStackId = stream.ReadByte();
                            // Stack id 0 marks an empty slot, which stays empty.
                            if (oldStackId > 0)
                            {   
                                int stackId = itemIdTranslation[oldStackId];
                                stacks.stacks[j].item = GItems.items[stackId];
                            }
                        }
                    }

                    if (GItems.items[id] is CItem_ContentFactory factory2)
                    {

                        factory2.GetRecipe(newData);
                        // The hash of the recipe stored in data is looked up in the translation
                        // map, and the data is rewritten to the translated recipe index.
                        string hash = factory2.GetRecipe(newData).GetRecipeHash();
                        if (hashRecipeTranslation.ContainsKey(hash))
                            factory2.dataRecipe.SetValue(ref newData, hashRecipeTranslation[hash]);
                    }

                    selection.Add(new SelectedContent(id, newData, new int2(coords.x, coords.y), stacks, wayNeis));
                }
            }

            GScene3D.actionMode = GScene3D.ActionModes.Duplicate;
            return true;
        }
        catch (Exception e)
        {
            Debug.LogWarning($"{e.Message}\nLog found: {log}");
            selection.Clear();
            SSceneSingleton<SScene3D>.Inst.RefreshMouseOver();
            SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_PasteFromClipboardInvalid"), SSceneUIOverlay.MessageType.Normal, 5, 2);
            return false;
        }
    }

    public void Mirror()
    {
        foreach (SelectedContent c in selection)
        {
            // Swaps the x and z cube axes and keeps y, which reflects the offset. Only x and y are
            // passed back to CubeToCoords.
            var (x, y, z) = SMisc.CoordsToCube(c.relativeCoords);
            (x, z) = (z, x);
            c.relativeCoords = SMisc.CubeToCoords(x, y);

            if (c.item is CItem_ContentDamPump damPump)
            {
                // Dam pump directions are reflected in pairs: 0 and 3, 1 and 2, 4 and 5.
                int p = damPump.dataDirection.GetValue(c.data);
                int newP = 0;
                switch (p)
                {
                    case 0: newP = 3; break;
                    case 1: newP = 2; break;
                    case 2: newP = 1; break;
                    case 3: newP = 0; break;
                    case 4: newP = 5; break;
                    case 5: newP = 4; break;
                }

                damPump.dataDirection.SetValue(ref c.data, newP);
            }
        }
    }

    public void Rotate()
    {
        foreach (SelectedContent c in selection)
        {
            // Maps x to -y and y to -z, a cyclic negated shift of the cube axes. Only x and y are
            // passed back to CubeToCoords.
            var (x, y, z) = SMisc.CoordsToCube(c.relativeCoords);
            (x, y, z) = (-y, -z, x);
            c.relativeCoords = SMisc.CubeToCoords(x, y);

            if (c.item is CItem_ContentDamPump damPump)
            {
                // Advances the dam pump direction by one, modulo 6; for example, 5 becomes 0. Six
                // rotations return every direction to its starting value.
                damPump.dataDirection.SetValue(ref c.data, (damPump.dataDirection.GetValue(c.data) + 1) % 6);
            }
        }
    }
}
