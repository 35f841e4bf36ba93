/*
 * Applies and persists planet options: ApplyOptions scales each ground mineral's maximum quantity
 * and passes water and mountain settings to native code, while Load and SetToDefault overwrite
 * every option value and then reapply. Save and Load walk listOptions in the same order.
 */
using UnityEngine;


public class SPlanetOptions : SSingleton<SPlanetOptions>
{
    public void ApplyOptions()
    {
		for(int itemIdx =0; itemIdx< GItems.items.Count; ++itemIdx)
		{
			var minList = GItems.items[itemIdx] as CItem_GroundMineral;
			if(minList != null)
			{
				// The cast truncates, e.g. quantityMax 10 with multiplier 0.35 gives 3.
				var newValue = (int)(minList.quantityMax * GPlanetOptions.MineralsQuantityMult);
				minList.quantityMax_WithOption = newValue;
				// itemsDll is indexed with the same itemIdx, so it must stay aligned with
				// GItems.items.
				GItems.itemsDll[itemIdx].mineral_QuantityMax = newValue;
			}
		}

		SDll.Dll_ApplyOptions(GPlanetOptions.WaterInGroundInitialMult, GPlanetOptions.MountainsModifier);
	}

	//
	//	Save()
	//
	public void Save(CBinaryWriter w)
	{
		// save all only user options
		for (int i = 0; i < GPlanetOptions.listOptions.Length; i++)
			w.Write(GPlanetOptions.listOptions[i].value);
	}

	//
	//	Load()
	//
	public void Load(CBinaryReader r)
	{
		// plan data
		for (int i = 0; i < GPlanetOptions.listOptions.Length; i++)
			GPlanetOptions.listOptions[i].value = r.Readint();

		ApplyOptions();
	}

	//
	//	SetToDefault()
	//
	public void SetToDefault()
	{
		for (int i = 0; i < GPlanetOptions.listOptions.Length; i++)
			GPlanetOptions.listOptions[i].value = GPlanetOptions.listOptions[i].DefaultValue;

		ApplyOptions();
	}

	//
	//	IsHardMode()
	//
	public bool IsHardMode()
	{
		for (int i = 0; i < GPlanetOptions.listOptions.Length; i++)
		{
			// Returns true only when every option is at or above 4; an empty list also returns
			// true.
			if (GPlanetOptions.listOptions[i].value < 4) // 4 = default
				return false;
		}
		return true;
	}
}
