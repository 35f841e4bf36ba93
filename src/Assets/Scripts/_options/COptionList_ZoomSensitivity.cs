/*
 * GetValue turns the index into a zoom multiplier of 1/3, 1/2, 1 or 2. Apply is not overridden
 * here.
 */
using UnityEngine;

public class COptionList_ZoomSensitivity : COptionList
{
	protected override void PopulateList()
	{
		_options.AddRange(new string[] { "1/3", "1/2", "x1", "x2" });
	}

	public float GetValue()
	{
		return new float[] { 1f / 3, .5f, 1, 2 }[value];
	}
}
