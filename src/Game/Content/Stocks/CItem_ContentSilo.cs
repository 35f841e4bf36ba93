/*
 * Silo with an input and an output stack that moves items into and out of two counts held in
 * per-hex silo data from SFarms. Each tick it drops neighbour entries that are no longer silos and
 * shifts part of each count toward one chosen neighbour. On a set schedule it then pulls one item
 * from the input stack and pushes one item to the output stack. When destroyed, it pours its
 * counts into neighbouring silos up to their capacity.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentSilo : CItem_ContentStock
{
	public int rangeSilos = 7;
	public float itemIn_NbMax = 10f;
	public float itemOut_NbMax = 10f;
	public int loadingSpeed = 2;
	public float balanceSpeed = 3f;
    public CItem_Intermediary itemIn;
    public CItem_Intermediary itemOut;

    public float GetNbMax(bool isOut)
	{
		return isOut ? itemOut_NbMax : itemIn_NbMax;
	}

    public override void RefreshStacksInfos(int2 coords, CStacks stacks)
    {
        // Stack 0 feeds the input count and stack 1 is fed from the output count; Update01s relies
        // on these indexes.
        stacks.stacks[0].demand = CStack.Demand.Consumer;
        stacks.stacks[1].demand = CStack.Demand.Producer;

        stacks.stacks[0].item = itemIn;
        stacks.stacks[1].item = itemOut;
    }

    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
	{
		var fd = SSingleton<SFarms>.Inst.GetSiloData(coords);
		uiSelection.itemList.Set(this, fd);

		base.FillSelectionUI(fullReset, coords, uiSelection);
	}

	public override void Update01s(int2 coords)
	{
		base.Update01s(coords);

		var data = SSingleton<SFarms>.Inst.GetSiloData(coords);
		
		// filter list
		for (int i = 0; i < data.neiSilos.Count; i++)
		{
			if(!(SSingleton<SWorld>.Inst.GetContent(data.neiSilos[i]) is CItem_ContentSilo))
			{
				// Entries are marked here and removed afterwards, so the indexes don't shift while
				// the loop runs.
				data.neiSilos[i] = int2.negative;
			}
		}

		data.neiSilos.RemoveAll(x => x.Negative);
        
		// Balance between silos
		BalanceSilos(data, false);
		BalanceSilos(data, true);
		
		var stacks = GHexes.stacks[coords.x, coords.y];
		
		// 10/loadingSpeed is integer division, so with loadingSpeed 2 this runs every 5th dynamic
		// update. loadingSpeed must stay between 1 and 10 so the divisor is never 0.
		if(stacksInfos.Length != 0 &&
			(GItems.dynamicUpdatesCount + SMisc.RandomInt(coords.x, coords.y, 0, 0)) % (10 / loadingSpeed) == 0)
		{
			// The input count only takes an item while it has room for a whole one. With a max of
			// 10, a count of 9.0 accepts an item but 9.2 does not.
			if(data.nbIn <= itemIn_NbMax - 1f && !stacks.stacks[0].Empty)
			{
        		stacks.stacks[0].Add(-1);
				data.nbIn++;
			}
			
			if(data.nbOut >= 1f && !stacks.stacks[1].Full_AfterGiven)
			{
        		stacks.stacks[1].Add(1);
				data.nbOut--;
			}
		}
	}
	
	public override void Update_IfVisible(int2 coords, List<Transform> modelsTrs, bool updateAtBuild = false)
	{
		base.Update_IfVisible(coords, modelsTrs, updateAtBuild);

		var model = modelsTrs[0].GetComponent<CSiloModel>();
		var data = SSingleton<SFarms>.Inst.GetSiloData(coords);
		
		var v3 = model.siloIn.localScale;
		model.siloIn.localScale = new Vector3(v3.x, v3.y, data.nbIn/itemIn_NbMax);
		v3 = model.siloOut.localScale;
		model.siloOut.localScale = new Vector3(v3.x, v3.y, data.nbOut/itemOut_NbMax);
	}
	
	public override bool Update_IfSelected(int2 coords, int indexInSelection)
	{
		var data = SSingleton<SFarms>.Inst.GetSiloData(coords);
		
		for (int i = 0; i < data.neiSilos.Count; i++)
		{
			SSceneSingleton<SScene3D>.Inst.AddUiLink(coords, data.neiSilos[i], GColors.hexOver);
		}
		
		return base.Update_IfSelected(coords, indexInSelection);
	}
	
	public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int indexInSelection)
	{		
		SSingleton<SWorld>.Inst.ApplyOnNeighbors(coords, rangeSilos, false, (idx, nei, range) =>
		{
			if(SSingleton<SWorld>.Inst.GetContent(nei) is CItem_ContentSilo)
				SSceneSingleton<SScene3D>.Inst.AddUiLink(coords, nei, GColors.hexOver);
		});
		
		return base.Update_TryToBuild(coords, coordsLastFrame, indexInSelection);
	}
	
	public override void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
	{
		var data = SSingleton<SFarms>.Inst.GetSiloData(coords);
		
		for (int i = 0; i < data.neiSilos.Count; i++)
		{
			var nei = data.neiSilos[i];
			
			var siloNei = SSingleton<SWorld>.Inst.GetContent(nei) as CItem_ContentSilo;
			var dataNei = SSingleton<SFarms>.Inst.GetSiloData(nei);
			
			if(siloNei!=null)
			{
				// move item in/out to the other silos
				for (int j=0;j<2; j++)
				{
					bool isOut = j==1;
					// Moves no more than the neighbour has room for, so any surplus stays in this
					// silo's data.
					float toMove = Mathf.Min(data.GetNb(isOut), siloNei.GetNbMax(isOut)-dataNei.GetNb(isOut));
					data.ChangeNb(isOut, -toMove);
					dataNei.ChangeNb(isOut, toMove);
				}
			}
		}
		
		base.Destroy(coords, dumpContainers, fx);
	}
	
	/// <summary>
	/// Picks one neighbour and moves at most balanceSpeed/10 of the chosen count to it. Between a
	/// silo next to fields and one that isn't, items flow one way only: input counts move toward
	/// the field side and output counts move away from it, as much as fits. Between two silos of
	/// the same kind, half the difference is offered so their counts even out, and only when this
	/// silo holds more. A one-way transfer with a positive amount replaces an equalising choice
	/// even if it is smaller.
	/// </summary>
	public void BalanceSilos(SFarms.SiloData data, bool isOut)
	{
		bool isFarm = data.neiFieldsArea.Count > 0;
		int2 max = int2.negative;
		float diffMax = 0;
		bool maxIsFarm = false;
		
		for (int i = 0; i < data.neiSilos.Count; i++)
		{
			int2 nei = data.neiSilos[i];
			var neidata = SSingleton<SFarms>.Inst.GetSiloData(nei);
			var neiSilo = SSingleton<SWorld>.Inst.GetContent(nei) as CItem_ContentSilo;

			bool influx = isFarm != neidata.IsFarm() ? (isFarm == isOut) : false; 
			bool outflux = isFarm != neidata.IsFarm() ? (isFarm != isOut) : false;

			float diff = 0;
			if(influx)
			{
				//transfer as much as possible
				diff = Mathf.Min(data.GetNb(isOut), neiSilo.GetNbMax(isOut) - neidata.GetNb(isOut));
			}
			else if(!outflux)
			{
				// transfers items to equalize
				diff = (data.GetNb(isOut) - neidata.GetNb(isOut)) / 2;
			}
			
			// Silos that transfers to fields has a lower diff
			if (diff > diffMax || (influx && !maxIsFarm && diff > 0))
			{
				max = nei;
				diffMax = diff;
				maxIsFarm |= influx;
			}
		}

		if(max.Positive)
		{
			var maxData = SSingleton<SFarms>.Inst.GetSiloData(max);
			// For example, balanceSpeed 3 caps each call at 0.3, so a chosen difference of 2 moves
			// only 0.3.
			diffMax = Mathf.Min(balanceSpeed / 10f, diffMax);
			maxData.ChangeNb(isOut, diffMax);
			data.ChangeNb(isOut, -diffMax);
		}
	}
}
