/*
 * Gives stock buildings their containers, kept as stacks in the global GHexes.stacks grid indexed
 * by hex coords. Build always makes fresh stacks and, when duplicating or dragging, copies the
 * items from the selected source. Destroy clears the stacks, or puts a dump on the hex when
 * containers would otherwise be lost. Subclasses describe each stack's layout through stacksInfos
 * and RefreshStacksInfos. SpawnContainersModels turns stack contents into container models placed
 * by GetStackContainerTr.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

/// <summary>
/// Layout of one stack on its hex: GetStackContainerTr reads its yaw angle and local offset.
/// </summary>
[MoonSharpUserData]
public class CStackInfos
{
	public int nbMax;

	public float angle;

	public Vector3 pos;
}

[MoonSharpUserData]
public class CItem_ContentStock : CItem_Content, IStacksOwner
{
	/// <summary>
	/// Indexed by stack index; a stack with no entry here gets CTransform.zero, and
	/// SpawnContainerModel places no model for it.
	/// </summary>
	public CStackInfos[] stacksInfos;

	public CStacks GetStacks(int2 coords)
	{
		return GHexes.stacks[coords.x, coords.y];
	}

	/// <summary>
	/// Returns a reference into the stacks array so that callers can change the stack in place; a
	/// missing or out-of-range stack is logged before the access.
	/// </summary>
	public ref CStack GetStack(int2 coords, int iStack = 0)
	{
		CStacks cStacks = GHexes.stacks[coords.x, coords.y];
		if (cStacks == null || iStack >= cStacks.stacks.Length)
		{
			Debug.LogError($"Error accessing stack {iStack} of coord {coords} (item={SSingleton<SWorld>.Inst.GetContent(coords)} stacks.len={cStacks?.stacks.Length}");
		}
		return ref cStacks.stacks[iStack];
	}

	/// <summary>
	/// Prefers the first producer stack that holds an item, then the first stack holding any item;
	/// returns null when there are no stacks or all stacks are empty.
	/// </summary>
	public CItem GetMainStackItem(int2 coords)
	{
		CStacks cStacks = GHexes.stacks[coords.x, coords.y];
		if (cStacks != null && cStacks.stacks.Length != 0)
		{
			for (int i = 0; i < cStacks.stacks.Length; i++)
			{
				if (cStacks.stacks[i].demand == CStack.Demand.Producer && cStacks.stacks[i].item != null)
				{
					return cStacks.stacks[i].item;
				}
			}
			for (int j = 0; j < cStacks.stacks.Length; j++)
			{
				if (cStacks.stacks[j].item != null)
				{
					return cStacks.stacks[j].item;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Repairs a hex whose stacks are missing by creating them and letting the subclass set them
	/// up, as Build does.
	/// </summary>
	public void CheckIfStacksExists(int2 coords)
	{
		if (GHexes.stacks[coords.x, coords.y] == null)
		{
			Debug.LogError($"- No stack at coords {coords} this={this} content={SSingleton<SWorld>.Inst.GetContent(coords)}. Create them.");
			GHexes.stacks[coords.x, coords.y] = new CStacks(this);
			RefreshStacksInfos(coords, GHexes.stacks[coords.x, coords.y]);
		}
	}

	/// <summary>
	/// Hook for subclasses to set up newly created stacks; empty here. Build and
	/// CheckIfStacksExists call it.
	/// </summary>
	public virtual void RefreshStacksInfos(int2 coords, CStacks stacks)
	{
	}

	/// <summary>
	/// Starts from the hex transform, turns it by the stack's yaw and stacks containers upward by
	/// containersSpacing.y each. With a spacing of 0.5, container 2 sits 1 unit above the stack
	/// offset. forceOnAltitude0 removes the stack's own height offset.
	/// </summary>
	public virtual CTransform GetStackContainerTr(CStacks stacks, int iStack, int iContainer, int2 coords = default(int2), bool forceOnAltitude0 = false)
	{
		CTransform hexTransform = SSingleton<SWorld>.Inst.GetHexTransform(coords, isFloatable);
		if (iStack >= stacksInfos.Length)
		{
			return CTransform.zero;
		}
		Quaternion rot = hexTransform.rot * Quaternion.Euler(0f, stacksInfos[iStack].angle, 0f);
		Vector3 containerOffset = GItems.containersSpacing.y * iContainer * Vector3.up;
		Vector3 pos = hexTransform.pos + rot * (stacksInfos[iStack].pos + containerOffset);
		if (forceOnAltitude0)
		{
			pos -= rot * Vector3.up * stacksInfos[iStack].pos.y;
		}
		return new CTransform(pos, rot);
	}

	public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
	{
		base.FillSelectionUI(fullReset, coords, uiSelection);
		if (GGame.debugDevMode)
		{
			uiSelection.buttonFollowCamera.Set();
		}
	}

	public override void Build(int2 coords, int indexInSelection, bool fx = true)
	{
		CStacks stacks = null;
		// The source stacks are captured before base.Build, and only for a real selection entry,
		// because Build replaces this hex's stacks.
		if ((GScene3D.actionMode == GScene3D.ActionModes.Duplicate || GScene3D.actionMode == GScene3D.ActionModes.Drag) && indexInSelection != -1)
		{
			stacks = SSingleton<SSelection>.Inst.selection[indexInSelection].stacks;
		}
		base.Build(coords, indexInSelection, fx);
		CStacks cStacks = (GHexes.stacks[coords.x, coords.y] = new CStacks(this));
		if (stacks != null && SSingleton<SSelection>.Inst.selection[indexInSelection].item != SSingleton<SWorld>.Inst.GetContent(coords))
		{
			Debug.LogError("Error in Stocks.Build(): duplicate a different item. coords=" + coords.ToString() + " from=" + SSingleton<SSelection>.Inst.selection[indexInSelection].item?.codeName + " to=" + SSingleton<SWorld>.Inst.GetContent(coords)?.codeName);
		}
		else
		{
			// Copies each source stack's item through SetItem; index i runs over the source's
			// stack count and is used on the new stacks as well.
			for (int i = 0; stacks != null && i < stacks.stacks.Length; i++)
			{
				cStacks.stacks[i].SetItem(stacks.stacks[i].item);
			}
		}
		RefreshStacksInfos(coords, cStacks);
	}

	public override void Destroy(int2 coords, bool dumpContainers = true, bool fx = false)
	{
		// Stacks are dropped directly for a dump, for empty stacks, or when dumping is off.
		// Otherwise a dump is built here and records this item's id in dataOldContentStock.
		if (this is CItem_ContentDump || GetStacks(coords).stacks.Sum((CStack x) => x.nb) <= 0 || !dumpContainers)
		{
			GHexes.stacks[coords.x, coords.y] = null;
			base.Destroy(coords, dumpContainers, fx);
		}
		else
		{
			if (fx)
			{
				SpawnDestroyFX(coords);
			}
			GItems.itemDump.dataOldContentStock.SetValue(coords, (int)id);
			GItems.itemDump.Build(coords, 0);
			Destroy7HexNeiIFP(coords, dumpContainers, fx);
		}
	}

	public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int index)
	{
		// With at most one selected item, every depot within 3 hexes whose range reaches this hex
		// has its range outline drawn.
		if (SSingleton<SSelection>.Inst.selection.Count <= 1)
		{
			SSingleton<SWorld>.Inst.ApplyOnNeighbors(coords, 3, false, delegate(int idx, int2 nei, int range)
			{
				if ((SSingleton<SWorld>.Inst.GetContent(nei) as CItem_ContentDepot)?.range >= range)
				{
					SSceneSingleton<SScene3D>.Inst.uiHex_DepotRange.GenerateDepotRange(nei, 0, GColors.hexDepotRange_Exterior, GColors.hexDepotRange_Interior, idx + 5);
				}
			});
		}
		return base.Update_TryToBuild(coords, coordsLastFrame, index);
	}

	public virtual void SpawnContainersModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords, bool forceOnAltitude0 = false)
	{
		CStacks stacks = GetStacks(coords);
		if (stacks == null)
		{
			Debug.LogError($"- CItem_ContentStock.SpawnContainersModel(): no stack at coords {coords} this={this} content={SSingleton<SWorld>.Inst.GetContent(coords)}");
			return;
		}
		for (int i = 0; i < stacks.stacks.Length; i++)
		{
			CStack cStack = stacks.stacks[i];
			if (cStack.item == null)
			{
				continue;
			}
			// Stacks of 1 to 3 containers whose maximum is below 4 use one pre-generated model per
			// count (2 containers → containersModelsGenerated[1]). Any other stack gets one model
			// per container, stacked upward.
			if (cStack.nb > 0 && cStack.nb < 4 && cStack.nbMax < 4 && cStack.item.containersModelsGenerated != null)
			{
				SpawnContainerModel(parentTr, GetStackContainerTr(stacks, i, 0, coords, forceOnAltitude0), hexModelsTrs, cStack.item.containersModelsGenerated[cStack.nb - 1]);
				continue;
			}
			for (int j = 0; j < cStack.nb; j++)
			{
				SpawnContainerModel(parentTr, GetStackContainerTr(stacks, i, j, coords, forceOnAltitude0), hexModelsTrs, cStack.item.containersModelsGenerated[0]);
			}
		}
	}

	public void SpawnContainerModel(Transform parentTr, CTransform containerTr, List<Transform> hexModelsTrs, GameObject model)
	{
		// A zero transform means the stack has no layout entry, so no model is created.
		if (containerTr.NotZero)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(model, containerTr.pos, containerTr.rot, parentTr);
			gameObject.SetActive(value: true);
			hexModelsTrs.Add(gameObject.transform);
		}
	}

	/// <summary>
	/// For each new stack whose item also appears in the old stacks, nb becomes the old count
	/// capped at the new stack's nbMax, and that amount is subtracted from beforeStack. For
	/// example, old 10 with nbMax 6 gives 6 kept and 4 left. A null before leaves after unchanged.
	/// </summary>
	public void KeepOldStacks_IFP(CStacks before, CStacks after)
	{
		if (before == null)
		{
			return;
		}
		for (int i = 0; i < after.stacks.Length; i++)
		{
			if (before.stacks.Any((CStack x) => x.item != null && x.item == after.stacks[i].item))
			{
				CStack beforeStack = before.stacks.First((CStack x) => x.item == after.stacks[i].item);
				int nbKept = Mathf.Min(beforeStack.nb, after.stacks[i].nbMax);
				after.stacks[i].nb = nbKept;
				beforeStack.nb -= nbKept;
			}
		}
	}
}
