/*
 * An option with no stored value, shown as a button. Clicks go to OnClickButton, which does
 * nothing here and is meant to be overridden.
 */
using UnityEngine.UI;

public class COptionButton : COption
{
	protected Button _button;

	public override void InstantiateUI(UnityEngine.Transform uiOptionsContainer, bool isInLauncher = false)
	{
		base.InstantiateUI(uiOptionsContainer, isInLauncher);
		var option = InstantiatePrefab(uiOptionsContainer, "GUI/Prefabs_v2/OptionButton");
		_button = option.GetComponentInChildren<Button>();
		_button.onClick.AddListener(OnClickButton);
	}

	public virtual void OnClickButton()
	{

	}
}
