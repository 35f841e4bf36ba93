/*
 * Places cities and mineral deposits on the hex map by random sampling, as static entry points
 * that the MoonSharpUserData attribute exposes to MoonSharp Lua scripts. City placement registers
 * each accepted hex in GGame.cities. Ore placement then reads per-hex city data: pf_G as the
 * distance to a city and pf_ParentDir as the owning city id. Each deposit is seeded on a dirt hex,
 * grown by random flood fill, given randomized quantities, and lowered toward its edges by two
 * smoothing passes. All routines write directly into the GHexes arrays and share static list
 * buffers, so calls must not overlap.
 */
using MoonSharp.Interpreter;
using System.Collections.Generic;
using UnityEngine;

[MoonSharpUserData]
public class SWorld_GenerationLua : SSingleton<SWorld_GenerationLua>
{
    //--------------------------------------------------------------------------------------------------
    public static void GenerateCities(int nb,
                                      float altitudeMin,
                                      float distToPoles,
                                      float distToLeftRight,
                                      int distToMountains,
                                      float distToOtherCities)
    {
        // Clearing first keeps city ids, taken from the list count below, running 0 to n-1 without
        // gaps.
        GGame.cities.Clear();

        for (int i = 0; i < nb; ++i)
        {
            int iTry = 0;
            // Each city gets up to this many random hexes; if every try fails, that city is
            // skipped and fewer than nb cities result.
            int nbTries = 100000;
            for (iTry = 0; iTry < nbTries; ++iTry)
            {
                int2 coords = new int2(Random.Range(0, GWorld.size.x), Random.Range(0, GWorld.size.y));

                // Attempt progress goes in as a fraction, e.g. try 50000 of 100000 passes 0.5.
                if (SCities.Inst.TryGenerateCity((float)iTry / nbTries,
                                                 coords,
                                                 altitudeMin,
                                                 distToPoles,
                                                 distToLeftRight,
                                                 distToMountains,
                                                 distToOtherCities))
                {
                    // The id equals the city's index in GGame.cities, which GenerateOre compares
                    // with pf_ParentDir.
                    CCity item = new CCity(GGame.cities.Count, coords);
                    GGame.cities.Add(item);
                    Debug.Log("- Lua: city generated at " + coords.ToString() 
                        + "\t it=" + iTry.ToString()
                        + "\t name=" + item.name);
                    break;
                }
            }
        }

        // Runs once after all cities exist, with the same altitude threshold that ore generation
        // uses to detect oceans.
        SCities.Inst.ComputeDistanceFromCities(mineralsGenOceanAltitude, false);
    }

    //--------------------------------------------------------------------------------------------------
    const float mineralsGenOceanAltitude = 2.0f;
    /// <summary>
    /// Asks for nbFields fields around each city, limited to hexes that city owns within the given
    /// distance band.
    /// </summary>
    public static void GenerateOre_PerCity_Dist(CItem_GroundMineral mineral, int nbFields, int distToCitiesMin, int distToCitiesMax, bool onOceans, int nbHexesMin, int nbHexesMax)
    {
        foreach (CCity c in GGame.cities)
        {
            GenerateOre(mineral, nbFields, c.cityId, distToCitiesMin, distToCitiesMax, onOceans, nbHexesMin, nbHexesMax);
        }
    }

    //--------------------------------------------------------------------------------------------------
    public static void GenerateOre_Global_Dist(CItem_GroundMineral mineral, int nbFields, int distToCitiesMin, bool onOceans, int nbHexesMin, int nbHexesMax)
    {
        // cityId -1 disables the ownership filter, and 10000 serves as the distance ceiling.
        GenerateOre(mineral, nbFields, -1, distToCitiesMin, 10000, onOceans, nbHexesMin, nbHexesMax);
    }

    //--------------------------------------------------------------------------------------------------
    public static void GenerateOre_Global_Rate(CItem_GroundMineral mineral, int nbFields, float distToCitiesMinRate, bool onOceans, int nbHexesMin, int nbHexesMax)
    {
        List<int> distFromCityPer1000SortedDescending = SCities.Inst.distFromCityPer1000Hexes;
        // The index is Count times rate, truncated: 1000 entries with rate 0.25 reads entry 250.
        // The rate must stay below 1 to keep the index in range.
        int distToCitiesMin = distFromCityPer1000SortedDescending[(int)(distFromCityPer1000SortedDescending.Count * distToCitiesMinRate)];
        GenerateOre(mineral, nbFields, -1, distToCitiesMin, 10000, onOceans, nbHexesMin, nbHexesMax);
    }

    //--------------------------------------------------------------------------------------------------
    static void GenerateOre(CItem_GroundMineral mineral, int nbFields, int cityId, int distToCitiesMin, int distToCitiesMax, bool onOceans, int nbHexesMin, int nbHexesMax)
    {
        // This is a float because each field counts as its size relative to the average requested
        // size, not as 1.
        float nbFieldsGenerated = 0.0f;
        Debug.Log("- Lua: GenerateOre_Global() mineral=" + mineral.codeName + " nb=" + nbFields.ToString() + " cityId=" + cityId.ToString() + " onOceans=" + onOceans.ToString() + " dist=" + distToCitiesMin.ToString() + "-" + distToCitiesMax.ToString());

        for (int iTry = 0; iTry < 100000; ++iTry)
        {
            // Randomize coords
            int2 coords = new int2(Random.Range(0, GWorld.size.x - 0), Random.Range(0, GWorld.size.y - 0));

            // Check distance to city
            float distToCity = GHexes.pf_G[coords.x, coords.y];
            // Hexes whose pf_G value falls outside the min-max band are rejected before any other
            // check.
            if (distToCity < distToCitiesMin || distToCity > distToCitiesMax)
                continue;

            // Check for oceans
            if (!onOceans && GHexes.altitude[coords.x, coords.y] <= mineralsGenOceanAltitude)
                continue;

            // Check for city
            if (cityId >= 0 && GHexes.pf_ParentDir[coords.x, coords.y] != cityId)
                continue;

            // A seed must be a non-mountain hex whose ground is dirt, so it never lands on an
            // existing deposit.
            if (!GHexes.HasFlag(coords, GHexes.Flag.IsHex) || GHexes.IsMountain(coords) || GHexes.GroundId(coords) != GItems.itemDirt.id)
                continue;

            // Generate the field
            nbFieldsGenerated += GenerateOreField(mineral, nbHexesMin, nbHexesMax, coords);

            // The half-field margin rounds the total: with nbFields 3, three fields of 0.9 reach
            // 2.7, which is above 2.5, so generation stops.
            if (nbFieldsGenerated > nbFields - 0.5f)
                break;
        }
    }

    //--------------------------------------------------------------------------------------------------
    static List<int2> _bufferOpen = new List<int2>();
    /// <summary>
    /// These buffers are shared static state, reused by every field and by GenerateOre_Depleted.
    /// </summary>
    static List<int2> _bufferNodes = new List<int2>();
    /// <summary>
    /// Seven slots are filled by GetNeighborsCoords, but only the first six are read here.
    /// </summary>
    static int2[] _bufferNeis = new int2[7];
    /// <summary>
    /// Grows one deposit from startCoords and writes its ground ids and quantities. It returns the
    /// deposit's size divided by the mean of the min and max sizes.
    /// </summary>
    static float GenerateOreField(CItem_GroundMineral mineral, int nbHexesMin, int nbHexesMax, int2 startCoords)
    {
        _bufferOpen.Clear();
        _bufferOpen.Add(startCoords);

        _bufferNodes.Clear();
        _bufferNodes.Add(startCoords);

        // The seed is converted first, so the dirt test on neighbors can never add it again.
        GHexes.groundId[startCoords.x, startCoords.y] = mineral.id;
        // The integer overload excludes the maximum: min 20 and max 40 yield 20 to 39.
        int nbHexesTarget = Random.Range(nbHexesMin, nbHexesMax);

        for (int i = 0; i < nbHexesTarget; ++i)
        {
            // One expansion can add up to six hexes, so the size may pass the target by up to
            // five. Growth also ends when no open hex remains.
            if (_bufferNodes.Count >= nbHexesTarget || _bufferOpen.Count <= 0)
                break;

            // Get a random item from open
            int index = Random.Range(0, _bufferOpen.Count);
            int2 current = _bufferOpen[index];
            _bufferOpen.RemoveAt(index);

            // Add all of its neighbors
            SWorld.Inst.GetNeighborsCoords(current, _bufferNeis, false);

            for (int iNei = 0; iNei < 6; ++iNei)
            {
                int2 nei = _bufferNeis[iNei];
                if (nei.Negative)
                    continue;

                // Converted hexes stop being dirt, so each hex enters the buffers at most once.
                if (GHexes.groundId[nei.x, nei.y] != GItems.itemDirt.id || GHexes.IsMountain(nei))
                    continue;

                // Neighbors 0 and 3 are always taken, and the others with 30% chance. Targets
                // below 30 take every qualifying neighbor.
                if (Random.value < 0.3f || iNei == 0 || iNei == 3 || nbHexesTarget < 30)
                {
                    GHexes.groundId[nei.x, nei.y] = mineral.id;
                    _bufferOpen.Add(nei);
                    _bufferNodes.Add(nei);
                }
            }
        }

        // Set random ground data at all nodes
        float mineralQuantity = mineral.quantityMax_WithOption;
        for (int i = 0; i < _bufferNodes.Count; ++i)
        {
            // With quantity 1000, each hex starts between 800 and 1000.
            GHexes.groundData[_bufferNodes[i].x, _bufferNodes[i].y] = (ushort)(mineralQuantity * Random.Range(0.8f, 1.0f));
        }

        // Lower and lower quantities at field borders
        int nbIterationLerp = 2;
        // Both passes update values in place, so later nodes see neighbors already lowered in the
        // same pass.
        for (int iLerp = 0; iLerp < nbIterationLerp; ++iLerp)
        for (int i = 0; i < _bufferNodes.Count; ++i)
        {
            int2 nodeCoords = _bufferNodes[i];

            // Get lowest neighboor (0 if a neighbor is not of this mineral)
            SWorld.Inst.GetNeighborsCoords(nodeCoords, _bufferNeis, false);
            // If every neighbor is skipped, this stays MaxValue and the cap below leaves the value
            // unchanged.
            int minNeighbor = int.MaxValue;
            for (int iNei = 0; iNei < 6; ++iNei)
            {
                int2 neiCoords = _bufferNeis[iNei];
                if (!neiCoords.Positive)
                    continue;

                // Once a non-mineral neighbor sets 0, later Min calls keep it at 0, which marks
                // the node as a border hex.
                minNeighbor = GHexes.groundId[neiCoords.x, neiCoords.y] != mineral.id
                    ? 0
                    : Mathf.Min(minNeighbor, GHexes.groundData[neiCoords.x, neiCoords.y]);
            }

            int curValue = GHexes.groundData[nodeCoords.x, nodeCoords.y];
            float alea = SMisc.Random(nodeCoords.x, nodeCoords.y, 0, 0);
            // Example with target 60 and alea 0.5: lerp is 0.40. A small field at a border with
            // alea 0.1 gets 0.21; otherwise alea 0.5 gives 0.475.
            float currentLerpForNode = nbHexesTarget > 50
                ? 0.30f + 0.2f * alea
                : alea < 0.2 && minNeighbor == 0
                ? 0.20f + 0.1f * alea
                : 0.45f + 0.05f * alea;

            // Quantity 1000, lerp 0.40: a border node is capped at 400, and a node next to it at
            // 400 + 400 = 800.
            GHexes.groundData[nodeCoords.x, nodeCoords.y] = (ushort)Mathf.Min(curValue, minNeighbor + mineralQuantity * currentLerpForNode);
        }

        // With min 20, max 40 and 24 hexes, this returns 24 / 30 = 0.8.
        return _bufferNodes.Count / ((nbHexesMax + nbHexesMin) / 2.0f);
    }

    //--------------------------------------------------------------------------------------------------
    public static void GenerateOre_Depleted(CItem_GroundMineral mineral, int nbToSwpawn)
    {
        Debug.Log("\t- Respawn " + nbToSwpawn.ToString() + " mineral " + mineral.codeName);
        int nbSpawned = 0;
        // Tries continue until the limit even after the amount is reached; once it is, the while
        // loop below no longer runs.
        for (int iTry = 0; iTry < 100000; ++iTry)
        {
            int2 coords0 = new int2(Random.Range(0, GWorld.size.x), Random.Range(0, GWorld.size.y));

            // Only hexes whose content-or-ground is dirt qualify.
            if (!(SWorld.Inst.GetContentOrGround(coords0) is CItem_GroundDirt))
                continue;

            // Hexes with water deeper than the minimum depth are rejected.
            if (GHexes.water[coords0.x, coords0.y] > GWater.waterDepthMin)
                continue;

            _bufferOpen.Clear();
            _bufferOpen.Add(coords0);

            // Open holds only the seed and nothing adds to it, so each accepted hex receives
            // exactly one deposit.
            while (nbSpawned < nbToSwpawn && _bufferOpen.Count > 0)
            {
                // Extract a random item from open
                int index = Random.Range(0, _bufferOpen.Count);
                int2 coords = _bufferOpen[index];
                _bufferOpen.RemoveAt(index);

                // Set mineral at coords
                SetMineral(mineral, coords, ref nbSpawned, 300, 600);
            }
        }
    }

    //--------------------------------------------------------------------------------------------------
    static void SetMineral(CItem_GroundMineral mineral, int2 c, ref int nbSpawned, int nbMin, int nbMax)
    {
        // A hex that already holds this mineral gets the new amount added; any other hex has its
        // data replaced.
        bool isFirst = GHexes.groundId[c.x, c.y] != mineral.id;
        GHexes.groundId[c.x, c.y] = mineral.id;
        // Amounts run from 300 to 599, so respawning 1000 touches two to four hexes and may
        // overshoot the target.
        int newAmount = Random.Range(nbMin, nbMax);

        GHexes.groundData[c.x, c.y] = (ushort)((isFirst ? 0 : GHexes.groundData[c.x, c.y]) + newAmount);
        nbSpawned += newAmount;
        Debug.Log("\t\t- Add " + newAmount.ToString() + " mineral " + mineral.codeName + " at " + c.ToString());
    }

    //--------------------------------------------------------------------------------------------------
    public static void GenerateOneContent(CItem_Content item, CItem_Ground supportItem, string description)
    {
        // start just on a random hex to find a new location for the plant
        int startIndex = Random.Range(0, GHexes.indexesRandom.Length);
        // Starting at a random offset and wrapping with modulo visits every entry of indexesRandom
        // exactly once.
        for (int i = 0; i < GHexes.indexesRandom.Length; ++i)
        {
            // try to place a plant randomly on the map
            int2 iCoord = SMisc.IntToCoord(GHexes.indexesRandom[(i + startIndex) % GHexes.indexesRandom.Length]);

            // only make some plants near water or whatever the rule for the plant is
            int2 nei = SWorld.Inst.FindInNeighbors(iCoord, (int2 c) =>
            {
                // The predicate matches a neighbor whose ground differs from the support item.
                return !(GHexes.GroundId(c) == supportItem.id);
            }, true, false);

            // A negative result means no such neighbor was found, so the content is placed at the
            // first such hex. If no hex qualifies, nothing is placed.
            if (nei.Negative)
            {
                GHexes.contentId[iCoord.x, iCoord.y] = item.id;
                break;
            }
        }
    }

}
