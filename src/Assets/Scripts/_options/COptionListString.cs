/*
 * A string setting shown as a dropdown. Each entry pairs a display label with its stored string,
 * and the string rather than the index is saved, so saves do not depend on the position of an
 * entry in the list.
 */
using System.Collections.Generic;
using UnityEngine.UI;

public class COptionListString : COptionGeneric<string>
{
	protected Dropdown _dropdown;
	protected List<(string, string)> _options= new();

	protected override string GetSavedValue()
	{
		return UnityEngine.PlayerPrefs.GetString(_id, defaultValue);
	}

	protected override void DoSave()
	{
		UnityEngine.PlayerPrefs.SetString(_id, value);
	}

	public override void InstantiateUI(UnityEngine.Transform uiOptionsContainer, bool isInLauncher = false)
	{
		base.InstantiateUI(uiOptionsContainer, isInLauncher);
		var option = InstantiatePrefab(uiOptionsContainer, "GUI/Prefabs_v2/OptionList");
		_options.Clear();
		PopulateList();
		_dropdown = option.GetComponentInChildren<Dropdown>();
		_dropdown.ClearOptions();
		// The dropdown shows only the labels (Item1).
		_dropdown.AddOptions(_options.ConvertAll(x => x.Item1));
		_dropdown.onValueChanged.AddListener(OnToggleChange);
		RefreshUI();
	}

	public override void RefreshUI()
	{
		// A stored string that is not in the list falls back to the default's entry. If that is
		// missing too, -1 is passed to the dropdown.
		int id = _options.FindIndex(x => x.Item2 == value);
		if (id < 0)
		{
			id = _options.FindIndex(x => x.Item2 == defaultValue);
		}
		_dropdown.SetValueWithoutNotify(id);
	}

	public override void ResetUIToDefault()
	{
		value = defaultValue;
		RefreshUI();
	}

	protected virtual void OnToggleChange(int newIndex)
	{
		// Maps the chosen index back to its stored string.
		value = _options[newIndex].Item2;
		Apply();
	}

	protected virtual void PopulateList()
	{
	}
}
