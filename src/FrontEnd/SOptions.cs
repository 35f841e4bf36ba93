/*
 * Builds the options shown in the menu: Init reflects over the public fields of GOptions and
 * GInputs, initializes each field whose type derives from COption with its own field name, then
 * fills the Controls category with the inputs not marked hidden.
 */
using System;
using UnityEngine;

////////////////////////////////////////////////////////////////////////////////////////////////

//
// SOptions
//
public class SOptions : SSingleton<SOptions>
{
	public void												Init()
	{
		// Find all options declared in classes GOptions and GInputs to construct options to be displayed in menu.
		InitOptionsInClass(typeof(GOptions));
		InitOptionsInClass(typeof(GInputs));

		if (PlayerPrefs.HasKey("musicVolume"))
		{
			Debug.LogWarning("Old PlayerPref keys detected: remove all keys");
		}

		// Runs after both reflection passes and replaces whatever the Controls slot held.
		GOptions.listOptions[(int)GOptions.OptionCategory.Controls] = GInputs.inputs.FindAll(x => x.hideInOptions == false).ToArray();
	}

	//
	// InitOptionsInClass() 
	//
	private void											InitOptionsInClass(Type globalClass)
	{
		var fields = globalClass.GetFields();
		for (int i = 0; i < fields.Length; ++i)
		{
            // IsSubclassOf is false for a field typed exactly COption, so only derived option
            // types are initialized.
            if (fields[i].FieldType.IsSubclassOf(typeof(COption)))
            {
				var option = (fields[i].GetValue(this) as COption);
                option.Init(fields[i].Name);
            }
        }
    }
}
