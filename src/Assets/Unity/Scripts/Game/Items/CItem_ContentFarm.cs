/*
 * Runs a farm that lays crop fields on nearby dirt hexes and moves each field's crop through
 * growth stages 0 to 3 on a clock shared with every other hex. Update01s works out the crop-cycle
 * progress for the previous and current tick. It passes every field to UpdateField_01s for stage
 * changes and a tenth of them to UpdateField_1s for planting, then rolls the in/out history
 * arrays. Planting spends the silo's nbIn and harvesting adds to nbOut, and both amounts are
 * logged in the history that FillSelectionUI sums. itemField must be assigned before Init links it
 * back to this farm.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentFarm : CItem_ContentSilo
{
  /// <summary>
  /// GetHarvestProgress0_1 rises by this amount each planet year, so its fractional part loops
  /// twice a year: one crop cycle per half year.
  /// </summary>
  public const int     nbHarvestPerYear = 2; // 1 IN then 1 OUT

  public CItem_ContentField itemField; // YOU HAVE TO SET THIS MANUALLY !!

  // Variebles
  public int rangeFields = 3;
  public float plantingCooldownInitial = 1.0f;
  public float plantingCooldownMin     = 0.5f;
  public float plantingCooldownMax     = 1.5f;
  public float plantingCost            = 0.05f;
  public float harvestReward           = 0.2f;

  /// <summary>
  /// Cached build-preview hint, rebuilt only when the fertility value under the mouse changes.
  /// </summary>
  private CStringFast strFertility = new CStringFast(32);
  /// <summary>
  /// Cached detail text, rebuilt only when CheckRealTime lets it through and reused in between.
  /// </summary>
  private string strTextAdditional = "";

  // ---

  public override void RefreshStacksInfos(int2 coords, CStacks stacks) {}

  public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection) {

    SFarms.SiloData data = SSingleton<SFarms>.Inst.GetSiloData(coords, true);

    if(SMisc.CheckRealTime(0.3f)) {
      // Slot 0 is still filling for the running cycle, so slots 1 and 2 hold the last two finished
      // cycles, which is one year; IN is shown negated as spending.
      float  historyIn = SMisc.Round(data.historyIn [1] + data.historyIn [2], 1);
      float  historyOut= SMisc.Round(data.historyOut[1] + data.historyOut[2], 1);
      strTextAdditional = SLoc.Get("Selection_Farm_Detail", -historyIn, historyOut, plantingCost, harvestReward);
    }

    uiSelection.textAdditional.Set(strTextAdditional, false);

    base.FillSelectionUI(fullReset, coords, uiSelection);
  }

  // --- THREADED GAME PART 3 : INIT BEFORE RUNNING, IN WAIT TIME BETWEEN FRAMES ---

  public override void Init() {
    base.Init();

    itemField.farmRef = this;
  }

  public override bool Update_IfSelected(int2 coords, int indexInSelection) {
    // Shows a ring of rangeFields hexes around the farm while it is selected.
    SSceneSingleton<SScene3D>.Inst.uiHex_DepotRange.GenerateDepotRange(
      coords, rangeFields, GColors.hexDepotRange_Exterior, GColors.hexDepotRange_Interior, indexInSelection
    );
    return base.Update_IfSelected(coords, indexInSelection);
  }

  // --- THREADED GAME PART 4 : RUNNING THE GAME LOGIC ---

  public override void Update01s(int2 coords) {
    base.Update01s(coords);

    // Each call lowers the planting cooldown by 0.1 and clamps it to 0..1, so a cooldown of 1
    // clears after ten calls and a drawn value above 1 is first cut to 1.
    SFarms.SiloData data = SSingleton<SFarms>.Inst.GetSiloData(coords, true);

    // update cooldown (recover while in the background)
    data.farmPlantingCooldown = Mathf.Clamp01(data.farmPlantingCooldown - 0.1f);

    // get progress
    double harvestProgressLastFrame = GetHarvestProgress0_1(true ) % 1.0;
    // Both values wrap into 0..1 of the current cycle; comparing them lets each threshold below
    // fire only on the tick that crosses it, 0.125 for the harvest roll and 0.375 for the planting
    // roll.
    double harvestProgress          = GetHarvestProgress0_1(false) % 1.0;

    // enumerate fields
    int start = Random.Range(0, data.neiFieldsArea.Count);
    // A random start changes which field is served first, so when nbIn runs short the unpaid
    // plantings do not always fall on the same fields.
    for(int _i=0; _i < data.neiFieldsArea.Count; _i++) {
      int i = (start + _i) % data.neiFieldsArea.Count;
      UpdateField_01s(data, data.neiFieldsArea[i], harvestProgressLastFrame, harvestProgress);
    }

    // 1s updates
    for(int i = GItems.dynamicUpdatesCount % 10; i < data.neiFieldsArea.Count; i += 10) {
      // i starts at the update counter mod 10 and steps by 10, so each call visits a tenth of the
      // fields and ten consecutive counter values cover them all.
      int  index = i % data.neiFieldsArea.Count;
      UpdateField_1s(data, data.neiFieldsArea[index]);
    }

    // harvest (OUT)
    if(harvestProgressLastFrame < 0.5 * 0.25 && 0.5 * 0.25 <= harvestProgress) {
      // shift the history to the right (oldest data key = last index in the array)
      for(int i = data.historyOut.Length - 1; i >= 0; i--) data.historyOut[i] = i > 0 ? data.historyOut[i-1] : 0;
    }
    
    // plant (IN)
    if(harvestProgressLastFrame < 3f/4.0*0.5 && 3f/4.0*0.5 <= harvestProgress) {
      // shift the history to the right (oldest data key = last index in the array)
      for(int i = data.historyIn.Length - 1; i >= 0; i--) data.historyIn[i] = i > 0 ? data.historyIn[i-1] : 0;
    }
  }

  // ---

  public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int index) {
    // get depot fertility
    CItem_ContentField.FertilityData fertilityData = itemField.GetFertility_YearlyData(GMouse.mouseWorldCoords);

    // update UI only when it changes
    if(strFertility.IsModified(fertilityData.fertility)) {
      // Wraps the reason in parentheses on the FertilityData object the field item hands out, so
      // it reads as a suffix in the hint.
      if(fertilityData.fertilityMainReason != null) fertilityData.fertilityMainReason = $" ({fertilityData.fertilityMainReason})";
      strFertility.Set(SLoc.Get("UI_MouseInfo_Farm", Mathf.Round(100*fertilityData.fertility), fertilityData.fertilityMainReason));
    }

    // The hint colour slides from light red at fertility 0 to green at fertility 1.
    SSceneSingleton<SSceneUIOverlay>.Inst.ShowMouseInfo(
      strFertility.ToString(),
      Color.Lerp(new Color(1.0f, 0.3f, 0.3f), Color.green, fertilityData.fertility)
    );

    return base.Update_TryToBuild(coords, coordsLastFrame, index);
  }

  // ---

  public void UpdateField_1s(SFarms.SiloData data, int2 nei) {

    // check empty && place filed on ground
    CItem_Content neiContent = SSingleton<SWorld>.Inst.GetContent(nei);

    // A field needs an empty hex or auto-destructible content, dirt ground, water no deeper than
    // waterDepthMin, and a cooldown of exactly zero.
    if(neiContent == null || neiContent.isDestructibleAuto) {
      if(!(neiContent is CItem_ContentField) && SSingleton<SWorld>.Inst.GetGround(nei) is CItem_GroundDirt && data.farmPlantingCooldown == 0.0f &&
         GHexes.water[nei.x, nei.y] <= GWater.waterDepthMin
      ) {
        // The new cooldown blocks the remaining fields in this pass, so each Update01s call builds
        // at most one field.
        itemField.Build(nei, -1, false);
        data.farmPlantingCooldown = Random.Range(plantingCooldownMin, plantingCooldownMax);
      }
    }

    // FIELD REINIT ABANDONNED VALUE :OK:
    if(neiContent is CItem_ContentField field) {
      // A visit from a farm keeps the abandonment counter at 0, which stops Update10s_Planet from
      // rotting and destroying the field; neiContent was read before the build, so a field built
      // in this call is reset on a later visit.
      field.dataAbandonned.SetValue(nei, 0);
    }
  }

  public void UpdateField_01s(SFarms.SiloData data, int2 nei, double harvestProrgess_LastFrame, double harvestProgress) {
    // A per-hex offset spreads stage changes across ticks; the method does nothing unless this hex
    // crossed a stage boundary.
    int ageOld = GetAge0_3(nei, harvestProrgess_LastFrame);
    int ageNew = GetAge0_3(nei, harvestProgress);

    if(ageNew == ageOld) return;

    CItem_ContentField field = SSingleton<SWorld>.Inst.GetContent(nei) as CItem_ContentField;
    if(field == null) return;

    // The stored age can lag behind the clock stage after a failed or unpaid planting.
    int age = field.dataAge.GetValue(nei);

    // A stored stage 3 turning to stage 0 is a harvest: the reward goes to nbOut, capped at
    // itemOut_NbMax, and to the running history slot.
    if(age == 3 && ageNew == 0) { // harvest
      data.nbOut = Mathf.Min(data.nbOut + harvestReward, itemOut_NbMax);
      data.historyOut[0] += harvestReward;
    }

    if(ageNew != 0) {
      // Any growth step fails to 0 when nbIn is at or below -10, or when instant fertility is
      // below the hex's random value.
      if(data.nbIn <= -10f || field.GetFertility_Instant(nei) < SMisc.Random(nei.x, nei.y)) {
        ageNew = 0;
      }
    }

    if(age == 0 && ageNew == 1) { // plant
      // Planting needs the full cost in stock; otherwise the field stays at 0 until the next
      // 0-to-1 crossing.
      if(data.nbIn >= plantingCost) {
        data.nbIn -= plantingCost;
        data.historyIn[0] += plantingCost;
      }
      else {
        ageNew = 0; // no water no plant
      }
    }

    // apply change server-side
    if(ageNew == 0 || age == ageOld) { // change NOW only if we rot or this is the first update (harvested field)
      // Growth is written only when the stored age equals the previous stage, so a lagging field
      // waits at 0 instead of jumping mid-cycle; for example, stored 0 while the stages go from 1
      // to 2 leaves the field at 0.
      field.SetAge(nei, ageNew);
    }
  }

  public override void GenerateItemBuildingMesh(int2 coords, bool isValid, CItem item, bool validWithShift = false, int index = 0) {
    base.GenerateItemBuildingMesh(coords, isValid, item, validWithShift, index);

    // Outside range-building mode every preview hex shows the ring; in that mode only the hex
    // under the mouse does, widened by debugCtrlRange.
    if(!GScene3D.isRangeBuilding || coords == GScene3D.mouseoverCoords) {
      SSceneSingleton<SScene3D>.Inst.uiHex_DepotRange.GenerateDepotRange(
        coords, rangeFields + (GScene3D.isRangeBuilding ? GScene3D.debugCtrlRange : 0),
        GColors.hexDepotRange_Exterior, GColors.hexDepotRange_Interior, index
      );
    }
  }

  // ---

  private int GetAge0_3(int2 nei, double harvestProgress01) {
    // The offset is -0.25 plus half of the hex's SMisc.Random value, which shifts that hex's stage
    // boundaries by up to a quarter stage when that value lies in 0..1.
    double noise = -0.25 + 0.5 * SMisc.Random(nei.x, nei.y);
    // Adding 4 keeps the value positive before truncation; for example, progress 0.6 with offset
    // 0.1 gives int(6.5) = 6, stage 2, and progress 0 with offset -0.2 gives 3.
    return ((int)(4.0 + 4.0*harvestProgress01 + noise)) % 4;
  }

  private double GetHarvestProgress0_1(bool lastFrame) {
    double time     = (lastFrame ? GItems.simuPlanetTime_LastUpdate01s : GItems.simuPlanetTime_CurrentUpdate01s);
    // Dividing time by dayDuration gives days, and dividing that by daysPerYear gives years; the
    // 0.25 offset doubled puts time 0 at cycle progress 0.5.
    double progress = time / GPlanet.dayDuration;
    return nbHarvestPerYear * (0.25 + progress/GPlanet.daysPerYear);
  }

  // ---

  public override void Update_IfVisible(int2 coords, System.Collections.Generic.List<Transform> modelsTrs, bool updateAtBuild = false) {
    base.Update_IfVisible(coords, modelsTrs, updateAtBuild);

    // Plays the item's sound at the hex position when a sound is set.
    sound?.Play(GHexes.Pos(coords), 1.0f, 1);
  }
}
