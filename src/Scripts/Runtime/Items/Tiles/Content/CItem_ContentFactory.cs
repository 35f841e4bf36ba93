/*
 * Runs a recipe on a building hex: dataRecipe selects one of recipes, and dataProgress counts
 * frames through the current production cycle. When CheckStocks passes, each processed Update01s
 * tick calls ProcessStocks. That method consumes input units and emits output units on frames
 * chosen by IsElementFrame, then advances or wraps the counter. Outputs land in the hex's output
 * stacks or, when producesOutputContainers is false, straight into the item's owned count, capped
 * by its quota. GetMultiplicator throttles long recipes so a cycle fits the counter's range, and
 * Update_IfVisible reruns CheckStocks to drive animation, sound and particles.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Object;


[MoonSharpUserData]
public class CItem_ContentFactory : CItem_ContentStock
{
    #region Variables

	public CItemData dataProgress = null;
    public CItemData dataRecipe = new CItemData(8,255); // default recipe
    public bool keepFxWithOptionOff = false;

    public CRecipe[] recipes = null;

    public bool producesOutputContainers = true;
    public bool autoShowRecipePick = true;

    #endregion Variables
    #region Methods

    public CItem_ContentFactory() 
    {
        isDynamic = true;
        forcedOrientation = 0;
    }

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        // The recipe is passed to the UI only when every selected hex shares it; otherwise null is
        // passed.
        bool sameRecipe = true;
        CRecipe recipe = GetRecipe(coords);
        for (int i = 0; i < SSelection.Inst.selection.Count; i++)
        {
            if (recipe != GetRecipe(SSelection.Inst.selection[i].coords))
            {
                sameRecipe = false;
                break;
            }
        }

        if (fullReset)
            uiSelection.uiRecipeNew.Set(sameRecipe ? recipe : null, recipes.Length > 1, coords, producesOutputContainers); // multiple recipes ?

        if (SSingleton<SSelection>.Inst.selection.Count == 1)
        {
            float duration = recipe.duration;
            // Shown only for a single selection. Progress is scaled back by the multiplicator:
            // with valueMax 100 and a 30 s recipe the multiplicator is 3, so frame 50 shows
            // 50*3/300 = 0.5.
            uiSelection.progress.Set("UI_Selection_Progress", (float)dataProgress.GetValue(coords)*GetMultiplicator(coords) / (duration * 10), duration);
        }

        base.FillSelectionUI(fullReset, coords, uiSelection);
    }

    #region Stock

    public override void RefreshStacksInfos(int2 coords, CStacks stacks)
    {
        CRecipe recipe = GetRecipe(coords);

        // Only logs when the recipe needs more stacks than the item defines; the loops below still
        // index stacks by the recipe counts.
        if (recipe.inputs.Count + (producesOutputContainers ? recipe.outputs.Count : 0) > stacksInfos.Length)
            Debug.LogError("Error in recipe of item " + this + " " + codeName + " : not enough stock for the recipe");

        for (int i = 0; i < stacks.stacks.Length; i++)
        {
            stacks.stacks[i].item = null;
        }

        // Inputs take the first stacks in recipe order as consumers; outputs are placed as
        // producers through GetStack(true, i).
        for (int i = 0; i < recipe.inputs.Count; i++)
        {
            stacks.stacks[i].item = recipe.inputs[i].item;
            stacks.stacks[i].demand = CStack.Demand.Consumer;
        }

        if (producesOutputContainers)
        {
            for (int i = 0; i < recipe.outputs.Count; i++)
            {
                stacks.GetStack(true,i).item = recipe.outputs[i].item;
                stacks.GetStack(true,i).demand = CStack.Demand.Producer;
            }
        }

        for (int i = 0; i < stacks.stacks.Length; i++)
        {
            if (stacks.stacks[i].item == null)
                stacks.stacks[i].SetItem(null);
        }
    }

    #endregion Stock
    #region Recipes

    public CRecipe GetRecipe(int2 coords)
    {
        return recipes[dataRecipe.GetValue(coords)];
    }
    public CRecipe GetRecipe(uint data)
    {
        return recipes[dataRecipe.GetValue(data)];
    }

    public int GetMultiplicator(int2 coords)
    {
        // Progress steps per tick needed so that duration*10 fits in valueMax: with valueMax 100,
        // 30 s gives ceil(300/100) = 3 and 5 s gives 1.
        return Mathf.CeilToInt(GetRecipe(coords).duration * 10 / dataProgress.valueMax);
    }
    public bool IsValidFrame(int2 coords)
    {
        // A hex is processed only on ticks where the global dynamic update count is a multiple of
        // the multiplicator, e.g. every third tick for 3.
        return GItems.dynamicUpdatesCount % GetMultiplicator(coords) == 0;
    }

    public float GetMaxFrame(int2 coords)
    {
        // Last progress frame of a cycle, which can be fractional: 25 s with valueMax 100 gives
        // multiplicator 3 and 250/3 ≈ 83.3.
        return GetRecipe(coords).duration * 10 / GetMultiplicator(coords);
    }

    public void ChangeRecipeIFN(int2 coords, int newRecipeIndex)
    {
        if (dataRecipe.GetValue(coords) != newRecipeIndex)
        {
            // The live stacks are cloned before Reset so that KeepOldStacks_IFP can carry over
            // contents the new recipe shares. Progress restarts at 0 for the new recipe.
            CStacks newStacks = GHexes.stacks[coords.x, coords.y];
            CStacks oldStacks = newStacks.Clone();
            newStacks.Reset();

            dataProgress.SetValue(coords, 0);
            dataRecipe.SetValue(coords, newRecipeIndex);

            RefreshStacksInfos(coords, newStacks);

            // keep shared stacks if recipe has changed
            KeepOldStacks_IFP(oldStacks, newStacks);
        }
    }

    public override void ConvertItemsIdAtLoad(int2 coords)
    {
        // Remaps the stored recipe index through SItems.ConvertRecipeId when a save is loaded.
        dataRecipe.SetValue(coords, SSingleton<SItems>.Inst.ConvertRecipeId(this, dataRecipe.GetValue(coords)));
    }

    #endregion Recipes

    #region Update & Render

    public override void Update01s(int2 coords)
    {
        if (GHexes.water[coords.x, coords.y] < waterLevelStopBuildings)
        {
            // The early return also skips base.Update01s on throttled ticks; drowned hexes skip
            // production but still reach the base call.
            if (!IsValidFrame(coords))
                return; // multiplied tick on purpose to prevent lag

            CRecipe recipe = GetRecipe(coords); 
            int progressFrame = dataProgress.GetValue(coords);
            if (CheckStocks(coords, recipe, progressFrame))
                ProcessStocks(coords, recipe, progressFrame);
        }
        else
            SSingleton<SWarnings>.Inst.ShowWarning("Warning_BuildingDrowned", coords);

        base.Update01s(coords);
    }

    public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
    {
        CRecipe recipe = GetRecipe(coords);
        int progressFrame = dataProgress.GetValue(coords);
        // Repeats the stock test of Update01s, without the throttle, so the visuals follow whether
        // the building could produce.
        bool isWorking = CheckStocks(coords, recipe, progressFrame) && GHexes.water[coords.x, coords.y] < waterLevelStopBuildings;

        if (modelsTrs.Count > 0)
        {
            modelsTrs[0].TryGetComponent(out Animator animator);
            if (animator != null && isWorking != animator.enabled)
                animator.enabled = isWorking;
        }

        if (isWorking)
        {
            sound?.Play(GHexes.Pos(coords));
        }

        CFxOnItem fxOnItem = null;
        if (modelsTrs.Count > 0)
            modelsTrs[0].TryGetComponent(out fxOnItem);
        if (fxOnItem != null)
        {
            // keepFxWithOptionOff lets particles run while the global effects option is off; close
            // zoom is still required.
            fxOnItem.UpdateParticlesToggle(isWorking && (GOptions.itemsFx.value || keepFxWithOptionOff) && SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Close));
            if (fxOnItem.fxSpawnedAtProgressEnd != null && recipe.outputs.Count > 0)
            {
                int lastProgress = fxOnItem.UpdateProgress(progressFrame);

                // One spawn per unit of the first output, spread over the cycle: max frame 100
                // with 4 units gives frames 25, 50, 75 and 100. Frame 51 rounds to index 2 → 50 ≠
                // 51, so nothing spawns there. A spawn also needs progress above the value
                // UpdateProgress returns and the quota not reached.
                float durationPerSpawn = GetMaxFrame(coords) / recipe.outputs[0].nb;
                int index = Mathf.RoundToInt(progressFrame / durationPerSpawn);
                int progressEffectFrame = Mathf.RoundToInt(durationPerSpawn * index);
                if (lastProgress < progressFrame && progressFrame == progressEffectFrame && !IsProductionLimitReached(recipe)) // spawn particle
                {
                    CTransform trs = SSingleton<SWorld>.Inst.GetHexTransform(coords);
                    GameObject go = Instantiate(fxOnItem.fxSpawnedAtProgressEnd, trs.pos, trs.rot, GScene3D.fxParentGO);
                    ParticleSystem ps = go.GetComponent<ParticleSystem>();
                    if (ps != null)
                    {
                        ps.textureSheetAnimation.SetSprite(0, recipe.outputs[0].item.icon.Asset);
                    }
                }
            }
        }
    }

    public override bool Update_IfSelected(int2 coords,int indexInSelection)
    {
        // Debug shortcut: in dev mode the add key pushes progress by 5, or by 20 with shift.
        if (GGame.debugDevMode && GInputs.debugADD.IsKey())
            dataProgress.IncrementIFP(coords, GInputs.shift.IsKey() ? 20 : 5);

        // Only the first selected hex reacts, so a multi-selection opens the recipe window once;
        // city in/out buildings are excluded.
        if (indexInSelection == 0 && GInputs.itemAction.IsKeyUp() && recipes.Length > 1 && !(this is CItem_ContentCityInOut) && SSceneSingleton<SSceneHud_Selection>.Inst.uiSelection.uiRecipeNew.active)
            SSceneSingleton<SSceneHud_Selection>.Inst.uiSelection.uiRecipeNew.uiRecipe.button.onClick.Invoke(); // open recipe choice window

        return base.Update_IfSelected(coords, indexInSelection);
    }

    #endregion Update & Render

    #region Build

    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        base.Build(coords, indexInSelection, fx);

        // When duplicating or dragging, the recipe is copied from the selection entry's stored
        // data and the stacks are rebuilt. The early return keeps the recipe-pick popup from
        // opening.
        if (GScene3D.actionMode == GScene3D.ActionModes.Duplicate || GScene3D.actionMode == GScene3D.ActionModes.Drag)
        {
            // duplicate settings
            if (indexInSelection != -1)
            {
                CItem_ContentFactory buildingSrc = SSelection.Inst.selection[indexInSelection].item as CItem_ContentFactory;
                CItem_ContentFactory buildingTrg = SWorld.Inst.GetContent(coords) as CItem_ContentFactory;
                // Source and target are compared as item definitions; a mismatch is logged and the
                // copy is abandoned.
                if (buildingSrc != buildingTrg)
                {
                    string what = "Error in Factory.Build(): duplicate a different item. coords=" + coords + " from=" + buildingSrc?.codeName + " to=" + buildingTrg?.codeName;
                    Debug.LogError(what);
                    return;
                }
                buildingTrg.dataRecipe.SetValue(coords, buildingSrc.dataRecipe.GetValue(SSelection.Inst.selection[indexInSelection].data));
                RefreshStacksInfos(coords, buildingTrg.GetStacks(coords));
                return;
            }
        }

        if (recipes.Length > 1 && autoShowRecipePick) // multiple recipes ? instant recipe window
            SScenePopup.Inst.Show_Factory_RecipePick(coords);
    }

    public override void InitLate()
    {
        base.InitLate();

        // prepare recipes
        foreach (CRecipe recipe in recipes)
        {
            // A negative duration falls back to valueMax/10, which makes the multiplicator
            // ceil(valueMax/valueMax) = 1 and the max frame equal to valueMax.
            if (recipe.duration < 0)
                recipe.duration = dataProgress.valueMax / 10f;
        }
    }

    #region View

    public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        // Models added by base start at index count, so hexModelsTrs[count] is the first model
        // this call spawned; the badge is set only for single-output recipes.
        int count = hexModelsTrs.Count;
        base.SpawnContentModels(parentTr, hexModelsTrs, coords);
        CRecipe recipe = GetRecipe(coords);
        if (recipe.outputs.Count == 1 && hexModelsTrs.Count > count)
        {
            CBadgeSetup badge = hexModelsTrs[count].GetComponent<CBadgeSetup>();
            MeshRenderer meshToChange = badge?.badgeMesh;
            if (meshToChange != null)
            {
                if (producesOutputContainers)
                    meshToChange.material = recipe.outputs[0].item.containerContentMat;
                else
                {
                    Sprite sprite = recipe.outputs[0].item.icon.Asset;
                    if (sprite != null)
                    {
                        meshToChange.material.mainTexture = sprite.texture;
                        // Maps the sprite's atlas rectangle onto the material: a 32-pixel sprite
                        // at x = 64 in a 256-pixel texture gets offset 0.25 and scale 0.125 on
                        // that axis.
                        meshToChange.material.mainTextureOffset = new Vector2(sprite.rect.x / sprite.texture.width, sprite.rect.y / sprite.texture.height);
                        meshToChange.material.mainTextureScale = new Vector2(sprite.rect.width / sprite.texture.width, sprite.rect.height / sprite.texture.height);
                    }
                    else
                    {
                        meshToChange.material.mainTexture = null;
                    }
                }
            }
        }
    }

    #endregion View

    #region Utils

    protected bool CheckStocks(int2 coords, CRecipe recipe, int progressFrame, bool debug = false)
    {
        // check exists
        CheckIfStacksExists(coords);

        // check inputs

        for (int i = 0; i < recipe.inputs.Count; i++)
        {
            // Each input must hold at least as many units as are due on this frame; the first
            // short input fails the check.
            if (!CheckStock(coords, recipe.inputs[i], progressFrame, i))
            {
                if (debug)
                    Debug.Log($"\tfail because input {i} not ready");
                return false;
            }
        }

        // check outputs

        int outputsCount = recipe.outputs.Count;

        // outputs can be produced only if no output stock is full
        if (producesOutputContainers && outputsCount > 0)
        {
            int nbNotFullOutputs = 0;

            for (int i = 0; i < outputsCount; i++)
            {
                // GetIStack(true, i) maps output i to its stack index, the same mapping
                // ProcessStocks uses.
                nbNotFullOutputs += CheckStock(coords, recipe.outputs[i], progressFrame, GetStacks(coords).GetIStack(true,i), isOutput: true, debug: debug) ? 1 : 0;
            }

            if (nbNotFullOutputs < outputsCount)
            {
                if (debug)
                    Debug.Log($"\tfail because output full, {nbNotFullOutputs}/{outputsCount}");
                return false;
            }
        }
        // if outputs can be produced only if there is quota left
        if (!producesOutputContainers && IsProductionLimitReached(recipe, debug))
            return false;
        return true;
    }

    private bool IsProductionLimitReached(CRecipe recipe, bool debug=false)
    {
        // A negative nbOwnedMax means no cap; the limit is reached once any output's owned count
        // is at or above its cap.
        int outputsCount = recipe.outputs.Count;
        for (int i = 0; i < outputsCount; i++)
            if (recipe.outputs[i].item.nbOwnedMax>=0 && recipe.outputs[i].item.nbOwned >= recipe.outputs[i].item.nbOwnedMax)
            {
                if (debug)
                    Debug.Log($"\tfail because production limit reached");
                return true;
            }
        return false;
    }

    private bool CheckStock(int2 coords, CRecipe.CRecipeElement element, int progressFrame, int iStock, bool isOutput=false, bool debug =false)
    {
        // get how many times to process this item
        int ratio = 0;
        // ratio counts the element's units due on this frame. It is 0 on frames with none, so an
        // empty input stack still passes then.
        for (int i = 0; i < element.nb; i++)
        {
            if (IsElementFrame(coords, isOutput, i, element.nb, progressFrame))
                ratio++;
        }

        if(debug && isOutput && GetStack(coords,iStock).Full_AfterGiven)
            Debug.Log($"\t\t element {element.item.codeName}({element.nb}) stack:"+GetStack(coords,iStock).GetDebug());

        // available to remove ?
        return ((!isOutput && GetStack(coords,iStock).nb >= ratio) || (isOutput && !GetStack(coords,iStock).Full_AfterGiven));
    }

    protected void ProcessStocks(int2 coords, CRecipe recipe, int progressFrame)
    {
        // inputs

        for (int i = 0; i < recipe.inputs.Count; i++)
        {
            ProcessStock(coords, recipe.inputs[i], progressFrame, i);
        }

        // outputs

        for (int i = 0; i < recipe.outputs.Count; i++)
        {
            ProcessStock(coords, recipe.outputs[i], progressFrame, GetStacks(coords).GetIStack(true,i), true);
        }

        // prepare next frame
        progressFrame = (progressFrame < GetMaxFrame(coords)) ? (progressFrame + 1) : 0;
        dataProgress.SetValue(coords, progressFrame);
    }

    private void ProcessStock(int2 coords, CRecipe.CRecipeElement element, int progressFrame, int iStock, bool isOutput = false)
    {
        for (int i = 0; i < element.nb; i++)
        {
            if (IsElementFrame(coords, isOutput, i, element.nb, progressFrame))
            {
                if (isOutput)
                {
                    // Without output containers, the unit goes straight into the item's owned
                    // count; nbProduced rises in both cases.
                    if (producesOutputContainers)
                    {
                        GetStack(coords,iStock).AddIFP(1);

                        if (this == GItems.itemFactoryRecycle)
                            GAchievements.achRecycle.SetAchievement();
                    }
                    else
                        element.item.nbOwned++;
                    element.item.nbProduced++;
                }
                else
                    GetStack(coords,iStock).Add(-1);
                SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Containers);
            }
        }
    }

    private bool IsElementFrame(int2 coords, bool isOutput, int elementIndex, int elementNb, int progressFrame)
    {
        // With F = max frame + 1 frames split into elementNb slices, input unit i fires at the
        // start of its slice, (int)(i*F/nb). Output unit i fires at the end of its slice,
        // ceil((i+1)*F/nb) - 1. For F = 101 and nb = 2, inputs fall on frames 0 and 50 and outputs
        // on 50 and 100, so the last output lands on the final frame.
        return (isOutput ? (Mathf.CeilToInt((elementIndex + 1f) * (GetMaxFrame(coords) +1f) / elementNb) - 1) : (int)((float)elementIndex * (GetMaxFrame(coords) +1f) / elementNb)) == progressFrame;
    }

    #endregion Utils

    #endregion Build

    #endregion Methods

}
