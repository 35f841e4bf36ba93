/*
 * Sets whether the application keeps running while unfocused.
 */
using UnityEngine;

public class COptionBool_RunInBackground : COptionBool
{
	public override void Apply()
	{
		Application.runInBackground = value;
	}
}
