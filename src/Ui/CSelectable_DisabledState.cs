/*
 * Dims any Selectable's label to half the alpha of the colour saved in Awake and hides its shadow
 * while it is not interactable, restyling only when _isDisabled.IsChanged returns true.
 */
using UnityEngine;
using UnityEngine.UI;

public class CSelectable_DisabledState : MonoBehaviour
{
	public Selectable selectableUiElement;
	public Text text;
	public Image imShadow;
	private Color _textColor;
	private controlValue<bool> _isDisabled;

	public void Awake()
	{
		if (text != null)
			_textColor = text.color;
	}

	public void Update()
	{
		if (_isDisabled.IsChanged(!selectableUiElement.interactable))
		{
			if (text != null)
				text.color = selectableUiElement.interactable ? _textColor : new Color(_textColor.r, _textColor.g, _textColor.b, _textColor.a / 2);
			if (imShadow != null)
				imShadow.gameObject.SetActive(selectableUiElement.interactable);
		}
	}
}
