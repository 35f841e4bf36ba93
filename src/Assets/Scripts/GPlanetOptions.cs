/*
 * Stores the new-planet settings. Each setting is a choice among nbValues steps, five for all four
 * settings here, and its chosen index is held in value. The derived properties turn the chosen
 * indexes into multipliers by indexing the per-option arrays. Each of those arrays therefore needs
 * at least nbValues entries, and a value outside 0–4 would throw.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[GlobalData]
[MoonSharpUserData]
public static class GPlanetOptions
{
    /// <summary>
    /// Index 0 and index 1 both give 2; index 0 is also treated as infinite minerals by
    /// MineralsInfinite.
    /// </summary>
    public static float[] mineralQuantityMult_PerOption = new float[] { 2f, 2f, 1f, .75f, .5f };
    public static float[] waterInGroundInitialMult_PerOption = new float[] { .15f, .4f, 1f, 3f, 4f };
    public static float[] objectiveForestMult_PerOption = new float[] { .4f, .7f, 1f, 1f, 1f };
    public static float[] mountainsModifier_PerOption = new float[] { 2f, 1.2f, 1f, .75f, .5f };
    public static float[] cityDegrowthLimit_PerOption = new float[] { 0, 30f, 50f, 75f, 100f };

    public class CPlanetOption
    {
        /// <summary>
        /// value starts at 0 (the first choice); the constructor does not apply DefaultValue.
        /// </summary>
        public int value;
        public int nbValues;
        public string locName;
        public CPlanetOption(int nbValues_, string locName_)
        {
            this.nbValues = nbValues_;
            this.locName = locName_;
        }
        /// <summary>
        /// Integer division picks the middle index: 5 / 2 = 2.
        /// </summary>
        public int DefaultValue => (nbValues / 2);
    }

    public static CPlanetOption resources = new CPlanetOption(5, "NewPlanet_Resources");
    public static CPlanetOption water = new CPlanetOption(5, "NewPlanet_Water");
    public static CPlanetOption mountains = new CPlanetOption(5, "NewPlanet_Mountains");
    public static CPlanetOption cityGrowth = new CPlanetOption(5, "NewPlanet_CityGrowth");
    public static CPlanetOption[] listOptions = new CPlanetOption[]
    {
        resources,
        water,
        mountains,
        cityGrowth
    };

    public static bool MineralsInfinite => resources.value == 0;
    public static float MineralsQuantityMult => mineralQuantityMult_PerOption[resources.value];
    public static float WaterInGroundInitialMult => waterInGroundInitialMult_PerOption[water.value];
    /// <summary>
    /// With the middle water choice the multiplier is 1, so the result equals
    /// GWater.waterInGroundInitial.
    /// </summary>
    public static float WaterInGroundInitial_WithOption => waterInGroundInitialMult_PerOption[water.value] * GWater.waterInGroundInitial;
    /// <summary>
    /// Indexed by the water choice, not by a separate forest setting.
    /// </summary>
    public static float ObjectiveForestMult => objectiveForestMult_PerOption[water.value];
    public static float MountainsModifier => mountainsModifier_PerOption[mountains.value];
    public static float CityDegrowthLimit => cityDegrowthLimit_PerOption[cityGrowth.value];
}
