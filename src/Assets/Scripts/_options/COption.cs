/*
 * Base for a user setting stored in PlayerPrefs under a key that Init builds from GetPrefix plus
 * the code name, so Init has to run before Reset or InstantiatePrefab. Subclasses override the
 * load, save, apply and UI hooks. This base only holds the key, the launcher flag and the suffix,
 * and builds the labelled prefab row.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class COption
{
	protected string _id;
	protected bool _isInLauncher;
	protected string _localisationIdSuffix;

	public virtual string GetPrefix()
	{
		return "OPTION_";
	}

	public virtual void Load()
	{
	}

	public virtual void Save_IfChanged()
	{
	}

	public virtual void Apply()
	{
	}

	public virtual void InstantiateUI(Transform uiOptionsContainer, bool isInLauncher = false)
	{
		_isInLauncher = isInLauncher;
	}

	public virtual void RefreshUI()
	{
	}

	public virtual void ResetUIToDefault()
	{

	}

	public virtual void Reset()
	{
		// Deletes only the stored key; resetting the in-memory value is left to subclasses.
		PlayerPrefs.DeleteKey(_id);
	}

	public virtual void Init(string codeName_)
	{
		_id = GetPrefix() + codeName_;
	}

	protected GameObject InstantiatePrefab(Transform uiOptionsContainer, string name)
	{
		GameObject option = Object.Instantiate(Resources.Load<GameObject>(name), uiOptionsContainer);
		Text localization = option.transform.Find("Label").GetComponent<Text>();
		localization.text = SLoc.Get(_id);
		if (_localisationIdSuffix != null)
		{
			// With a suffix set, the label key drops that suffix, and the suffix is passed to
			// SLoc.Get as an extra argument.
			localization.text = SLoc.Get(_id.Replace(_localisationIdSuffix, ""), _localisationIdSuffix);
		}
		if (_isInLauncher)
		{
			localization.color = Color.white;
		}
		// A tooltip is attached only when a "_tooltip" key exists.
		string tooltip = SLoc.GetOrNull(_id + "_tooltip");
		if (tooltip != null)
		{
			option.AddComponent<CTooltipTarget>();
			option.GetComponent<CTooltipTarget>().text = tooltip;
		}
		return option;
	}
}
