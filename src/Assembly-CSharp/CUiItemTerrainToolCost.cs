/*
 * Shows one resource line of a terrain tool's cost, for dynamite or for dirt, in red when the
 * owned count is too low. It also lets the owned maximum be edited through a popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiItemTerrainToolCost : MonoBehaviour
{
	public Image itemIcon;

	public Text textCost;

	public Text textItemName;

	public Button buttonNbOwned;

	public Text textNbOwned;

	public CTooltipTarget tooltipTarget;

	private CItem item;

	public void SetItem(CItem item_, CItem_TerrainTool terrainTool)
	{
		item = item_;
		textItemName.text = item_.localizedName ?? "";
		itemIcon.sprite = item_.icon.Asset;
		tooltipTarget.SetItem(item_);
		// For dirt, the floored dirt cost minus the dynamite cost, clamped at zero, is compared
		// with the owned piles of dirt.
		int notEnough = item_ == terrainTool.itemDynamite ? (Mathf.Floor(terrainTool.costDynamite) > terrainTool.itemDynamite.nbOwned ? 1 : 0) : (Mathf.Max(Mathf.Floor(terrainTool.costPileOfDirt) - terrainTool.costDynamite, 0f) > terrainTool.itemPileOfDirt.nbOwned ? 1 : 0);
		string color = ((notEnough != 0) ? "red" : "black");
		// Dynamite offsets dirt. For example, a dirt cost of 5 and a dynamite cost of 7 give -2,
		// which is shown as "0 (+ 2)".
		float dirtCost = Mathf.Floor(terrainTool.costPileOfDirt - terrainTool.costDynamite);
		if (item_ == terrainTool.itemDynamite)
		{
			textCost.text = $"<color={color}>{Mathf.Floor(terrainTool.costDynamite)}</color>";
		}
		else if (dirtCost >= 0f)
		{
			textCost.text = $"<color={color}>{dirtCost}</color>";
		}
		else
		{
			textCost.text = $"<color={color}>0 (+ {-dirtCost})</color>";
		}
		textNbOwned.text = string.Format("{0}", item.nbOwned);
	}

	public void OnClickNbOwned()
	{
		SSceneSingleton<SSceneUIOverlay>.Inst.popup.Show(SLoc.Get("POPUP_ITEM_NB_MAX", item.localizedName), "COMMON_CONFIRM", "COMMON_CANCEL", OnItemNumberCallback, item.nbOwnedMax.ToString(), true);
	}

	public void OnItemNumberCallback()
	{
		// Input that does not parse sets the maximum to -1, which the bar element shows as
		// unlimited.
		item.nbOwnedMax = ((!int.TryParse(SSceneSingleton<SSceneUIOverlay>.Inst.popup.inputField.text, out var result)) ? (-1) : result);
	}
}
