/*
 * Turns a building placed on mineral ground into a producer. While IsExtracting holds, each
 * Update01s tick advances a per-hex progress counter. Each completed cycle moves one unit from the
 * ground's remaining amount in GHexes.groundData into the hex's single output stack. Build and
 * RefreshStacksInfos bind that stack to the mineral under the hex, and OnDrag rebinds it after a
 * move. The visual update swings an arm toward a time-based target from GetArmAngleObjectif and
 * stores the reached angle in dataArmAngle, so a rebuilt model can restore it.
 */
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using UnityEngine;

[MoonSharpUserData]
public class CItem_ContentExtractor : CItem_ContentStock
{
    #region Variables

    public CItemData dataProgress = null;

    public float animSpeedWheel = 50f;
    public float animArmSpeed = 10f;
    public float animArmAngleMin = -190f;
    public float animArmAngleMax = 110f;

    /// <summary>
    /// Arm angle quantized into valueMax steps per full turn; it is written from the live transform
    /// on every visible frame and read back when the model is rebuilt.
    /// </summary>
    public CItemData dataArmAngle = new CItemData(6,63); // from 0 --> 63

    #endregion Variables

    #region Methods

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        CItem_Ground tile = SSingleton<SWorld>.Inst.GetGround(coords);
        if (tile is CItem_GroundMineral && fullReset)
        {
            // Remaining ore is shown as ∞ when the planet option makes minerals infinite, since
            // groundData is then never decremented.
            uiSelection.textAdditional.Set(SLoc.Get("UI_Selection_Extractor_Detail", (GPlanetOptions.MineralsInfinite ? "∞" : GHexes.GroundData(coords).ToString())));
            uiSelection.item.Set(GetStack(coords).item, false, SLoc.Get("UI_Selection_Product"));
        }

        // The fraction is progress over valueMax; valueMax/10 is given as the duration, the same
        // factor of ten the factory uses between a recipe duration and its progress steps.
        uiSelection.progress.Set("UI_Selection_Progress", (float)dataProgress.GetValue(coords) / dataProgress.valueMax, dataProgress.valueMax/10f);

        base.FillSelectionUI(fullReset, coords, uiSelection);
    }

    #region Stock

    public override void RefreshStacksInfos(int2 coords, CStacks stacks)
    {
        stacks.stacks[0].demand = CStack.Demand.Producer;
        if (SSingleton<SWorld>.Inst.GetGround(coords) is CItem_GroundMineral groundMineral)
            stacks.stacks[0].item = groundMineral;
    }

    public override void Update01s(int2 coords)
    {
        if (IsExtracting(coords))
        {
            // A true result is taken as the end of a cycle: progress restarts at 0 and exactly one
            // unit is extracted.
            if (dataProgress.IncrementIFP(coords))
            {
                dataProgress.SetValue(coords, 0);

                // Ground is consumed only when neither infinite-minerals option is on, so with
                // either option the depletion branch below is not reached from here.
                if (!GPlanetOptions.MineralsInfinite && !GCreativeMode.oreUnlimited.On)
                    GHexes.groundData[coords.x, coords.y]--;

                GetStack(coords).Add(1);
                GetStack(coords).item.nbProduced++;

                // On depletion the building may be removed (refunding one owned unit when refunds
                // are enabled), and dirt is placed on the hex in both cases.
                if (GHexes.groundData[coords.x, coords.y] == 0)
                {
                    if (GOptions.autoDestroyDepletedExtractors.value)
                    {
                        Destroy(coords, true, false);
                        if (GItems.refundItemsOnDestroy)
                            nbOwned++;
                    }
                    GItems.itemDirt.Create(coords); // dirt on depleted ground
                }

                SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Containers);

                GAchievements.achFirstContainer.SetAchievement();
            }
        }
        else if (GHexes.water[coords.x, coords.y] > waterLevelStopBuildings)
            SSingleton<SWarnings>.Inst.ShowWarning("Warning_BuildingDrowned", coords);

        base.Update01s(coords);
    }

    #endregion Stock

    #region Item events

    public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
    {
        // Logs and bails out on null or empty models; the arm is taken as the first model's first
        // child, and the wheel as that child's first child.
        if (modelsTrs == null || modelsTrs.Count == 0)
        {
            Debug.LogError("Error in Update_IfVisible modelsTrs.count="+modelsTrs?.Count+" at coords="+coords);
            return;
        }

        Transform tr = modelsTrs[0].GetChild(0); // the rotating part of the item visual
        if (updateAtBuild)
        {
            // At build, restore the stored angle: a stored 21 with valueMax 63 gives 360*21/63 =
            // 120 degrees.
            int i = dataArmAngle.GetValue(coords);
            float angleY = (360f * i) / dataArmAngle.valueMax;
            tr.localEulerAngles = new Vector3(0, angleY, 0);
        }
        else
        {
            bool isExtracting = IsExtracting(coords);
            if (isExtracting)
            {
                float angleY = tr.localEulerAngles.y;
                // The arm turns toward the target at animArmSpeed degrees per second; the reached
                // angle is wrapped and quantized back, e.g. 120 degrees → (int)(63*120/360) = 21.
                angleY = Mathf.MoveTowardsAngle(angleY, GetArmAngleObjectif(coords), Time.deltaTime * animArmSpeed);
                angleY = SMisc.Mod(angleY, 360);
                dataArmAngle.SetValue(coords, (int)((dataArmAngle.valueMax * angleY) / 360f));
                tr.localEulerAngles = new Vector3(0, angleY, 0);

                tr.GetChild(0).Rotate(Vector3.right, -Time.deltaTime * animSpeedWheel);

                sound?.Play(GHexes.Pos(coords));
            }

            CFxOnItem fxOnItem = null;
            if (modelsTrs.Count > 0)
                modelsTrs[0].TryGetComponent(out fxOnItem);
            if (fxOnItem != null)
            {
                if (SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Close))
                    fxOnItem.UpdateParticlesToggle(isExtracting && GOptions.itemsFx.value);
            }
        }
    }

    #endregion Item events
    #region Build

    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        base.Build(coords, indexInSelection, fx);
        // Seeds the stored angle from the current target so the first model restored through
        // updateAtBuild starts at the target angle.
        dataArmAngle.SetValue(coords, (int)((dataArmAngle.valueMax * GetArmAngleObjectif(coords)) / 360f));
        GetStack(coords).item = SSingleton<SWorld>.Inst.GetGround(coords) as CItem_GroundMineral;
        GetStack(coords).demand = CStack.Demand.Producer;
    }

    public override string GetBuildFailedInfosMessageId(int2 coords)
    {
        string msgId = base.GetBuildFailedInfosMessageId(coords);
        if (!string.IsNullOrEmpty(msgId))
            return msgId;

        return !(SSingleton<SWorld>.Inst.GetGround(coords) is CItem_GroundMineral) ? "Message_BuildableOnMinerals" : null;
    }

    public override bool IsBuildable(int2 coords, bool simulateShift = false, bool isRecursiveCall = false)
    {
        return base.IsBuildable(coords, simulateShift, isRecursiveCall) && SSingleton<SWorld>.Inst.GetGround(coords) is CItem_GroundMineral;
    }

    #region Move

    public override void OnDrag(int2 from, int2 to)
    {
        CItem_GroundMineral ground = SSingleton<SWorld>.Inst.GetGround(to) as CItem_GroundMineral;
        // After a move, the stock is rebound only when the destination ground differs from the
        // item it already holds.
        if (ground != GetStack(to).item)
        {
            GetStack(to).SetItem(ground); // actualizes contained item
        }
    }

    #endregion Move
    #region Utils

    private float GetArmAngleObjectif(int2 coords)
    {
        // Builds a triangle wave. With the defaults, range = 110 - (-190) = 300 and duration =
        // 2*300/10 = 60 s, so the target sweeps between the limits at exactly animArmSpeed degrees
        // per second and the arm can keep up. coef = |2*ratio - 1|; ratio 0.25 gives coef 0.5 and
        // -190 + 150 = -40 before wrapping.
        float range = animArmAngleMax - animArmAngleMin;
        float duration = 2 * range / animArmSpeed;
        float ratio = ((Time.time / duration) + SMisc.Random(coords.x, coords.y)) % 1;
        float coef = Mathf.Abs((2 * ratio) - 1);
        return SMisc.Mod(animArmAngleMin + (range * coef), 360);
    }

    private bool IsExtracting(int2 coords)
    {
        // Needs water below the stop threshold, mineral ground, ore left and room in the output
        // stack; both Update01s and the visuals use this test.
        return GHexes.water[coords.x, coords.y] < waterLevelStopBuildings && SSingleton<SWorld>.Inst.GetGround(coords) is CItem_GroundMineral && GHexes.groundData[coords.x, coords.y] > 0 && !GetStack(coords).Full_AfterGiven;
    }

    #endregion Utils

    #endregion Build

    #endregion Methods
}
