/*
 * Holds an item plus its localized name and tooltip text for tooltip display; SetItem with null
 * clears all three.
 */
using UnityEngine;

public class CTooltipTarget : MonoBehaviour
{
	public CItem Item { get; private set; }
	public string text;
	public string textDesc;

	internal void SetItem(CItem item_)
	{
		text = item_ == null ? null : item_.localizedName;
		textDesc = item_ == null ? null : item_.localizedTooltip;
		this.Item = item_;
	}
}
