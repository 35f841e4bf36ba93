/*
 * Tracks one direction of a city's exchange: the elements it must be supplied with, or the ones it
 * must get rid of. On each Update01s it picks the recipe for the current population and accrues
 * fractional need per element. It meets that need from in/out buildings registered since the last
 * update, primary supply before backup, and logs success or failure in a bounded queue whose
 * average is the score. Registrations are cleared at the end of each update, so buildings must
 * register again every cycle.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CCityInOutData
{
	public CCity city;
	public bool isOut;

	public int nbNeeded, nbDone;
	public int nbFramesSinceProcess;
	public double lastUpdate01Time;

	public CRecipe recipe;
	public int recipeIndex;

	public float[] elementsNeed = new float[4];
	/// <summary>
	/// One result window per element slot; Update01s only reads as many slots as the recipe has
	/// elements.
	/// </summary>
	public Queue<bool>[] elementsResults = new Queue<bool>[4];

	/// <summary>
	/// Prototype item matching this direction, found once and used only for its recipe list.
	/// </summary>
	CItem_ContentCityInOut itemInOut;
	List<int2> itemInOutCoords = new List<int2>();

	public float oxygenForFree;
    public float score;

    public CCityInOutData(CCity city_, bool isOut_)
    {
        city = city_;
        isOut = isOut_;

        // Find itemInOut once for all
        itemInOut = GItems.items.Find(x => x is CItem_ContentCityInOut && (x as CItem_ContentCityInOut).isOut == isOut_) as CItem_ContentCityInOut;
        for (var i = 0; i < elementsResults.Length; i++)
        {
            elementsResults[i] = new Queue<bool>();
        }
    }

    /// <summary>
    /// Unlike the city's status, status 0 here does not depend on population.
    /// </summary>
    public int GetStatus()
    {
        var rounded = Mathf.RoundToInt(score * 100);
        if (rounded < GPlanetOptions.CityDegrowthLimit) return 0;
        if (rounded >= 100) return 2;
        return 1;
    }

    /// <summary>
    /// The recipe and the need accumulators are not stored; the next Update01s picks the recipe
    /// again from population.
    /// </summary>
    public void Save(CBinaryWriter w)
    {
        w.Write(nbNeeded);
        w.Write(nbDone);
        w.Write(nbFramesSinceProcess);
        w.Write(score);

        for (var i = 0; i < 4; i++)
        {
            w.Write(elementsResults[i]);
        }
	}

    public void Load(CBinaryReader r)
    {
        nbNeeded = r.Readint();
        nbDone = r.Readint();
        nbFramesSinceProcess = r.Readint();
        score = r.Readfloat();

        for (var i = 0; i < 4; i++)
        {
            elementsResults[i] = r.readQueueBool();
        }
    }

    public void RegisterCityInOut(int2 cityInOutCoords)
    {
        if(itemInOutCoords.Contains(cityInOutCoords))
        {
            Debug.LogError($"City already contain inout at {cityInOutCoords}");
            return;
        }
        itemInOutCoords.Add(cityInOutCoords);
    }

    public void Update01s()
	{
		var prevRecipe = recipe;
		// The last recipe in array order whose cityPop threshold is met wins; if none is met, the
		// previous recipe is kept.
		for (int i = 0; i < itemInOut.recipes.Length; i++)
		{
			if (city.population >= itemInOut.recipes[i].cityPop)
            {
                recipeIndex = i;
				recipe = itemInOut.recipes[i];
			}
		}
		// The message is only shown on a change, never on the first assignment after creation or
		// load.
		if (prevRecipe != recipe && prevRecipe != null)
		{
			SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_CityNeedsChanged", city.name));
		}

		var elements = recipe.GetElements(isOut);
		if (elements.Count == 0)
			nbNeeded = nbDone = 0;

		var recipeDuration = CCity.GetRecipeDuration(recipe, city.population);

		score = 0;
		for (int i = 0; i < elements.Count; i++)
		{
			elementsNeed[i] += 0.1f / recipeDuration;
			if (elements[i].item == GItems.itemO2)
			{
				// Only the share not covered by the planet's O2 multiplier accrues as free oxygen;
				// a multiplier of 0.75 frees a quarter of the need.
				oxygenForFree += 0.1f / recipeDuration * (1.0f - SSingleton<SPlanet>.Inst.GetO2NeedMultiplier());
				while (elementsNeed[i] > 0 && oxygenForFree > 1.0f)
				{
					RegisterElementResult(i, 1f, recipeDuration);
					oxygenForFree -= 1.0f;
				}
			}

			// Primary buildings (backup flag 0) are used before backup ones (flag 1).
			ProcessCityInOuts(i, recipeDuration, 0);
			ProcessCityInOuts(i, recipeDuration, 1);

			// Whole units still unmet after both passes are logged as failures.
			while (elementsNeed[i] > 1.0f)
			{
				RegisterElementResult(i, 0f, recipeDuration);
			}
			foreach (var item in elementsResults[i])
			{
				// Each result weighs 1/(elements × queue length), so the score is the mean
				// per-element success rate; windows of 3/4 and 1/2 give 0.625.
				score += (item ? 1f : 0f) / (elements.Count * elementsResults[i].Count);
			}
		}

		if ((isOut && GCreativeMode.wasteOptional.On) || (!isOut && GCreativeMode.supplyOptional.On))
			score = 1;

		itemInOutCoords.Clear();
		lastUpdate01Time = GMain.simuUnitsTime;
	}

	void ProcessCityInOuts(int elementI, float duration, int filterBackupSupply)
	{
		// Each registered building gets one attempt per pass, and the pass stops once the need is
		// no longer positive.
		for (int i = 0; i < itemInOutCoords.Count && elementsNeed[elementI] > 0; i++)
		{
			var coords = itemInOutCoords[i];
			var itemInOut = SSingleton<SWorld>.Inst.GetContent(coords) as CItem_ContentCityInOut;
			if (itemInOut != null && itemInOut.dataSecondarySupply.GetValue(coords) == filterBackupSupply)
			{
				if (itemInOut.ProcessCityRecipeIFP(coords, isOut, elementI))
				{
					RegisterElementResult(elementI, 1f, duration);
				}
			}
		}
	}

	void RegisterElementResult(int elementI, float result, float recipeDuration)
	{
		elementsNeed[elementI]--;
		elementsResults[elementI].Enqueue(result == 1);
		// The window covers about 30 seconds of results, clamped to between 3 and 30: a duration
		// of 10 keeps 3, 2 keeps 15, and 0.5 keeps 30.
		int maxResultsCount = Mathf.Clamp((int)(30 / recipeDuration), 3, 30);
		while (elementsResults[elementI].Count > maxResultsCount)
			elementsResults[elementI].Dequeue();
	}

	string GetElementsResultDebug(int elementI)
	{
		string s = "";
		for (int i = 0; i < elementsResults[elementI].Count; i++)
			s += elementsResults[elementI].ElementAt(i) + ",";

		return $"results({elementI})=[{s}]";
	}
}
