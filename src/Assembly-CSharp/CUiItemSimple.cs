/*
 * Shows an item's icon and name, with an optional quantity, and hides the icon when the item is
 * null.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CUiItemSimple : MonoBehaviour
{
	public static GameObject prefab;

	public const int borderSize = 2;

	public Image imageIconBackground;

	public Image imageIcon;

	public Text textName;

	public Text textNb;

	public void SetItem(CItem item, int quantity = -1)
	{
		if (item != null)
		{
			imageIcon.sprite = item.icon.Asset;
		}
		imageIcon.enabled = item != null;
		// If there is a quantity but no textNb, the quantity goes into the name text. A negative
		// quantity, such as the default -1, leaves it out.
		textName.text = ((item != null) ? ((quantity >= 0 && textNb == null) ? SLoc.Get("UI_Selection_ProductNameNoParenthesis", item.localizedName, quantity) : item.localizedName) : null);
		if (textNb != null && quantity >= 0)
		{
			textNb.text = SLoc.Get("UI_Selection_Nb", quantity);
		}
	}
}
