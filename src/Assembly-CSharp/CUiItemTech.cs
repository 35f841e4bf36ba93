/*
 * Shows an item's icon and passes the item to an optional tooltip. Refresh runs at Start and on
 * each SetItem call, so an item set beforehand also displays.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiItemTech : MonoBehaviour
{
	public static GameObject prefab;

	public const int borderSize = 2;

	public Image imageIconBackground;

	public Image imageIcon;

	public CTooltipTarget tooltip;

	public CItem item;

	public void SetItem(CItem item_)
	{
		item = item_;
		Refresh();
	}

	public void Start()
	{
		Refresh();
	}

	public void Refresh()
	{
		if (item != null)
		{
			imageIcon.sprite = item.icon.Asset;
		}
		imageIcon.enabled = item != null;
		if (tooltip != null)
		{
			tooltip.SetItem(item);
		}
	}
}
