/*
 * Derives the calendar, seasonal tilt and per-hex temperatures from GMain.simuPlanetTime and the
 * GPlanet settings, and tracks the greenhouse temperature rise. ComputeTemperaturesInitial must
 * run before any temperature getter, because it fills the per-row, per-day tables they read.
 * Update recomputes temperatureRise from the gas counts and appends daily samples. Save and Load
 * persist those series and counts in a fixed order, and Load then rebuilds the rise.
 */
using System;
using UnityEngine;

public class SPlanet : SSingleton<SPlanet>
{
	public int GetDay()
	{
		return (int)(GMain.simuPlanetTime / GPlanet.dayDuration);
	}
    public float GetDayF()
    {
        return (float)(GMain.simuPlanetTime / GPlanet.dayDuration);
    }
    public int GetYear()
	{
		return GetDay() / GPlanet.daysPerYear;
	}
    public int GetDayOfYear()
    {
        return GetDay() % GPlanet.daysPerYear;
    }

    public int GetMonth()
    {
        // Months and days of month are zero-based: with 300 days and 12 months each month has 25
        // days, so day of year 130 gives month 5, day 5.
        return GetDayOfYear() / (GPlanet.daysPerYear / GPlanet.monthsPerYear);
    }
    public int GetDayOfMonth()
    {
        return GetDayOfYear() % (GPlanet.daysPerYear / GPlanet.monthsPerYear);

    }
    public void SetDate(int year, int month, int day)
    {
        // Inverse of the getters above, using the same integer month length; the last-frame time
        // is set equal to the new time so the two do not differ right after the jump.
        GMain.simuPlanetTime = (year * GPlanet.daysPerYear + month * (GPlanet.daysPerYear / GPlanet.monthsPerYear) + day) * GPlanet.dayDuration;
        GMain.simuPlanetTime_LastFrame = GMain.simuPlanetTime;
    }

    public float GetPlanetInclination(int day = -1)
    {
        // A negative day means the current fractional day. With a maximum of 20 and 300 days, day
        // 0 gives -20, day 75 gives 0 and day 150 gives +20.
        var dayF = day < 0 ? SSingleton<SPlanet>.Inst.GetDayF() : day;
        return -GPlanet.planetInclinationMax * Mathf.Cos(dayF / GPlanet.daysPerYear * Mathf.PI * 2);
    }

    public float GetTemperature(int2 coords)
    {
        // The tables are indexed by row, then by day of year, so every hex in a row shares the
        // base value and differs only by the modifier.
        return GPlanet.temperatures[coords.y, GetDayOfYear()] + GetTemperatureModifier(coords);
    }
    public float GetTemperatureMinMax(int2 coords, out int min, out int max)
    {
        var modifier = GetTemperatureModifier(coords);
        // min and max are that row's yearly extremes plus the current modifier, rounded.
        min = Mathf.RoundToInt(GPlanet.temperaturesMin[coords.y] + modifier);
        max = Mathf.RoundToInt(GPlanet.temperaturesMax[coords.y] + modifier);
        return GPlanet.temperatures[coords.y, GetDayOfYear()] + modifier;
    }

    public float GetTemperatureAverage(int2 coords)
    {
        return GPlanet.temperaturesAverage[coords.y] + GetTemperatureModifier(coords);
    }

    public float GetTemperatureAveragePlanet()
    {
        return GPlanet.temperatureInitialAverage + GPlanet.temperatureRise;
    }

    public float GetTemperatureOfDay(int2 coords, int day)
    {
        return GPlanet.temperatures[coords.y, day] + GetTemperatureModifier(coords);
    }

    float GetTemperatureModifier(int2 coords)
    {
        // Adds the global rise and cools with height. Altitude plus water is multiplied by
        // hexSizeInMeter and divided by 150, so altitude 3, no water and 100 m hexes give 2
        // degrees colder.
        return GPlanet.temperatureRise - (GHexes.altitude[coords.x, coords.y] + GHexes.water[coords.x, coords.y]) * GWorld.hexSizeInMeter / 150f;
    }


    public float GetSF6Pressure()
    {
        return (float)(GPlanet.sf6_NbContainersInAtm * GPlanet.sf6_PressurePerContainer);
    }

    public float GetNF3Pressure()
    {
        return (float)(GPlanet.nf3_NbContainersInAtm * GPlanet.nf3_PressurePerContainer);
    }

    public float GetO2Pressure()
    {
        return (float)(GPlanet.o2_NbTrees * GPlanet.o2_PressurePerTree);
    }

    public float GetO2NeedMultiplier()
    {
        // Assumes a CItem_ContentField exists in GItems.items; otherwise contentField is null and
        // the next line throws. The pressure is remapped from the oxygenMin0..oxygenMin1 range
        // onto 1..0.
        CItem_ContentField contentField = GItems.items.Find(x => x is CItem_ContentField) as CItem_ContentField;
        return SMisc.RemapClamped(GetO2Pressure(), contentField.oxygenMin0, contentField.oxygenMin1, 1f, 0);
    }

    public void Reset()
    {
        GPlanet.dailySF6 = new();
        GPlanet.dailyNF3 = new();
        GPlanet.dailyO2 = new();
        GPlanet.dailyTemperature = new();
        GPlanet.sf6_NbContainersInAtm = 0;
        GPlanet.nf3_NbContainersInAtm = 0;
        GPlanet.o2_NbTrees = 0;
        GPlanet.temperatureRise = 0;
    }
    /// <summary>
    /// Each gas term saturates toward its power as power * (1 - exp(-200 * pressure)); 7500 SF6
    /// containers give pressure 0.005, so the SF6 term is about 45.05 * 0.632 ≈ 28.5 degrees.
    /// </summary>
    public void Update()
    {
        SDebug.FPS_Start("- SPlanet.Update()");

        // Increase temperature with content that add SF6
        GPlanet.temperatureRise = (float)(GPlanet.SF6_Power * (1-Math.Exp(-2 * GetSF6Pressure() / 0.01))) + (float)(GPlanet.NF3_Power * (1 - Math.Exp(-2 * GetNF3Pressure() / 0.01)));

        // A creative-mode temperature other than its default replaces the rise, so that the planet
        // average equals the chosen value.
        if (GCreativeMode.temperature.value != GCreativeMode.temperature.defaultValue)
            GPlanet.temperatureRise = GCreativeMode.temperature.value - GPlanet.temperatureInitialAverage;

        if(GPlanet.temperatureRise >= 1)
            GAchievements.ach_temp_one.SetAchievement();
        if (GPlanet.temperatureRise >= 70)
            GAchievements.ach_temp_70.SetAchievement();

        GAchievements.stat_temperature_increase.SetStat(GPlanet.temperatureRise);


        // Update day data
        int day = SSingleton<SPlanet>.Inst.GetDay();
        // When controlDay.IsChanged returns true for the day number, each daily series gets one
        // new sample.
        if (controlDay.IsChanged(day))
        {
            GPlanet.dailySF6.Add(GetSF6Pressure());
            GPlanet.dailyNF3.Add(GetNF3Pressure());
            GPlanet.dailyO2.Add(GetO2Pressure());
            GPlanet.dailyTemperature.Add(GetTemperatureAveragePlanet());
        }

        SDebug.FPS_End();
    }
    controlValue<int> controlDay = new();

    public void ComputeTemperaturesInitial()
    {
        GPlanet.temperatures = new float[GWorld.size.y, GPlanet.daysPerYear];
        GPlanet.temperaturesMin = new float[GWorld.size.y];
        GPlanet.temperaturesMax = new float[GWorld.size.y];
        GPlanet.temperaturesAverage = new float[GWorld.size.y];

        double totalTemperature = 0d; // the final average temperature should be normalized by the size of the sphere, nor hexagones.
        double totalCosTemperatureDesc = 0d;
        for (int lat = 0; lat < GWorld.size.y; lat++)
        {
            // Rows map linearly to latitude: row 0 is -90 and the last row is +90.
            float latitude = (Mathf.Lerp(-90, 90, (float)lat / (GWorld.size.y - 1)));

            int nbDaysPerLat = GPlanet.daysPerYear;
            float minTemp = int.MaxValue;
            float maxTemp = int.MinValue;
            float tempSum = 0;

            var cos = Mathf.Cos(latitude * Mathf.Deg2Rad);
            totalCosTemperatureDesc += cos; // should have summed cos(r) for every desc x = r * cos(a) => sum of cos.
            for (int i = 0; i < nbDaysPerLat; i++)
            {
                float planetAngle = GetPlanetInclination(i);                

                float temperature;
                GPlanet.temperatures[lat, i] = temperature = (GPlanet.tempMinInitial + GetTempSunshine(latitude, planetAngle));

                minTemp = Mathf.Min(minTemp, temperature);
                maxTemp = Mathf.Max(maxTemp, temperature);                
                var avgAdd = temperature / nbDaysPerLat;
                
                tempSum += temperature;
                // Each row's yearly mean is weighted by cos(latitude), so rows nearer the poles,
                // which cover less of the sphere, count less, and rows at ±90 count for nothing.
                totalTemperature += avgAdd * cos;
            }
            GPlanet.temperaturesMin[lat] = minTemp;
            GPlanet.temperaturesMax[lat] = maxTemp;
            GPlanet.temperaturesAverage[lat] = (float)(tempSum) / nbDaysPerLat;
        }
        GPlanet.temperatureInitialAverage = (float)(totalTemperature / totalCosTemperatureDesc);

        Debug.Log($"{SDebug.Tabs}- Initial average temperature = {GPlanet.temperatureInitialAverage}");
    }

    #region get user inputs or computations

    /// <summary>
    /// The midday case uses the angle between latitude and tilt, and the other case uses the far
    /// side of the planet, 180 - |latitude + tilt|. Negative cosines become 0 before the 1.5 power,
    /// so latitude 0 with tilt 0 gives 1 and 0.
    /// </summary>
    float GetSunshine(float latitude, float planetAngle, bool midday, bool debug = false)
    {
        float latitudeForSun = midday ? Mathf.Abs(latitude - planetAngle) : 180 - Mathf.Abs(latitude + planetAngle);

        return Mathf.Pow(Mathf.Max(0, Mathf.Cos(latitudeForSun * Mathf.Deg2Rad)), 1.5f);

    }
    float GetTempSunshine(float latitude, float planetAngle, bool debug = false)
    {
        // At latitude 80 and tilt 20: (0.354 + 0.072) * 60 ≈ 25.5, so the stored temperature is
        // about -100 + 25.5 = -74.5.
        return (GetSunshine(latitude, planetAngle, true, debug) + GetSunshine(latitude, planetAngle, false, debug)) * GPlanet.tempDeltaSunshine;
    }
    #endregion


    #region Save/Load
    public void Save(CBinaryWriter w)
    {
        // Load reads these fields in exactly this order, so any change here must be matched there.
        w.Write(GPlanet.name);
        w.Write(GPlanet.dailySF6);
        w.Write(GPlanet.dailyTemperature);
        w.Write(GPlanet.sf6_NbContainersInAtm);
        w.Write(GPlanet.dailyNF3);
        w.Write(GPlanet.nf3_NbContainersInAtm);
        w.Write(GPlanet.dailyO2);
    }
	public void Load(CBinaryReader r)
	{
        GPlanet.name = r.ReadString();
		GPlanet.dailySF6 = r.ReadListfloat();
		GPlanet.dailyTemperature = r.ReadListfloat();
		GPlanet.sf6_NbContainersInAtm = r.Readint();
        GPlanet.dailyNF3 = r.ReadListfloat();
        GPlanet.nf3_NbContainersInAtm = r.Readint();

        // Files without the TREES_O2 tag hold no O2 series, so one zero is added per recorded NF3
        // day.
        if (SSingleton<SLoad>.Inst.HasLoadedFileTag(SSaveUtils.Tags.TREES_O2))
            GPlanet.dailyO2 = r.ReadListfloat();
        else
            for (int i = 0; i < GPlanet.dailyNF3.Count; i++)
                GPlanet.dailyO2.Add(0f);

        // temperatureRise and o2_NbTrees are not stored; the rise is rebuilt from the restored
        // container counts with Update's formula, without the creative-mode override.
        GPlanet.temperatureRise = (float)(GPlanet.SF6_Power * (1 - Math.Exp(-2 * GetSF6Pressure() / 0.01))) + (float)(GPlanet.NF3_Power * (1 - Math.Exp(-2 * GetNF3Pressure() / 0.01)));
    }
    #endregion
}
