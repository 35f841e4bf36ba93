/*
 * Simulates one city as a list of hex coordinates around a center, with a population that grows or
 * shrinks and a footprint that follows it. Update01s runs the supply tracker (inData) and the
 * waste tracker (outData) and refreshes labo links. It turns the share of successful deliveries
 * into a score and a status, nudges population from that status, then adds or removes hexes until
 * the count matches the target derived from population. Update1s reconciles the hex list with the
 * world grid, upgrades districts by list position and retints hexes to the labo type. Save and the
 * reading constructor must keep the same field order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CCity
{
	public int cityId;
	public int2 center;
	public List<int2> hexes = new List<int2>();
	public string name;
	/// <summary>
	/// Update01s clamps population to at least 3, so 3 is both the start and the floor.
	/// </summary>
	public double population = 3;
    /// <summary>
    /// Stays -1 until the first Update01s computes the delivery ratio.
    /// </summary>
    public float score = -1;

    public int protectedHexesCount;
    public bool isFullyProtected;

    /// <summary>
    /// The first entry is the reference labo for type and recipe duration; UpdateLaboConnected
    /// prunes entries whose labo no longer reports this city as its first connected city.
    /// </summary>
    public List<int2> registeredLaboCoords = new List<int2>();
    public int laboSpecialisationId = -1;

    /// <summary>
    /// Fractional accumulator: each Update01s adds 0.1/duration, and each whole unit unlocks
    /// progress on one labo hex.
    /// </summary>
    float laboOutput;
    /// <summary>
    /// Number of failed expansions so far; ExpandOneHex lets its search cross this many consecutive
    /// blocked hexes, so repeated failures widen the search until growth stops.
    /// </summary>
    int nbExpandFails;
    /// <summary>
    /// Filled by UpdateDistrictFull with hexes whose labo value differs from the current labo type,
    /// and drained a few at a time by UpdateCityHex.
    /// </summary>
    List<int2> _hexToChangeToLaboType = new List<int2>();

    public CItem_ContentCity GetCityItem(int district)
    {
        return GItems.itemsCities[district];
    }
    public CItem_ContentCityDead GetCityItemDead(int district)
    {
        return GItems.itemsCitiesDead[district];
    }

    public CCityInOutData GetInOutData(bool isOut)
    {
        return isOut ? outData : inData;
    }

    /// <summary>
    /// Places the center item in the world first, so the center is also hexes[0].
    /// </summary>
    public CCity(int cityId_, int2 center_)
    {
        cityId = cityId_;
        center = center_;
        GetCityItem(0).CreateCenter(center_, cityId);
		hexes.Add(center);
        name = SSingleton<SCities>.Inst.GetFreeCityName();
        inData = new CCityInOutData(this, false);
        outData = new CCityInOutData(this, true);
    }

    public CCity(CBinaryReader r, int i)
    {
        // The label includes the city's index, so a list must be read in the same order it was
        // saved.
        r.CheckLabel("\tCITY_" + i, true);
        cityId = r.Readint();
        center = r.Readint2();
        hexes = r.ReadListint();
        name = r.ReadString();
        population = r.ReadDouble();
        score = r.Readfloat();
        laboSpecialisationId = r.Readint();
        inData = new CCityInOutData(this, false);
        outData = new CCityInOutData(this, true);
        inData.Load(r);
        outData.Load(r);
    }
    public void Save(CBinaryWriter w, int i)
    {
        w.WriteLabel("\tCITY_" + i);
        w.Write(cityId);
        w.Write(center);
        w.Write(hexes);
        w.Write(name);
        w.Write(population);
        w.Write(score);
        w.Write(laboSpecialisationId);
        inData.Save(w);
        outData.Save(w);
    }

    /// <summary>
    /// Hexes whose content is not a city item are skipped by the null-conditional call; only the
    /// stored id on real city hexes is rewritten.
    /// </summary>
    public void UpdateCityId(int id)
    {
        cityId = id;
        for (var i = 0; i < hexes.Count; i++)
        {
            (SSingleton<SWorld>.Inst.GetContent(hexes[i]) as CItem_ContentCity)?.UpdateCityID(hexes[i], id);
        }
    }

    /// <summary>
    /// inData is the supply side (isOut false) and outData the waste side, as GetInOutData returns
    /// them.
    /// </summary>
    CCityInOutData inData, outData;

    /// <summary>
    /// The trackers update first so elementsResults are fresh before the score is read. The later
    /// steps depend on this order: score, then status, then population, then hex delta.
    /// </summary>
    public void Update01s()
    {
        inData.Update01s();
        outData.Update01s();

        UpdateLaboConnected();

        // City score
        float score_ = 0;
        // Score is the fraction of recorded results that succeeded across all inputs and outputs;
        // for example, 8 successes among 10 recorded results give 0.8.
        int nb = 0;
        for (int i = 0; i < inData.recipe.inputs.Count; i++)
        {
            nb += inData.elementsResults[i].Count;
            foreach (var item in inData.elementsResults[i])
            {
                // With the creative-mode option on, every recorded result counts as a success.
                score_ += item || GCreativeMode.supplyOptional.On ? 1 : 0;
            }
        }
        for (int i = 0; i < outData.recipe.outputs.Count; i++)
        {
            nb += outData.elementsResults[i].Count;
            foreach (var item in outData.elementsResults[i])
            {
                score_ += item || GCreativeMode.wasteOptional.On ? 1 : 0;
            }
        }
        score = score_ / nb;

        // City statut
        int status = GetStatus();
        // Status 1 leaves population untouched.
        if (status != 1)
        {
            var good = status == 2;

            // Time scale for a tenfold change: population 1000 gives 1000^0.2326 ≈ 5, so 25000
            // ticks when growing, or 75000 when shrinking. f is then 10^(1/nbSeconds) per tick,
            // inverted for decline.
            var nbSeconds = System.Math.Pow(population, 0.23255813f) * (good ? 1 : 3) * 5000.0f;
            var f = System.Math.Pow(10.0, 1.0 / nbSeconds);
            if (!good) f = 1.0 / f;

            // popChangeDirection ramps toward 150 on good ticks and toward -300 on bad ones,
            // snapping to 0 first when the status flips. Population only changes once the counter
            // is pinned at its limit, so growth starts after 150 consecutive good ticks and
            // decline after 300 bad ones.
            var oldPopChangeDirection = popChangeDirection;
            if (good) popChangeDirection = Mathf.Clamp(popChangeDirection + 1, 0, 150);
            else popChangeDirection = Mathf.Clamp(popChangeDirection - 1, -300, 0);

            if (popChangeDirection == oldPopChangeDirection)
                population *= f; // Multiply or divide population only if popChangeDirection hit its limit
        }

        population = System.Math.Max(3, population);

        GAchievements.stat_pop.SetStat((float)population);

        // Spawn or remove a hex?
        int delta = GetNbHexesTarget() - hexes.Count;
        if (delta != 0)
        {
			// Make sure the center address the current district
			if (!(SSingleton<SWorld>.Inst.GetContent(center) is CItem_ContentCity))
			{
				UpdateDistrictFull();
			}

			// A single expand call tries to add all missing hexes, while removal runs once per
			// excess hex.
			if (delta > 0)
				ExpandOneHex(delta);
			else
				for (int i = 0; i < -delta; i++)
					RemoveOneHex();
		}

        // Reset nbExpandFails
        if (delta <= 0)
        {
            nbExpandFails = 0;
        }
    }

    public void Update1s()
    {
        UpdateDistrictFull();
    }

    /// <summary>
    /// Equal to 120 × (1/3)^log10(pop), so every tenfold population cuts duration to a third: about
    /// 71 at population 3, 13.3 at 100 and 4.4 at 1000.
    /// </summary>
    public static float GetRecipeInDuration(double population)
    {
        return 120f * Mathf.Pow((float)population, Mathf.Log10(1f / 3f));
    }

    public static float GetRecipeDuration(CRecipe recipe, double population)
    {
        var duration = GetRecipeInDuration(population);
        // Recipes with outputs run 1.5 times faster, and the result never exceeds 30; at
        // population 3 both cases give 30.
        if (recipe.outputs.Count > 0)
            duration /= 1.5f;
        return Mathf.Min(30f, duration);
    }

	int popChangeDirection = 0;

    /// <summary>
    /// Rounded to whole percent, so status 2 needs a score of at least 0.995. Status 0 also
    /// requires population above the floor of 3.
    /// </summary>
    public int GetStatus()
    {
        var rounded = Mathf.RoundToInt(score * 100);
        if (rounded < GPlanetOptions.CityDegrowthLimit && population > 3) return 0;
        if (rounded >= 100) return 2;

        return 1;
    }

    public CColor GetStatusColors(int status)
    {
        switch (status)
        {
            case 0: return GColors.colorInvalid;
            case 1: return GColors.colorWhite;
            case 2: return GColors.colorOK;

            default:
                return GColors.colorWhite;
        }
    }

    /// <summary>
    /// Near-inverse of GetNbHexesTargetRaw shifted by one hex. For example, 66 hexes gives (65/6.5
    /// + 10)^2 - 100 = 300, and GetNbHexesTargetRaw(300) is 65.
    /// </summary>
    public float GetNbPopTargetRaw(int hexesCount)
    {
        return Mathf.Pow((hexesCount - 1) / 6.5f + 10f, 2f) - 100f;
    }

    public int GetNbPopTarget(int hexesCount)
    {
        return (int)Mathf.Max(3f, GetNbPopTargetRaw(hexesCount));
    }

    public float GetNbHexesTargetRaw()
    {
        return (float)(System.Math.Sqrt(population + 100) - 10) * 6.5f;
    }

    public int GetNbHexesTarget()
    {
        return Mathf.Max(1, Mathf.RoundToInt(GetNbHexesTargetRaw()));
    }

    /// <summary>
    /// Runs in two passes. The first drops hexes whose city item vanished or that flooded, counts
    /// shielded hexes and repairs city ids. The second upgrades districts by list index, handles
    /// the center's 7-hex form and queues labo retints.
    /// </summary>
    private void UpdateDistrictFull()
    {
        var cityHexNormal = GetCityItem(4);
        var cityHexUpgraded = GetCityItem(3);
        var cityHexMax = GetCityItem(2);
        var cityHex7hex = GetCityItem(5);

        var avgPos = Vector3.zero;
        protectedHexesCount = 0;
        // A missing city item costs one hex's share of population. A flooded hex is destroyed
        // without a dead city and adds to the flooded-population stat. Surviving hexes feed the
        // centroid and the shield count.
        for (var i = 0; i < hexes.Count; i++)
        {
            var coords = hexes[i];
            var item = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentCity;
            if (item == null)
            {
                // One hex's share: population 300 with a target of 65 hexes loses about 4.6.
                var pop = population / GetNbHexesTargetRaw();
				population = System.Math.Max(3, population - pop);
				// Marked rather than removed, so the loop indices stay valid; the markers are
				// cleared after the loop.
				hexes[i] = int2.negative;
            }
            else if (GHexes.water[coords.x, coords.y] > GWater.waterDepthMin)
            {
                RemoveHex(coords, false);
				hexes[i] = int2.negative;
				GGame.statFloodedPop += (long)(population / GetNbHexesTargetRaw());
				GAchievements.stat_flooded_pop.SetStat(GGame.statFloodedPop);

				if (GGame.statFloodedPop >= 1000000L)
					GAchievements.ach_flooded_pop.SetAchievement();
			}
			else
			{
				avgPos += GHexes.Pos(coords);
				if (GHexes.HasFlag(coords, GHexes.Flag.IsHexProtectedByShield))
					protectedHexesCount++;

				var data = item.dataCityID;
                var v = data.GetValue(coords);
                // On an id clash, the higher id wins: this city overwrites the stored value if its
                // id is larger, otherwise it gives up the hex.
                if (v != cityId)
                {
                    Debug.LogError($"Wrong cityId at {coords} (data={v} instead of cityId={cityId})");
                    if (cityId > v)
                        data.SetValue(coords, cityId);
                    else
                        hexes.Remove(coords);
                }
            }
        }

		hexes.RemoveAll(x => x == int2.negative);

		isFullyProtected = protectedHexesCount == hexes.Count;

        // An emptied city tries to regrow a hex from its center.
        if(hexes.Count == 0)
        {
            ExpandOneHex(1);
        }

        avgPos /= hexes.Count;
		// Update center
		if (!(SSingleton<SWorld>.Inst.GetContent(center) is CItem_ContentCity))
		{
			var i = SMisc.GetClosestHexIndex(avgPos, hexes);
			if (i >= 0) center = hexes[i];
		}

        // Cumulative tier boundaries. With 500 hexes they are 20, 170 and 242: the first 20 become
        // district 4, those up to 170 district 3 and those up to 242 district 2. Later hexes keep
        // their district.
        int endIndex0 = GetDistrictEndIndex(4);
        int endIndex1 = GetDistrictEndIndex(3);
        int endIndex2 = GetDistrictEndIndex(2);

        // -1 means no labo is registered, so no hex is queued for retinting.
        int laboType = -1;
        if(registeredLaboCoords.Count > 0)
        {
            var itemLabo = (SSingleton<SWorld>.Inst.GetContent(registeredLaboCoords.First()) as CItem_ContentLabo);
            if (itemLabo != null) laboType = itemLabo.laboIndex;
        }

        _hexToChangeToLaboType.Clear();
        for (var i = 0; i < hexes.Count; i++)
        {
            var city = SSingleton<SWorld>.Inst.GetContent(hexes[i]) as CItem_ContentCity;
            var d = GetDistrict(city);

            if (laboType != -1 && city.dataCityLabo.GetValue(hexes[i]) != laboType)
            {
                _hexToChangeToLaboType.Add(hexes[i]);
            }

            if (hexes[i] == center)
			{
				// The center becomes the 7-hex form when that is possible and reverts to the
				// normal district when it no longer is.
				if (d < 5 && cityHex7hex.Is7HexPossible(hexes[i], true, 4))
				{
					cityHex7hex.UpdateDistrict(hexes[i], cityId);
				}
				else if (d == 5 && !cityHex7hex.Is7HexPossible(hexes[i], true, 4))
				{
					cityHexNormal.UpdateDistrict(hexes[i], cityId);
				}
			}

			if (i < endIndex2)
            {
                // Each branch only raises a hex whose district is below the target, so districts
                // are never lowered here.
                if (i < endIndex0 && d < 4)
                {
                    cityHexNormal.UpdateDistrict(hexes[i], cityId);
                }
                else if (i < endIndex1 && d < 3)
                {
                    cityHexUpgraded.UpdateDistrict(hexes[i], cityId);
                }
                else if (i < endIndex2 && d < 2)
                {
                    cityHexMax.UpdateDistrict(hexes[i], cityId);
                }
            }
        }

        // At most 3 hexes change labo type per call, so a switch spreads gradually.
        UpdateCityHex(3, laboType);
    }

    /// <summary>
    /// Each round starts with the first queued hex and samples Count/100 random queued hexes,
    /// keeping a candidate closer to a registered labo than the current pick. With fewer than 100
    /// queued, no sampling happens and hexes change in queue order; 250 queued gives 2 samples. The
    /// chosen hex is retinted, its models are refreshed, and it is removed from the queue.
    /// </summary>
    public void UpdateCityHex(int nbHexToChange, int currentCityLabo)
    {
        for (var i = 0; i < nbHexToChange && _hexToChangeToLaboType.Count > 0; i++)
        {
            int indexClosestHex = 0;

            for (int j = 0; j < _hexToChangeToLaboType.Count / 100 && j < _hexToChangeToLaboType.Count; j++)
            {
                int newRandomHex = Random.Range(0, _hexToChangeToLaboType.Count);

                var hexPos = GHexes.Pos(_hexToChangeToLaboType[newRandomHex]);

                for (int k = 0; k < registeredLaboCoords.Count; k++)
                {
                    var laboHexPos = GHexes.Pos(registeredLaboCoords[k]);

                    if (Vector3.Distance(hexPos, laboHexPos) < Vector3.Distance(GHexes.Pos(_hexToChangeToLaboType[indexClosestHex]), laboHexPos))
                    {
                        indexClosestHex = newRandomHex;
                    }
                }
            }

            (SSingleton<SWorld>.Inst.GetContent(_hexToChangeToLaboType[indexClosestHex]) as CItem_ContentCity)?.dataCityLabo.SetValue(_hexToChangeToLaboType[indexClosestHex], currentCityLabo);

            // Update models
            SSingleton<SViewArea>.Inst.OnChangeHex(_hexToChangeToLaboType[indexClosestHex],  SViewArea.FlagsUpdate.Models);

            _hexToChangeToLaboType.RemoveAt(indexClosestHex);
        }
    }

    // City using same specialized type will get the labo planet bonus
    public void UpdateLaboConnected()
    {
        // Remove dead labo block
        for (int i = 0; i < registeredLaboCoords.Count; i++)
        {
            var currCoords = registeredLaboCoords[i];
            var currItem = SSingleton<SWorld>.Inst.GetContent(currCoords) as CItem_ContentLabo;
            // Marked and removed after the loop, so indices stay valid while scanning.
            if (currItem == null || currItem.GetFirstConnectedCity(currCoords) != this) // Should always work
            {
                registeredLaboCoords[i] = int2.negative;
            }
        }
        registeredLaboCoords.RemoveAll(x => x == int2.negative);
        if (registeredLaboCoords.Count < 1)
        {
            // Without any labo, the city drops its specialisation so another type can be
            // registered.
            laboSpecialisationId = -1;
            return;
        }

        var labo = SSingleton<SWorld>.Inst.GetContent(registeredLaboCoords.First()) as CItem_ContentLabo;
        // Uses the uncapped input duration: at population 100 it is about 13.3, so 0.1/13.3 ≈
        // 0.0075 per tick, or one unlock per roughly 133 ticks.
        float duration = GetRecipeInDuration(population);
        laboOutput += 0.1f / duration;

        labo.GetRecipe(registeredLaboCoords.First()).duration = duration;

        var laboCoords = registeredLaboCoords.First();
        // Each whole unit unlocks one free labo hex; the loop stops early when no hex qualifies,
        // and the leftover is capped at 1 so it cannot release a burst later.
        while (laboOutput >= 1.0f && registeredLaboCoords.Count > 0)
        {
            laboCoords = GetBestLaboCoords(labo);
            if (laboCoords.Negative)
                break;

            labo.GetRecipe(laboCoords).duration = duration;
            labo.dataProgress.SetValue(laboCoords, 1); // Unlock progress
            laboOutput--;
        }
        laboOutput = Mathf.Min(laboOutput, 1);
    }

    /// <summary>
    /// Picks the registered hex not already in progress whose first stack, counted after pending
    /// transfers, has the fewest items below 4, stopping at an empty stack. It returns
    /// int2.negative when every hex is busy or holds 4 or more items. The list must not be empty
    /// because First() is read.
    /// </summary>
    public int2 GetBestLaboCoords(CItem_ContentLabo labo)
	{
		var bestCoordsLaboStack = registeredLaboCoords.First();
		var bestCountStackLabo = 4;

		for (var i = 0; i < registeredLaboCoords.Count; i++)
		{
			var coordsCurrHex = registeredLaboCoords[i];

			labo.CheckIfStacksExists(coordsCurrHex);
			var stack = labo.GetStack(coordsCurrHex, 0);

			if (labo.dataProgress.GetValue(coordsCurrHex) > 0 || stack.Nb_AfterGiven >= bestCountStackLabo)
				continue;// the labo hex is already in progress or full, labo stack too full

            bestCountStackLabo = stack.Nb_AfterGiven;
			bestCoordsLaboStack = coordsCurrHex;

			if (bestCountStackLabo == 0)
				break; // no more checking needed
		}

		return bestCountStackLabo < 4 ? bestCoordsLaboStack : int2.negative; // found an empty hex
	}

    public string CanRegisterLabo(int laboId, int2 coords)
    {
        // Rejects id 0, and a type that differs from the current specialisation while labos are
        // still registered.
        if (laboId == 0 || (laboSpecialisationId != -1 && laboId != laboSpecialisationId && registeredLaboCoords.Count > 0))
        {
            return "Warning_LaboCantConnect";
        }

        foreach (var city in GGame.cities)
        {
            if (city == this) continue;

            // Each labo type can belong to one city at a time.
            if (city.laboSpecialisationId == laboId) return "Warning_LaboTypeAlreadyInUse";
        }

        return null;
    }

    public string RegisterLaboIFP(int2 coords)
    {
        // The labo type is the raw content id stored at the hex.
        byte laboId = GHexes.contentId[coords.x, coords.y];

        string reason = CanRegisterLabo(laboId, coords);
        if (reason != null)
            return reason;

        // The first registration, or one after every labo was pruned, adopts the new type and
        // starts a fresh list; a coordinate already in the list is not added twice.
        if (laboSpecialisationId == -1 || registeredLaboCoords.Count == 0)
        {
            registeredLaboCoords.Clear();
            laboSpecialisationId = laboId;
        }
        if(!registeredLaboCoords.Contains(coords))
            registeredLaboCoords.Add(coords);

        return null;
    }

    /// <summary>
    /// Scans downward from 1.1×Count, using random indices for positions past the end of the list.
    /// It keeps the hex farthest from the center, but a hex bordering an in/out, labo, neighbour or
    /// construction-site item loses 500 so it is picked last. With 100 hexes, 11 random picks come
    /// first, and the scan may stop after 16 steps once it sits on a hex without such a neighbour.
    /// </summary>
    void RemoveOneHex()
    {
        var cityPos = GHexes.Pos(center);

        var farthestDist = float.MinValue;
        var farthestI = -1;
        var j = 0;
        var maxI = (int)(hexes.Count * 1.1f);
		for (int i = maxI; i >= 0; i--, j++)
		{
			var rndI = i < hexes.Count ? i : Random.Range(0, hexes.Count);
			var coords = hexes[rndI];

			var item = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentCity;
            if (item == null)
                continue;

			var d = (GHexes.Pos(coords) - cityPos).magnitude;
            if (d < farthestDist)
				continue;
            
            var count = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis);
            var hasLabo = false;
            for (var i2 = 0; i2 < count; i2++)
            {
                var nei = _neis[i2];
                var it = SSingleton<SWorld>.Inst.GetContent(nei);
                if (it is CItem_ContentCityInOut || it is CItem_ContentLabo || it is CItem_ContentNei || it is CItem_ContentConstructionSite)
                    hasLabo = true;
            }

            var d2 = d + (hasLabo ? -500 : 0);
            // A newcomer must beat the current best by 4 units, so nearly equal distances keep the
            // earlier pick.
            if (d2 > farthestDist + 4f) // add a threshold so the algo doesnt jump without variation
            {
                farthestDist = d2;
                farthestI = rndI;
            }

            if (j > 10f + hexes.Count * 0.05f && !hasLabo) // took too much time, and found one without labo
                break;
		}

		// If no scanned hex still holds a city item, nothing is removed.
		if (farthestI >= 0)
		{
			RemoveHex(hexes[farthestI]);
			hexes.RemoveAt(farthestI);
		}
	}

	/// <summary>
	/// District, labo type and 7-hex flag are read before Destroy so the dead hex can reproduce
	/// them. The hex list is left to callers, and coords must hold a city item.
	/// </summary>
	public void RemoveHex(int2 coords, bool spawnDeadCity = true)
    {
        var item = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentCity;
        var district = GetDistrict(item);

		var laboType = item.dataCityLabo.GetValue(coords);
        var is7Hex = item.data7Hex.GetValue(coords);

        GetCityItem(0).Destroy(coords, true, false);
        if (spawnDeadCity)
            SpawnDeadCityHex(coords, district, laboType, is7Hex);
    }

    /// <summary>
    /// Population drops to the target for one hex fewer, since Count is read before removal. For
    /// example, with 66 hexes and population 350, the target for 65 is about 293.9, so about 56.1
    /// people die.
    /// </summary>
    public double KillPeopleAndRemoveHex(int2 coords)
    {
        RemoveHex(coords);
        var pop = population;
        var popTarget = GetNbPopTargetRaw(hexes.Count - 1);

        var toKill_ = pop - popTarget;
        population = System.Math.Max(3, population - toKill_);
        hexes.Remove(coords);
        return toKill_;
    }

    /// <summary>
    /// Writes the dead item straight into the grid arrays with zeroed content data, then refreshes
    /// the view and textures for that hex.
    /// </summary>
    void SpawnDeadCityHex(int2 coords, int district, int laboType, int is7Hex)
	{
		var itemDead = GetCityItemDead(district);
		GHexes.contentId[coords.x, coords.y] = itemDead.id;
		GHexes.contentData[coords.x, coords.y] = 0;

        itemDead.data7Hex.SetValue(coords, is7Hex);
        itemDead.dataCityLabo.SetValue(coords, laboType);

		SSingleton<SViewArea>.Inst.OnChangeHex(coords);
		SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords);
		SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxBuildings(coords);
	}

    /// <summary>
    /// Returns the item's index in itemsCities, or 1 for any item not found there, including null.
    /// </summary>
    public int GetDistrict(CItem_ContentCity city)
    {
        for (var i = 0; i < GItems.itemsCities.Length; i++)
        {
            if (GItems.itemsCities[i] == city)
                return i;
        }
        return 1;
    }

    public int GetDistrict(int2 coords)
    {
        return GetDistrict(SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentCity);
    }

    /// <summary>
    /// Static buffers shared by every city and reused on each call; _neis holds up to 7
    /// coordinates.
    /// </summary>
    static List<int2> _openList = new List<int2>();
    static int2[] _neis = new int2[7];

    /// <summary>
    /// A randomized flood fill from the center. Each call bumps the global version counter and
    /// stamps visited hexes with it, so no visited set needs clearing. Each step takes one of the
    /// most recently queued entries, so the search wanders outward instead of running strictly
    /// breadth-first.
    /// </summary>
    void ExpandOneHex(int nbToAdd = 1)
    {
		var v = ++GWorld.hexesVersionCounter;
		_openList.Clear();
		_openList.Add(center);
		GHexes.version[center.x, center.y] = v;

        int nbFails = 0;

        int i = 0;
        for (; i < 10000 && _openList.Count > 0; i++)
        {
            var rndI = Random.Range(Mathf.Max(0, _openList.Count - 6), _openList.Count - 1);
            var currCoords = _openList[rndI];
            _openList.RemoveAt(rndI); // Not opti...

            if (!GHexes.HasFlag(currCoords, GHexes.Flag.IsHex))
                continue;
            // Mountains and non-hex cells are dropped without queueing their neighbours.
            if (GHexes.IsMountain(currCoords))
                continue; // Its neighbors are not expandable either.

            var c = SSingleton<SWorld>.Inst.GetContentOrGround(currCoords);
            var isDestructible = (c is CItem_Content && (c as CItem_Content).isDestructibleAuto) || c is CItem_GroundDirt;

            // The new hex's item is one index below the highest neighbouring district, with a
            // minimum of 1; a district-4 neighbour gives item 3. It is inserted midway between
            // that district's boundary and the next one: with 500 hexes and maxD 3, (170 + 242)/2
            // = 206, while maxD 1 appends at the end.
            if (isDestructible && GHexes.water[currCoords.x, currCoords.y] < GWater.waterDepthMin)
			{
				var maxD = 1;
				var nei_ = SSingleton<SWorld>.Inst.GetNeighborsCoords(currCoords, _neis, false);
				for (int j = 0; j < nei_; j++)
				{
					if (SSingleton<SWorld>.Inst.GetContent(_neis[j]) is CItem_ContentCity)
						maxD = Mathf.Max(maxD, GetDistrict(_neis[j]));
				}

				var startIndex = GetDistrictEndIndex(maxD);
				var startIndex2 = GetDistrictEndIndex(maxD > 4 ? 1 : maxD - 1); // maxD-1 != max
				GetCityItem(Mathf.Max(maxD - 1, 1)).ExpandCity(currCoords, cityId);
				hexes.Insert((startIndex + startIndex2) / 2, currCoords);

                if (--nbToAdd <= 0)
                {
                    nbExpandFails = 0;
                    break; // done
				}
			}

            // expand further
            if(isDestructible || c is CItem_ContentCity || hexes.Count == 0)
            {
                nbFails = 0;
            }
            else 
            {
                nbFails++;
                if (nbFails > nbExpandFails)
                    continue;
            }
            // Expansion through a buildable cell is cut 60% of the time, keeping the search near
            // existing hexes.
            if (isDestructible && Random.value < 0.6f && hexes.Count > 0)
                continue;

            var nei2_ = SSingleton<SWorld>.Inst.GetNeighborsCoords(currCoords, _neis, false);
            for (int j = 0; j < nei2_; j++)
            {
                int k = j;
                var nei = _neis[k];
                // The version stamp queues each cell at most once per call.
                if (nei != int2.negative && GHexes.version[nei.x, nei.y] != v)
                {
                    GHexes.version[nei.x, nei.y] = v;
                    _openList.Add(nei);
                }
            }
        }
        // Running out of cells or hitting the 10000-step cap counts as a failure and widens the
        // tolerance used on the next call.
        if (i == 10000 || _openList.Count == 0)
        {
            nbExpandFails++; // Worse than 6
        }
    }

    /// <summary>
    /// Penalties accumulate as the target falls, so the boundaries for 4, 3 and 2 are
    /// non-decreasing and capped at Count. Targets outside 2–4 return Count.
    /// </summary>
    private int GetDistrictEndIndex(int target)
	{
		var penalty = 0;
		if (target <= 4)
			penalty += (int)Mathf.Max(0, (hexes.Count - 400) * 0.2f);
		if (target <= 3)
			penalty += (int)Mathf.Max(0, (hexes.Count - 200) * 0.5f);
		if (target <= 2)
			penalty += (int)Mathf.Max(0, (hexes.Count - 20) * 0.15f);

		if (target >= 2 && target <= 4)
			return Mathf.Min(penalty, hexes.Count);
		return hexes.Count;
	}
}
