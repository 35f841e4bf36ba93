/*
 * A float setting shown as a slider with a percentage label, stored through PlayerPrefs floats.
 * Moving the slider sets the value, calls Apply and redraws the label.
 */
using UnityEngine;
using UnityEngine.UI;

public class COptionFloat : COptionGeneric<float>
{
	protected Slider _slider;
	protected Text _textValue;

	protected override float GetSavedValue()
	{
		return UnityEngine.PlayerPrefs.GetFloat(_id, defaultValue);
	}

	protected override void DoSave()
	{
		UnityEngine.PlayerPrefs.SetFloat(_id, value);
	}

	public override void InstantiateUI(UnityEngine.Transform uiOptionsContainer, bool isInLauncher = false)
	{
		base.InstantiateUI(uiOptionsContainer, isInLauncher);
		var option = InstantiatePrefab(uiOptionsContainer, "GUI/Prefabs_v2/OptionFloat");
		_slider = option.GetComponentInChildren<Slider>();
		_slider.onValueChanged.AddListener(OnToggleChange);
		_textValue = option.transform.Find("Control").Find("SliderValue").GetComponent<Text>();
		RefreshUI();
	}

	public override void RefreshUI()
	{
		// Assigning Slider.value notifies listeners when it changes, so a reset that calls
		// RefreshUI also runs OnToggleChange and Apply.
		_slider.value = value;
		// Example: 0.456 gives 46%.
		_textValue.text = Mathf.RoundToInt(value * 100) + "%";
	}

	public override void ResetUIToDefault()
	{
		value = defaultValue;
		RefreshUI();
	}

	protected virtual void OnToggleChange(float newValue)
	{
		value = newValue;
		Apply();
		RefreshUI();
	}
}
