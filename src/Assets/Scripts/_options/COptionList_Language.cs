/*
 * Language setting whose stored value is a language's steamAPI code. Apply relocalizes and then
 * refreshes texts in several scene and item managers.
 */
using UnityEngine;

public class COptionList_Language : COptionListString
{
	public override void Init(string codeName_)
	{
		base.Init(codeName_);
		// The default comes from the store's language, or null if the store reports none.
		defaultValue = SStore.Inst.GetLanguage()?.steamAPI;
		// A null value here means base.Init read no stored value while the default was still
		// unset, so the store default is used.
		if (value == null)
		{
			value = defaultValue;
		}
	}

	protected override void PopulateList()
	{
		for (int i = 0; i < GLoc.langages.Count; i++)
		{
			_options.Add((GLoc.langages[i].english + " (" + GLoc.langages[i].native + ")", GLoc.langages[i].steamAPI));
		}
	}

	public override void Apply()
	{
		Debug.Log("COptionList_Language.Apply");
		base.Apply();
		SLoc.Localize();
		SSingleton<SScenesManager>.Inst.RefreshTexts();
		SSingleton<SItems>.Inst.RefreshTexts();
		SSceneSingleton<SSceneHud_ItemsBars>.Inst.RefreshItemUI();
		SSceneSingleton<SSceneDialogV2>.Inst.RefreshTexts(false);

	}

	public GLoc.LanguageName GetLanguage() {
		// Returns the type's default when no language matches the stored code.
		return GLoc.langages.Find(x => x.steamAPI == value);
	}
}
