/*
 * Shows one item as a clickable card with an icon, a name, a tooltip and, when a recipe is set, a
 * row of input icons. SetItem stores the item and an optional quantity and redraws through
 * Refresh, which Start also calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CUiItem : MonoBehaviour
{
	public static GameObject prefab;

	public const int borderSize = 2;

	public Button button;

	public Image imageIconBackground;

	public Image imageIcon;

	public Image imageBackground;

	public Text textName;

	public Text textAdditional;

	public CTooltipTarget tooltip;

	public RectTransform recipeInputsParent;

	public RectTransform bottomInfos;

	public CItem item;

	public CItem additionalItem;

	public CRecipe recipe;

	/// <summary>
	/// A negative value means no quantity is shown in the name.
	/// </summary>
	public float quantity = -1f;

	public void SetItem(CItem item_, float nb_ = -1f)
	{
		item = item_;
		quantity = nb_;
		Refresh();
	}

	public void Start()
	{
		Refresh();
	}

	public void SetCallback(UnityAction<CUiItem> onClickCallback = null)
	{
		button.onClick.RemoveAllListeners();
		if (onClickCallback != null)
		{
			// The wrapper hands this card to the callback, so one handler can serve many cards.
			button.onClick.AddListener(delegate
			{
				onClickCallback(this);
			});
		}
	}

	public void Refresh()
	{
		if (item != null)
		{
			imageIcon.sprite = item.icon.Asset;
		}
		imageIcon.enabled = item != null;
		// With no item the name is the no-item text, or null if localization is not loaded yet.
		// With an item and a quantity of 0 or more it is the product-name format; otherwise it is
		// just the localized name.
		textName.text = ((!(item != null)) ? ((!(SSingleton<SLoc>.Inst != null)) ? null : SLoc.Get("UI_Selection_NoItem")) : ((!(quantity >= 0f)) ? item.localizedName : SLoc.Get("UI_Selection_ProductName", item.localizedName, quantity)));
		if (recipe != null && recipe.outputs.Count > 1)
		{
			// Only the second output is appended; any further outputs are not named.
			textName.text += " + " + recipe.outputs[1].item.localizedName;
		}
		if (tooltip != null)
		{
			tooltip.SetItem(item);
		}
		if (recipeInputsParent != null && recipe != null && recipe.inputs.Count > 0)
		{
			recipeInputsParent.gameObject.SetActive(value: true);
			// With inputs, the name shrinks to 30 and the bottom strip grows to 32; without inputs
			// they are 35 and 25. This branch uses bottomInfos without a null check.
			textName.rectTransform.sizeDelta = new Vector2(textName.rectTransform.sizeDelta.x, 30f);
			bottomInfos.sizeDelta = new Vector2(bottomInfos.sizeDelta.x, 32f);
			// Child 0 of recipeInputsParent is the template for input icons, so it must exist. It
			// is passed to DestroyChildren, then hidden and cloned once per recipe input.
			SMisc.DestroyChildren(recipeInputsParent.transform, recipeInputsParent.GetChild(0));
			GameObject inputRef = recipeInputsParent.GetChild(0).gameObject;
			inputRef.SetActive(value: false);
			for (int i = 0; recipe != null && i < recipe.inputs.Count; i++)
			{
				GameObject input = Object.Instantiate(inputRef, recipeInputsParent);
				input.transform.GetChild(0).GetComponent<Image>().sprite = recipe.inputs[i].item.icon.Asset;
				input.SetActive(value: true);
			}
		}
		else
		{
			if (recipeInputsParent != null)
			{
				recipeInputsParent.gameObject.SetActive(value: false);
			}
			if (bottomInfos != null)
			{
				bottomInfos.sizeDelta = new Vector2(bottomInfos.sizeDelta.x, 25f);
			}
			textName.rectTransform.sizeDelta = new Vector2(textName.rectTransform.sizeDelta.x, 35f);
		}
	}
}
