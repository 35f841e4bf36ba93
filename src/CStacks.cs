/*
 * A fixed array of item stacks for a container. Inputs take the front of the array and outputs are
 * counted from its end. Save writes the stack count, then item id, amount and demand for each
 * stack. Load reads the same layout, remaps the item ids and skips saved stacks beyond the current
 * array.
 */
using System;
using UnityEngine;

public class CStacks
{
	public CStack[] stacks;

	public CStacks(CItem_ContentStock owner)
	{
		stacks = new CStack[owner.stacksInfos.Length];
		for (int i = 0; i < stacks.Length; i++)
		{
			stacks[i] = new CStack(owner.stacksInfos[i].nbMax);
		}
	}

	public CStacks(int nbStacks, int nbMax)
	{
		stacks = new CStack[nbStacks];
		for (int i = 0; i < stacks.Length; i++)
		{
			stacks[i] = new CStack(nbMax);
		}
	}

	private CStacks()
	{
	}

	// Inputs are the first stacks, outputs the last ones (output 0 is the last stack)
	public int GetIStack(bool isOutput, int i)
	{
		// For example, with 4 stacks output 0 is index 3 and output 1 is index 2.
		return isOutput ? (stacks.Length - 1 - i) : i;
	}

	public CStack GetStack(bool isOutput, int i)
	{
		return stacks[GetIStack(isOutput, i)];
	}

	public void Reset()
	{
		for (int i = 0; i < stacks.Length; i++)
		{
			stacks[i].Reset();
		}
	}

	public CStacks Clone()
	{
		CStacks cStacks = new CStacks();
		cStacks.stacks = Array.ConvertAll(stacks, (CStack x) => x.Clone());
		return cStacks;
	}

	public void Save(CBinaryWriter w)
	{
		w.Write(stacks.Length);
		for (int i = 0; i < stacks.Length; i++)
		{
			// Item id 0 marks an empty stack, which Load reads back as a null item.
			w.Write((int)(stacks[i].item?.id ?? 0));
			w.Write(stacks[i].nb);
			w.Write((int)stacks[i].demand);
		}
	}

	public void Load(CBinaryReader r)
	{
		int nbStacks = r.Readint();
		for (int i = 0; i < nbStacks; i++)
		{
			int itemId = SSingleton<SItems>.Inst.ConvertItemId(r.Readint());
			int nb = r.Readint();
			int demand = r.Readint();
			// All three values are read before this check, so the reader stays aligned for the
			// next stack.
			if (i >= stacks.Length)
			{
				Debug.LogWarning($"- CStacks.Load(): stack {i} ignored ({nbStacks} saved, {stacks.Length} now)");
				continue;
			}
			stacks[i].item = itemId > 0 ? GItems.items[itemId] : null;
			stacks[i].nb = nb;
			stacks[i].demand = (CStack.Demand)demand;
		}
	}

	// Compare the drones reservations with what the drones reported (CDrone.CheckCorruption_ReportDroneContainers), then reset the reports
	public void CheckCorruption(int2 coords, CVehicle vehicle, bool fix)
	{
		for (int i = 0; i < stacks.Length; i++)
		{
			CStack st = stacks[i];
			if (st.nbToBeTaken != st.nbToBeTaken_DroneCheck || st.nbToBeGiven != st.nbToBeGiven_DroneCheck)
			{
				Debug.LogWarning($"- Stack corrupted at {coords} vehicle={vehicle?.id} stack {i} {st.GetDebug()} drones: toTake={st.nbToBeTaken_DroneCheck} toGive={st.nbToBeGiven_DroneCheck}");
				if (fix)
				{
					st.nbToBeTaken = st.nbToBeTaken_DroneCheck;
					st.nbToBeGiven = st.nbToBeGiven_DroneCheck;
				}
			}
			// The drone reports are cleared on every call, so each check only compares reports
			// gathered since the previous one.
			st.nbToBeTaken_DroneCheck = 0;
			st.nbToBeGiven_DroneCheck = 0;
		}
	}
}
