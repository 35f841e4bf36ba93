/*
 * Drives one toggle entry of an item bar, bound either to one item or to an item group through the
 * two Init overloads. Init shows the icon when its sprite asset exists and the name as text
 * otherwise. Refresh sets colours, tooltips and the layout of the count button from the toggle
 * state. RefreshNumber then rebuilds the count text only when the owned amount, the maximum or the
 * toggle has changed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CUiBarElement : MonoBehaviour
{
	public Color numberTextDisabledColor = new Color(0.20784314f, 0.21960784f, 0.30980393f);

	public Toggle toggle;

	public Image _icon;

	public Text _label;

	public Image _background;

	public Image _backgroundOn;

	public CTooltipTarget _tooltip;

	public Transform _shortcutTr;

	public Text _shortcutText;

	public Button _numberBt;

	public Text _numberText;

	public CTooltipTarget _numberTooltip;

	public Toggle toggleFavorite;

	public GameObject iconFavoriteUnchecked;

	public CItem Item { get; set; }

	public CItemUIGroup ItemGroup { get; set; }

	private CStringFast _numberString = new CStringFast(8);

	private CStringFast _numberStringMax = new CStringFast(8);

	/// <summary>
	/// These are the suffixes for each power of a thousand, indexed by exponent / 3 in
	/// GetFormattedNb.
	/// </summary>
	private string[] abreviationLetters = new string[5] { "", "k", "M", "B", "T" };

	private controlValue<bool> controlToggle;

	private controlValue<int> controlNbOwnedMax;

	/// <summary>
	/// All existing listeners are removed first, so repeated calls replace the callback instead of
	/// stacking; null leaves none.
	/// </summary>
	public void SetCallback(UnityAction<bool> onToggleChange = null)
	{
		toggle.onValueChanged.RemoveAllListeners();
		if (onToggleChange != null)
		{
			toggle.onValueChanged.AddListener(onToggleChange);
		}
	}

	public void Init(int index, CItemUIGroup itemGroup)
	{
		ItemGroup = itemGroup;
		// The group toggle is interactable only when at least one non-null entry in GItems.items
		// belongs to this group.
		if (GItems.items.Find((CItem x) => x != null && x.uiGroup == itemGroup) == null)
		{
			toggle.interactable = false;
		}
		else
		{
			toggle.interactable = true;
		}
		SetIconOrLabel(itemGroup.icon, itemGroup.codeName);
	}

	public void Init(CItem item)
	{
		Item = item;
		SetIconOrLabel(item.icon, item.codeName);
	}

	public void Refresh()
	{
		_icon.color = (toggle.interactable ? Color.white : new Color(0.3f, 0.3f, 0.3f, 0.4f));
		if (Item != null)
		{
			_tooltip.SetItem(Item);
			toggleFavorite.interactable = toggle.isOn;
			toggleFavorite.GetComponent<CTooltipTarget>().enabled = toggle.isOn;
			iconFavoriteUnchecked.SetActive(toggle.isOn);
			_numberBt.interactable = toggle.isOn;
			_numberBt.GetComponent<CTooltipTarget>().enabled = toggle.isOn;
			RectTransform rectTransform = _numberBt.transform as RectTransform;
			// When the toggle is off, the button's right edge sits 35 units from the parent's left
			// edge; when on, it reaches the parent's right edge.
			rectTransform.anchorMax = new Vector2((float)(toggle.isOn ? 1 : 0), 0f);
			rectTransform.offsetMax = new Vector2((float)(toggle.isOn ? 0 : 35), rectTransform.offsetMax.y);
		}
		else
		{
			_tooltip.text = SLoc.Get("ITEMGROUP_NAME_" + ItemGroup.codeName).ToUpper();
			_tooltip.textDesc = SLoc.Get("ITEMGROUP_DESC_" + ItemGroup.codeName);
		}
		RefreshNumber();
	}

	public void RefreshNumber()
	{
		if (Item != null)
		{
			// The text and the layout rebuild are redone only when one of these checks reports a
			// change.
			if (_numberString.IsModified(Item.nbOwned) || controlToggle.IsChanged(toggle.isOn) || controlNbOwnedMax.IsChanged(Item.nbOwnedMax))
			{
				FormatNbItems();
				_numberText.text = _numberString.ToString();
				LayoutRebuilder.ForceRebuildLayoutImmediate(_numberBt.transform as RectTransform);
			}
			_numberText.color = (toggle.isOn ? GColors.colorWhite.ColorGamma : numberTextDisabledColor);
			// A negative maximum means no limit, so the tooltip shows only the owned count; the
			// bar text shows "∞" in that case.
			if (Item.nbOwnedMax < 0)
			{
				_numberTooltip.text = string.Format("{0}\n{1}", Item.localizedName, Item.nbOwned);
			}
			else
			{
				_numberTooltip.text = string.Format("{0}\n{1}/{2}", Item.localizedName, Item.nbOwned, Item.nbOwnedMax);
			}
			_numberTooltip.textDesc = SLoc.Get("UI_Tooltip_ItemsCount");
		}
	}

	private void FormatNbItems()
	{
		GetFormattedNb(Item.nbOwned, _numberString);
		if (toggle.isOn)
		{
			_numberString.Append(" / ");
			if (Item.nbOwnedMax < 0)
			{
				_numberString.Append("∞");
			}
			else
			{
				GetFormattedNb(Item.nbOwnedMax, _numberStringMax);
				_numberString.Append(_numberStringMax.ToString());
			}
		}
	}

	private void GetFormattedNb(int nb, CStringFast nbString)
	{
		nbString.Clear();
		// The exponent is the digit count minus one, clamped to zero for values below 1.
		int exponent = Mathf.Max(0, Mathf.FloorToInt(Mathf.Log10(Mathf.Abs(nb))));
		// For 1234 the exponent is 3: 1234 / 100 = 12.34, rounded to 12, divided by 10 gives 1.2,
		// and suffix index 1 gives "1.2k". For 5 the exponent is 0: 5 / 0.1 = 50, rounded and
		// divided by 10 gives "5".
		if (exponent % 3 == 0)
		{
			nbString.Append(Mathf.Round(nb / Mathf.Pow(10f, exponent - exponent % 3 - 1)) / 10f);
		}
		else
		{
			// For 45678 the exponent is 4: 45678 / 1000 = 45.678, which rounds to "46k".
			nbString.Append(Mathf.Round(nb / Mathf.Pow(10f, exponent - exponent % 3)));
		}
		nbString.Append(abreviationLetters[exponent / 3]);
	}

	/// <summary>
	/// A null wrapper or a missing asset falls back to showing the name as text.
	/// </summary>
	private void SetIconOrLabel(CAssetSprite iconSprite, string name)
	{
		bool hasIcon = iconSprite != null && iconSprite.Asset != null;
		_label.gameObject.SetActive(!hasIcon);
		_icon.gameObject.SetActive(hasIcon);
		if (hasIcon)
		{
			_icon.sprite = iconSprite.Asset;
		}
		else
		{
			_label.text = name;
		}
	}
}
