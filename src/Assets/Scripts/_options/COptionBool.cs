/*
 * A boolean setting shown as a toggle and stored in PlayerPrefs as the int 1 or 0. Toggling sets
 * the value and calls Apply at once, while writing to PlayerPrefs waits for Save_IfChanged.
 */
using UnityEngine.UI;

public class COptionBool : COptionGeneric<bool>
{
	protected Toggle _toggle;

	protected override bool GetSavedValue()
	{
		// Any stored int other than 1 reads back as false.
		return UnityEngine.PlayerPrefs.GetInt(_id, defaultValue ? 1 : 0) == 1;
	}

	protected override void DoSave()
	{
		UnityEngine.PlayerPrefs.SetInt(_id, value ? 1 : 0);
	}

	public override void InstantiateUI(UnityEngine.Transform uiOptionsContainer, bool isInLauncher = false)
	{
		base.InstantiateUI(uiOptionsContainer, isInLauncher);
		var option = InstantiatePrefab(uiOptionsContainer, "GUI/Prefabs_v2/OptionBool");
		_toggle = option.GetComponentInChildren<Toggle>();
		_toggle.onValueChanged.AddListener(OnToggleChange);
		RefreshUI();
	}

	public override void RefreshUI()
	{
		// Set without notifying listeners, so a refresh does not run OnToggleChange and Apply
		// again.
		_toggle.SetIsOnWithoutNotify(value);
	}

	public override void ResetUIToDefault()
	{
		value = defaultValue;
		RefreshUI();
	}

	protected virtual void OnToggleChange(bool newValue)
	{
		value = newValue;
		Apply();
	}
}
