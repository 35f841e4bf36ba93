/*
 * Keeps undo/redo histories for build actions and for camera position. The generic history holds a
 * stack of done actions and a stack of undone ones, keeping at most 64 done actions. Undo and Redo
 * pop from one stack, and the override of UndoRedo must push the action onto the other. Build
 * steps collect (selected content, action type) pairs in doing until AddDoing commits a copy.
 * Replaying a step swaps the stored hex data with the world's, so the record then holds the state
 * needed for the opposite direction.
 */
using System.Collections.Generic;
using UnityEngine;

public class SHistory : SSingleton<SHistory>
{
    public enum ActionType
    {
        Built,
        Destroyed,
        Dragged,
        Modified
    }
    public class Step
    {
        public List<(SSelection.SelectedContent, ActionType)> data = new List<(SSelection.SelectedContent, ActionType)>();
        public Step(Step reference)
        {
            // Copies the list, so clearing the source step after commit leaves the stored step
            // intact.
            this.data = new List<(SSelection.SelectedContent, ActionType)>(reference.data);
        }
        public Step()
        {
        }
        public void Add(SSelection.SelectedContent content, ActionType type)
        {
            // Content whose item has historyIgnore set never enters a step.
            if (content.item.historyIgnore)
            {
                return;
            }
            data.Add((content, type));
        }
        public (SSelection.SelectedContent, ActionType) this[int index]
        {
            get => data[index];
            set => data[index] = value;
        }
    }
    public class CHistory<T> where T : new() 
    {
        /// <summary>
        /// Accumulates entries for the action in progress; for build history, AddDoing commits and
        /// clears it.
        /// </summary>
        public T doing = new T(); //current action to record
        protected readonly int maxActionsCount = 64;

        protected List<T> actions = new List<T>();
        protected List<T> undoneActions = new List<T>();

        public void Reset()
        {
            actions.Clear();
            undoneActions.Clear();
        }

        protected virtual void UndoRedo(T action, bool undo = true) { }

        public virtual void Undo()
        {
            if (actions.Count == 0) return;
            T action = actions[^1];
            actions.RemoveAt(actions.Count - 1);
            // The base UndoRedo does nothing. Without an override, an undone action is not pushed
            // anywhere and cannot be redone.
            UndoRedo(action, undo: true);
        }

        public virtual void Redo()
        {
            if (undoneActions.Count == 0) return;
            T action = undoneActions[^1];
            undoneActions.RemoveAt(undoneActions.Count - 1);
            UndoRedo(action, undo: false);
        }
        public virtual void Add(T item)
        {
            actions.Add(item);
            // A new action drops every redo entry.
            undoneActions.Clear();

            // Trims the oldest actions first once the count exceeds 64.
            while(actions.Count > maxActionsCount)
            {
                actions.RemoveAt(0);
            }
        }
        public int Count() => actions.Count;
    }

    //History build mode
    public class CHistory_Build : CHistory<Step>
    {
        protected override void UndoRedo(Step action, bool undo = true)
        {
            // Build_IFP below runs with the selection holding only the current entry and with the
            // mode set to Duplicate. Both values are restored after all entries are processed.
            var save_selection = SSingleton<SSelection>.Inst.selection;

            var saveActionMode = GScene3D.actionMode;
            GScene3D.actionMode = GScene3D.ActionModes.Duplicate;
            SSingleton<SSelection>.Inst.selection = new List<SSelection.SelectedContent>();
            float addDynamite = 0f;
            float addDirt = 0f;

            //2 for loop to invert action order for undo
            for (int i = 0; i < action.data.Count; i++)
            {
                // Undo visits entries in reverse; for three entries it reads indexes 2, 1, 0,
                // while redo reads 0, 1, 2.
                var data = action[undo ? action.data.Count - i - 1 : i];
                int2 coords = data.Item1.coords;
                CItem_Content icb = data.Item1.item as CItem_Content;

                // Undo removes what was built; redo removes again what was destroyed.
                if (data.Item2 == (undo ? ActionType.Built : ActionType.Destroyed))
                {
                    //Destroy
                    CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coords);
                    if (content != null)
                    {
                        content.nbOwned++;
                        content.Destroy(coords);
                    }
                }
                else if (data.Item2 == (undo ? ActionType.Destroyed : ActionType.Built))
                {
                    //Build
                    SSingleton<SSelection>.Inst.selection.Clear();
                    SSingleton<SSelection>.Inst.selection.Add(data.Item1);
                    int2 oldCoords = int2.negative;
                    data.Item1.coords = int2.negative;
                    // The swaps that follow put the recorded content data and stacks onto the hex
                    // and keep the hex's previous values in the record for the opposite step.
                    icb?.Build_IFP(coords, 0, ref oldCoords, false);
                    (data.Item1.data, GHexes.contentData[coords.x, coords.y]) = (GHexes.contentData[coords.x, coords.y], data.Item1.data);
                    (data.Item1.stacks, GHexes.stacks[coords.x, coords.y]) = (GHexes.stacks[coords.x, coords.y], data.Item1.stacks);
                    data.Item1.coords = coords;
                }
                else if (data.Item2 == ActionType.Dragged)
                {
                    //Real unwanted drag move : move back items
                    int2 coordsFrom = coords;
                    int2 coordsTo = data.Item1.coordsFrom;
                    // Redo moves content from the recorded origin (coordsFrom) to coords, while
                    // undo moves it from coords back to the origin. The content is destroyed at
                    // coordsTo and rebuilt at coordsFrom.
                    if (undo)
                    {
                        //On undo, swap coords (otherwise - mirror drag)
                        (coordsFrom, coordsTo) = (coordsTo, coordsFrom);
                    }
                    CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coordsTo);
                    // Nothing happens when the source hex is empty or both coordinates are the
                    // same.
                    if (content != null && coordsTo != coordsFrom)
                    {
                        SSingleton<SSelection>.Inst.selection.Clear();
                        SSingleton<SSelection>.Inst.selection.Add(data.Item1);
                        // The stacks are taken before Destroy and placed on the destination
                        // afterwards, so stored items move with the building.
                        var contentStack = GHexes.stacks[coordsTo.x, coordsTo.y];

                        content.nbOwned++;
                        content.Destroy(coordsTo);

                        int2 oldCoords = int2.negative;
                        data.Item1.coords = int2.negative;
                        icb?.Build_IFP(coordsFrom, 0, ref oldCoords, false);

                        data.Item1.coords = coords;
                        GHexes.stacks[coordsFrom.x, coordsFrom.y] = contentStack;
                    }
                }
                else if(data.Item2 == ActionType.Modified)
                {
                    // An altitude of float.MinValue marks an entry with no ground change.
                    if(data.Item1.altitude != float.MinValue)
                    {
                        float deltaAltitude = data.Item1.altitude - GHexes.altitude[coords.x, coords.y];//Currently, I don't reapply items on undo (because ground can be transformed on original container), thus I only take max of undo
                        // Both branches add deltaAltitude to addDynamite and subtract it from
                        // addDirt. A record at 5 over a hex at 3 gives dynamite +2 and dirt −2; a
                        // record at 3 over a hex at 5 gives dynamite −2 and dirt +2.
                        if(data.Item1.altitude > GHexes.altitude[coords.x, coords.y])
                        {
                            addDirt -= deltaAltitude;
                            addDynamite += deltaAltitude;
                        }
                        else
                        {
                            addDynamite -= -deltaAltitude;
                            addDirt += -deltaAltitude; //No reapply
                        }
                        (data.Item1.groundId, GHexes.groundId[coords.x, coords.y]) = (GHexes.groundId[coords.x, coords.y], data.Item1.groundId);
                        (data.Item1.groundData, GHexes.groundData[coords.x, coords.y]) = (GHexes.groundData[coords.x, coords.y], data.Item1.groundData);
                        (data.Item1.altitude, GHexes.altitude[coords.x, coords.y]) = (GHexes.altitude[coords.x, coords.y], data.Item1.altitude);
                        // Runs after ground id, ground data and altitude have been swapped, so the
                        // record now holds the pre-step values.
                        SSingleton<SWorld_Generation>.Inst.Recompute1Hex_PosFromAltitude(coords);
                    }

                    // For stock content the data and stacks are swapped. A depot first has
                    // DumpContainersAround run on its hex.
                    CItem_ContentStock ics = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentStock;
                    if(ics != null)
                    {
                        if (ics is CItem_ContentDepot)
                        {
                            SSingleton<SItems>.Inst.DumpContainersAround(coords, ics);
                        }
                        (data.Item1.data, GHexes.contentData[coords.x, coords.y]) = (GHexes.contentData[coords.x, coords.y], data.Item1.data);
                        (data.Item1.stacks, GHexes.stacks[coords.x, coords.y]) = (GHexes.stacks[coords.x, coords.y], data.Item1.stacks);
                        
                        //clear all stacks
                        for (int j = 0; j < GHexes.stacks[coords.x, coords.y]?.stacks.Length; j++)
                        {
                            // Zeroes every stack count now on the hex. When the hex has no stacks,
                            // the ?. in the loop condition makes the comparison false, so the loop
                            // does not run.
                            GHexes.stacks[coords.x, coords.y].stacks[j].nb = 0;
                        }
                        //ensure clear
                        ics.RefreshStacksInfos(coords, GHexes.stacks[coords.x, coords.y]);
                    }

                }
            }
            // Undo adds the floored totals to inventory. Redo subtracts them with the roles
            // crossed: dirt's total is taken from dynamite and dynamite's total from dirt.
            // FloorToInt of a negative total such as −2.5 gives −3.
            if(undo)
            {
                GItems.itemDynamite.nbOwned += Mathf.FloorToInt(addDynamite);
                GItems.itemPileOfDirt.nbOwned += Mathf.FloorToInt(addDirt);
            }
            else
            {
                GItems.itemDynamite.nbOwned -= Mathf.FloorToInt(addDirt);
                GItems.itemPileOfDirt.nbOwned -= Mathf.FloorToInt(addDynamite);
            }
            // Inventory counts never go below zero after the adjustment.
            GItems.itemDynamite.nbOwned = Mathf.Max(GItems.itemDynamite.nbOwned, 0);
            GItems.itemPileOfDirt.nbOwned = Mathf.Max(GItems.itemPileOfDirt.nbOwned, 0);

            //Recompute alt
            for (int i = 0; i < action.data.Count; i++)
            {
                // The view refresh runs in a second pass, in forward order, after every entry has
                // changed the world. It covers only Modified entries.
                if(action[i].Item2 == ActionType.Modified)
                {
                    int2 coords = action[i].Item1.coords;
                    SSingleton<SWorld_Generation>.Inst.Recompute1Hex_AltitudeData(coords, false, false, false);
                    SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords);
                    SSingleton<SViewWorld>.Inst.OnAltitudeTxChange(coords);
                    SSingleton<SViewWater>.Inst.UpdateWaterAltitudeChanged(coords);
                    SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Everything);
                }
            }

            SSingleton<SSelection>.Inst.selection = save_selection;
            GScene3D.actionMode = saveActionMode;
            if (undo)
            {
                // Undo pushes the step onto the redo stack, and redo pushes it back onto the undo
                // stack, so the two can alternate.
                undoneActions.Add(action);
            }
            else
            {
                actions.Add(action);
            }
        }

        public override void Add(Step item)
        {
            // Empty steps are not recorded, so Undo never pops a no-op.
            if (item.data.Count == 0) return;
            base.Add(new Step(item));
            // Clears the caller's step, which for AddDoing is doing, ready for the next action.
            item.data.Clear();
        }
        public void AddDoing() => Add(doing);
    }

    //Camera movement history
    public class CHistory_Camera : CHistory<int2>
    {
        /// <summary>
        /// The current focus goes onto the opposite stack before the move. For example, after an
        /// Undo from A to B, Redo pops A, records B and returns to A.
        /// </summary>
        protected override void UndoRedo(int2 action, bool undo = true)
        {
            (undo ? undoneActions : actions).Add(GCamera.focusCoords);
            SSingleton<SCamera>.Inst.MoveCameraTo(action);
        }
    }

    public CHistory_Build historyBuild = new CHistory_Build();
    public CHistory_Camera historyCamera = new CHistory_Camera();

    /// <summary>
    /// Clears all undo and redo entries of both histories; doing is left untouched.
    /// </summary>
    public void Reset()
    {
        historyBuild.Reset();
        historyCamera.Reset();
    }
}
