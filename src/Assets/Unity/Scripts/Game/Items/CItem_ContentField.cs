/*
 * Holds the crop field placed around farms: each hex stores a growth stage 0 to 3 in dataAge and
 * an abandonment counter in dataAbandonned. The farm changes stages through SetAge, which
 * refreshes models and the world texture, and keeps resetting the counter, while Update10s_Planet
 * rots and then destroys a field left unvisited. ComputeFertility rates oxygen pressure, hex water
 * and temperature, either for now or across the two crops of the year. It fills and returns one
 * reused FertilityData instance, so each call overwrites the previous result.
 */
using System.Collections.Generic;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentField : CItem_Content
{
  /// <summary>
  /// Hidden from Lua scripts; set by the farm's Init.
  /// </summary>
  [MoonSharp.Interpreter.MoonSharpHidden]
  public CItem_ContentFarm farmRef; // MUST BE SET MANUALLY (no serialization issue)

  public Color[] colorsWorldFarm;

  // --- PUBLIC AREA ---

  public void SetAge(int2 coords, int age) {
    // serverside
    if(age != dataAge.GetValue(coords)) { // changed
      // Writes and refreshes views only on a real change, so repeating the same age triggers no
      // view updates.
      dataAge.SetValue(coords, age);
      SSingleton<SViewArea >.Inst.OnChangeHex     (coords, SViewArea .FlagsUpdate.Models);
      SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords); // to show planted fields
    }
  }

  public float GetFertility_Instant(int2 coords) {
    return ComputeFertility(coords, true).fertility;
  }

  public FertilityData GetFertility_YearlyData(int2 coords) {
    // computes current vs max fertility
    return ComputeFertility(coords, false);
  }

  /// <summary>
  /// Order must match the MinIndex arguments in ComputeFertility (oxygen, too dry, too wet, too
  /// cold, too hot), because the winning index picks the entry.
  /// </summary>
  public readonly string[] LocFertilityReasons =
    {"Selection_Field_NotEnoughO2", "Selection_Field_TooDry", "Selection_Field_TooWet", "Selection_Field_TooCold", "Selection_Field_TooHot",};

  // ---

  public int   farmRange = 3;
  // temperature : the crop produces half of its life while too cold/hot (super-tolerant crop), because it's seasonal.
  // the 2 middle values are the optmimum
  public float tempMin0  = -5.0f;
  /// <summary>
  /// Example: a temperature of 2.5 gives a cold rate of (2.5 + 5) / (10 + 5) = 0.5; from 10 to 30
  /// both temperature rates are 1.
  /// </summary>
  public float tempMin1  = 10.0f;
  public float tempMax1  = 30.0f;
  public float tempMax0  = 40.0f;
  // water level (zero at 0)
  public float waterMin0 =  0.00001f;
  public float waterMin1 =  0.0001f;
  public float waterMax1 =  0.01f;
  /// <summary>
  /// waterMax1 equals waterMax0, so GetRate01 takes its step branch: the too-wet rate is 1 up to
  /// 0.01 and 0 above it.
  /// </summary>
  public float waterMax0 =  0.01f;
  // oxygen value
  public float oxygenMin0 = 1;
  /// <summary>
  /// The O2 rate ramps from 0 at pressure 1 to 1 at pressure 10.
  /// </summary>
  public float oxygenMin1 = 10;

  // state of the plant (0 <= age <= 3)
  public CItemData dataAge = new CItemData(4, 3);
  public CItemData dataAbandonned = new CItemData(2, 2);

  /// <summary>
  /// The single instance that every ComputeFertility call fills and returns.
  /// </summary>
  FertilityData fertilityData = new FertilityData();

  public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection) {
    base.FillSelectionUI(fullReset, coords, uiSelection);

    // Uses the yearly data; entries 0 and 1 of the temperature lists are the two crops.
    FertilityData data = ComputeFertility(coords, false);
    string strText = SLoc.Get("Selection_Field_Detail",
      GetStatusText(data),
      GetStatusText(data.o2HighEnough, "Selection_Field_NotEnoughO2", "Selection_Field_OK"),
      GetStatusText(data.waterHighEnough, data.waterLowEnough, "Selection_Field_TooDry", "Selection_Field_TooWet", "Selection_Field_OK"),
      GetStatusText(data.tempHighEnough[0], data.tempLowEnough[0], "Selection_Field_TooCold", "Selection_Field_TooHot", "Selection_Field_OK"),
      GetStatusText(data.tempHighEnough[1], data.tempLowEnough[1], "Selection_Field_TooCold", "Selection_Field_TooHot", "Selection_Field_OK")
    );
    uiSelection.textAdditional.Set(strText, false);
  }

  private string GetStatusText(FertilityData d) {
    return GetStatusTextRaw(d.fertilityMainReason != null ? d.fertilityMainReason : SLoc.Get("Selection_Field_OK"), d.fertility);
  }

  private string GetStatusText(float valueHighEnough, string idTooLow, string idOK) {
    return GetStatusTextRaw(SLoc.Get(valueHighEnough < 1.0f ? idTooLow : idOK), valueHighEnough);
  }

  private string GetStatusText(float valueHighEnough, float valueLowEnough, string idTooLow, string idTooHigh, string idOK) {
    // Too low is checked before too high, and the value shown is the worse of the two rates.
    return GetStatusTextRaw(SLoc.Get(valueHighEnough < 1.0f ? idTooLow : valueLowEnough < 1.0f ? idTooHigh : idOK), Mathf.Min(valueHighEnough, valueLowEnough));
  }

  public string GetStatusTextRaw(string text, float value) {
    // Example: 0.42 shows 42 in red, 1.0 shows 100 in green, and 0.8 shows 80 untagged; a closing
    // tag is sent only with an opening one.
    return SLoc.Get("Selection_Field_Value",
      text,
      Mathf.Round(100f * value),
      value < 0.5f ? "<color=red>" : value == 1.0f ? "<color=green>" : null,
      value < 0.5f || value == 1.0f ? "</color>" : null
    );
  }

  public override Color GetColorWorld(int2 coords) {
    // colorsWorldFarm needs an entry for each stage 0 to 3.
    int age = dataAge.GetValue(coords);
    return colorsWorldFarm[age];
  }

  public override void Update10s_Planet(int2 coords, float period) {
    // IF ABANDONED THEN ROT THEN DESTROY=OK
    bool abandonned = dataAbandonned.IncrementIFP(coords);

    // Farms reset the counter on each visit, so reaching 2 means missed visits; the crop rots to
    // stage 0, and the hex is destroyed once IncrementIFP returns true.
    if(dataAbandonned.GetValue(coords) == 2) { // start to rot
      SetAge(coords, 0);
    }

    if(abandonned) {
      Destroy(coords, false, false);
    }
  }

  public override void SpawnContentModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords) {
    if(models != null) {
      GameObject prefab = models.GetAt(dataAge.GetValue(coords));

      Vector3    normal = GHexes.normal[coords.x, coords.y];
      // Up is the hex normal and forward is world up projected onto the slope plane.
      Quaternion qRot   = Quaternion.LookRotation(Vector3.Cross(Vector3.Cross(normal, Vector3.up), normal), normal);
      Transform  tr     = Object.Instantiate(prefab, GHexes.Pos(coords), qRot, parentTr).transform;
      // Unless forcedOrientation is set or the prefab name ends in FixedOrientation, yaw is a
      // random multiple of 60; for example, random 0.55 gives int(3.3) = 3, which is 180 degrees.
      tr.Rotate(0, forcedOrientation < 0 && !prefab.name.EndsWith("FixedOrientation") ? (int)(SMisc.Random(coords.x, coords.y) * 6) * 60 : forcedOrientation, 0, Space.Self);

      hexModelsTrs.Add(tr);
    }

    Update_IfVisible(coords, hexModelsTrs, true);
  }

  // --- PRIVATE AREA ---

  FertilityData ComputeFertility(int2 coords, bool instant) {
    FertilityData fertilityData = this.fertilityData;
    fertilityData.o2HighEnough = GetRate01(SSingleton<SPlanet>.Inst.GetO2Pressure(), oxygenMin0, oxygenMin1);

    float water = GHexes.water[coords.x, coords.y];
    fertilityData.waterHighEnough = GetRate01    (water, waterMin0, waterMin1);
    // Inverted so that 1 means not limiting, like every other factor.
    fertilityData.waterLowEnough  = 1f - GetRate01(water, waterMax1, waterMax0);

    if(instant) {
      float temp      = SSingleton<SPlanet>.Inst.GetTemperature(coords);
      float tempHigh  = GetRate01    (temp, tempMin0, tempMin1);
      float tempLow   = 1f - GetRate01(temp, tempMax1, tempMax0);
      // Instant fertility is the worst of the five factors at the current temperature; this branch
      // leaves the temperature lists and the reason as the previous call set them.
      fertilityData.fertility = SMisc.Min(fertilityData.o2HighEnough, fertilityData.waterHighEnough, fertilityData.waterLowEnough, tempHigh, tempLow);
    }
    else {
      float period = GPlanet.daysPerYear / 2; // == 2 crops/year
      fertilityData.fertility = 0.0f;
      float fertilityMin = 1.0f;
      int fertilityMinIndex = 0; // oxygen

      fertilityData.tempHighEnough.Clear();
      fertilityData.tempLowEnough .Clear();

      for(int cropInTheYear = 0; cropInTheYear < 2; cropInTheYear++) {
        fertilityData.tempHighEnough.Add(1.0f);
        fertilityData.tempLowEnough .Add(1.0f);

        for(int dayInThePeriod = 1; dayInThePeriod < 4; dayInThePeriod++) {
          // Samples each crop at a quarter, half and three quarters of its half-year, shifted by
          // half a period and wrapped to the year; with 20 days a year, crop 0 uses days 7, 10 and
          // 12 and crop 1 uses days 17, 0 and 2.
          int   day       = (int)((dayInThePeriod/4f + cropInTheYear + 0.5f) * period) % GPlanet.daysPerYear;
          float temp      = SSingleton<SPlanet>.Inst.GetTemperatureOfDay(coords, day);
          fertilityData.tempHighEnough[cropInTheYear] = Mathf.Min(fertilityData.tempHighEnough[cropInTheYear], GetRate01    (temp, tempMin0, tempMin1));
          fertilityData.tempLowEnough [cropInTheYear] = Mathf.Min(fertilityData.tempLowEnough [cropInTheYear], 1f-GetRate01(temp, tempMax1, tempMax0));
        }

        var (fertility, fertilityMainReasonIndex) = MinIndex(
          fertilityData.o2HighEnough, fertilityData.waterHighEnough, fertilityData.waterLowEnough, fertilityData.tempHighEnough[cropInTheYear], fertilityData.tempLowEnough[cropInTheYear]
        );
        // The reason comes from the worse crop, and strict < keeps the first crop on a tie.
        if(fertility < fertilityMin) {
          fertilityMin      = fertility;
          fertilityMinIndex = fertilityMainReasonIndex;
        }

        // Yearly fertility is the mean of the two crops' limits.
        fertilityData.fertility += fertility/2.0f;
      }

      // No reason is set when both crops are fully fertile.
      fertilityData.fertilityMainReason = fertilityData.fertility < 1.0f ? SLoc.Get(LocFertilityReasons[fertilityMinIndex]) : null;
    }

    return fertilityData;
  }

  float GetRate01(float value, float value0, float value1) { // 0 0,1 1 >1
    // Equal thresholds make a step, 1 only strictly above; otherwise it is a clamped ramp, where
    // value 5.5 between 1 and 10 gives 0.5.
    if(value1 == value0) return Mathf.Clamp01((value > value1 ? 1 : 0));
    return Mathf.Clamp01((value - value0) / (value1 - value0));
  }

  (float, int) MinIndex(float v0, float v1, float v2, float v3, float v4) {
    float[] values = new float[] { v0, v1, v2, v3, v4 };
    int  resIndex  = 0;
    // On ties the lower index wins.
    for(int i = 1; i < values.Length; i++) if(values[i] < values[resIndex]) resIndex = i;
    return (values[resIndex], resIndex);
  }

  /// <summary>
  /// All rates run from 0 to 1, with 1 meaning not limiting; after a yearly call the temperature
  /// lists hold one entry per crop.
  /// </summary>
  public class FertilityData {
    public List  <float   > tempHighEnough  = new List<float>();
    public List  <float   > tempLowEnough   = new List<float>();
    public       float    waterHighEnough;
    public       float    waterLowEnough;
    public       float    o2HighEnough;
    public       float    fertility;
    public       string   fertilityMainReason;
  }
}
