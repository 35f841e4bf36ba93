/*
 * An integer setting shown as a dropdown, where value is an index into entries that subclasses add
 * in PopulateList. The entries are rebuilt each time the UI is created, and changes are applied at
 * once.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class COptionList : COptionGeneric<int>
{
	protected Dropdown _dropdown;
	protected List<string> _options = new List<string>();

	protected override int GetSavedValue()
	{
		return UnityEngine.PlayerPrefs.GetInt(_id, defaultValue);
	}

	protected override void DoSave()
	{
		UnityEngine.PlayerPrefs.SetInt(_id, value);
	}

	public override void InstantiateUI(UnityEngine.Transform uiOptionsContainer, bool isInLauncher = false)
	{
		base.InstantiateUI(uiOptionsContainer, isInLauncher);
		var option = InstantiatePrefab(uiOptionsContainer, "GUI/Prefabs_v2/OptionList");
		// Cleared before refilling so that calling InstantiateUI again does not duplicate entries.
		_options.Clear();
		PopulateList();
		_dropdown = option.GetComponentInChildren<Dropdown>();
		_dropdown.ClearOptions();
		_dropdown.AddOptions(_options);
		_dropdown.onValueChanged.AddListener(OnToggleChange);
		RefreshUI();
	}

	public override void RefreshUI()
	{
		// The value is not clamped, so it must be a valid index into the entries.
		_dropdown.SetValueWithoutNotify(value);
	}

	public override void ResetUIToDefault()
	{
		value = defaultValue;
		RefreshUI();
	}

	protected virtual void OnToggleChange(int newIndex)
	{
		value = newIndex;
		Apply();
	}

	protected virtual void PopulateList()
	{
	}

	/// <summary>
	/// Stays null until InstantiateUI has run.
	/// </summary>
	public Dropdown Dropdown { get { return _dropdown; } }
}
