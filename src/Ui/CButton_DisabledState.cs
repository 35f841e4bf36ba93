/*
 * Dims a button's or toggle's label and icon to half alpha and hides its shadow while neither
 * control is interactable, restyling only when _isDisabled.IsChanged returns true.
 */
using UnityEngine;
using UnityEngine.UI;

public class CButton_DisabledState : MonoBehaviour
{
	public Button button;
	public Toggle toggle;
	public Text text;
	public Image icon;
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
		// A null button or toggle counts as not interactable, so with both unset the element shows
		// as disabled.
		bool enabled = (button?.interactable ?? false) || (toggle?.interactable ?? false);
		if (_isDisabled.IsChanged(!enabled))
		{
			if (text != null)
				text.color = enabled ? _textColor : new Color(_textColor.r, _textColor.g, _textColor.b, _textColor.a / 2);
			if (icon != null)
				icon.color = enabled ? Color.white : new Color(1, 1, 1, 0.5f);
			if (imShadow != null)
				imShadow.gameObject.SetActive(enabled);
		}
	}
}
