/*
 * Simulates water held in a coarse cloud grid laid over the hex world, and gives the ground water
 * available at the planet's average temperature. Reset must run before Update. It marks which
 * cloud cells cover any hex, stores a wind angle per grid row, and caches up to eight neighbour
 * cells per cell in GWater. Update then walks a slice of columns for each stretch of simulated
 * time and spreads water to those cached neighbours.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

#region SRain
public class SRain : SSingleton<SRain>
{
    /// <summary>
    /// Maps the average temperature to 0..1 between the water start and end temperatures and
    /// applies 0.25x + 0.75x³, so water stays scarce until the range is nearly reached. For
    /// example, x = 0.5 gives 0.125 + 0.09375 = 0.21875 of the initial ground water, and x = 1
    /// gives all of it.
    /// </summary>
    public float GetGroundWaterAvailable()
    {
        float temp = SSingleton<SPlanet>.Inst.GetTemperatureAveragePlanet();

        float between0and1 = Mathf.Clamp01((temp - GPlanet.waterStartTemp) / (GPlanet.waterEndTemp - GPlanet.waterStartTemp));
        return GPlanetOptions.WaterInGroundInitial_WithOption * (0.25f * between0and1 + 0.75f * Mathf.Pow(between0and1, 3f));
    }

    /// <summary>
    /// Moves from startCoords by horizontal columns per step on the row offset by vertical,
    /// wrapping x around the grid. It returns the first cell that holds a hex (value &gt;= 0), or
    /// int2.negative if the row leaves the grid.
    /// </summary>
    private int2 GetNextSuperhex(int2 startCoords, int horizontal, int vertical)
    {
        for (int tot = 1; tot < GWater.cloudsGridSize.x; tot++)
        {
            int2 neiCoords = new int2(SMisc.Mod(startCoords.x + horizontal * (tot), GWater.cloudsGridSize.x), startCoords.y + vertical);
            if (neiCoords.y < 0 || neiCoords.y >= GWater.cloudsGridSize.y)
                return int2.negative; // became >90° lattitude or <-90°
            if (GWater.cloudsGrid[neiCoords.x, neiCoords.y] >= 0f)
                return neiCoords;
        }
        Debug.LogError("startCoords=" + startCoords + "  hor=" + horizontal + " vert=" + vertical);
        return new int2(0, 0);
    }

    /// <summary>
    /// A value of -1 marks a cloud cell with no hex under it. Later steps and Update skip such
    /// cells.
    /// </summary>
    public void Reset()
    {
		// clear
		for (int j = 0; j < GWater.cloudsGridSize.x; j++)
        {
            for (int i = 0; i < GWater.cloudsGridSize.y; i++)
            {
                GWater.cloudsGrid[j, i] = -1f;

            }

        }
        // initialise clouds water (0 indicating it's a hex)
        for (int j = 0; j < GWorld.size.x; j++)
        {
            for (int i = 0; i < GWorld.size.y; i++)
            {
                if (GHexes.IsHex(new int2(j, i)))
                    GWater.cloudsGrid[j / 10, i / 10] = 0f;
            }

        }
        // precalc neis
        float spli = ((float)GWater.cloudsGridSize.y / 6.0f);
        float[,] anglesByZone = new float[,] {
                                { -90.0f, 0.0f },
                                { 0.0f, 90.0f },
                                { -90.0f, -180.0f },
                                { -180.0f, 90.0f },
                                { -90.0f, 0.0f },
                                { 0.0f, 90.0f } };

        for (int i = 0; i < GWater.cloudsGridSize.y; i++)
        {
            // Rows fall into six equal latitude bands. With 60 rows, spli = 10, and row 15 gives
            // zone 1 and t = 0.5, so the angle is LerpAngle(0, 90, 0.5) = 45.
            int zone = 6 * i / GWater.cloudsGridSize.y;
            float t = ((float)i - spli * (float)zone) / spli;
            GWater.windAngle[i] = Mathf.LerpAngle(anglesByZone[zone, 0], anglesByZone[zone, 1], t);

            for (int j = 0; j < GWater.cloudsGridSize.x; j++)
            {

                int2 c = new int2(j, i);
                if (GWater.cloudsGrid[j, i] < 0)
                {
                    continue;
                }
                // Slots 3 and 4 hold the nearest active cells to the left and right. Slots 0–2 and
                // 5–7 hold three cells on the two adjacent rows: the first is found leftwards,
                // then each next one rightwards from the previous.
                GWater.cloudsNeis[j, i, 3] = GetNextSuperhex(c, -1, 0);
                GWater.cloudsNeis[j, i, 4] = GetNextSuperhex(c, 1, 0);
                if (c.y - 1 >= 0)
                {
                    GWater.cloudsNeis[j, i, 0] = GetNextSuperhex(c, -1, 1);
                    GWater.cloudsNeis[j, i, 1] = GetNextSuperhex(GWater.cloudsNeis[j, i, 0], 1, 0);
                    GWater.cloudsNeis[j, i, 2] = GetNextSuperhex(GWater.cloudsNeis[j, i, 1], 1, 0);
                }

                if (c.y + 1 < GWater.cloudsGridSize.y)
                {
                    GWater.cloudsNeis[j, i, 5] = GetNextSuperhex(c, -1, -1);
                    GWater.cloudsNeis[j, i, 6] = GetNextSuperhex(GWater.cloudsNeis[j, i, 5], 1, 0);
                    GWater.cloudsNeis[j, i, 7] = GetNextSuperhex(GWater.cloudsNeis[j, i, 6], 1, 0);
                }

            }
        }
    }

    public void Update()
    {
        SDebug.FPS_Start("- SRain.Update()", 1);

        int2 cloudsGridsize = GWater.cloudsGridSize;
        (int, int) ii = SMisc.GetSimuLoopIndexes(GMain.simuPlanetTime_LastFrame, GMain.simuPlanetTime, 1f, cloudsGridsize.x);
        int startI = ii.Item1;
        int nbIterationsToDo = ii.Item2;
        for (int iter = 0; iter < nbIterationsToDo; iter++)
        {

            int i = (startI + iter) % cloudsGridsize.x;

            for (int j = 0; j < cloudsGridsize.y; j++)
            {
                if (i < 0 || j < 0 || i >= cloudsGridsize.x || j >= cloudsGridsize.y)
                    Debug.LogError(i + ":" + j);
                if (GWater.cloudsGrid[i, j] > 0)
                {
                    // Half of the cell's water leaves each pass. It is shared among the set
                    // neighbour slots in proportion to cloud coverage, floored at 0.02. For
                    // example, 10 water with weights 0.5 and 0.02 sends about 4.81 and 0.19. The
                    // whole half is passed on whenever at least one slot is set.
                    float currentOut = 0.5f * GWater.cloudsGrid[i, j];
                    GWater.cloudsGrid[i, j] -= currentOut;
                    float totWeight = 0.0f;
                    for (int n = 0; n < 8; n++)
                    {
                        int2 nei = GWater.cloudsNeis[i, j, n];
                        if (nei.Negative)
                            continue;
                        totWeight += Mathf.Max(0.02f, SSingleton<SViewClouds>.Inst.GetCloudNeiPercentageCovered(j, n));
                    }
                    for (int n = 0; n < 8; n++)
                    {
                        int2 nei = GWater.cloudsNeis[i, j, n];
                        if (nei.Negative)
                            continue;

                        float ratioToNei = Mathf.Max(0.02f, SSingleton<SViewClouds>.Inst.GetCloudNeiPercentageCovered(j, n));

                        GWater.cloudsGrid[nei.x, nei.y] += (currentOut / totWeight * ratioToNei);
                    }
                }

            }
        }
        SDebug.FPS_End();
    }

    /// <summary>
    /// Moves 2.5% of this cell's water to the neighbour only when this cell is wet enough and holds
    /// more than ten times the neighbour's water. For example, 100 and 5 become 97.5 and 7.5.
    /// </summary>
    private void Balance(int i, int j, int neiI, int neiJ)
    {
        float myW = GWater.cloudsGrid[i, j];
        float neiW = GWater.cloudsGrid[neiI, neiJ];
        if (myW > GWater.waterWetDepthMin && myW > 10.0f * neiW)
        {
            GWater.cloudsGrid[i, j] = myW - 0.025f * myW;
            GWater.cloudsGrid[neiI, neiJ] = neiW + 0.025f * myW;
        }
    }

}

#endregion
