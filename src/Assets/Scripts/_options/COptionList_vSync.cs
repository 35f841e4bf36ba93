/*
 * Sets QualitySettings.vSyncCount equal to the index: 0 turns sync off, and 1 to 4 are frame
 * intervals.
 */
using UnityEngine;

public class COptionList_vSync : COptionList
{
	protected override void PopulateList()
	{
		_options.AddRange(new string[] { "off", "1", "2", "3", "4"});
	}

	public override void Apply()
	{
		QualitySettings.vSyncCount = new int[]{ 0, 1, 2, 3, 4 }[value];
	}
}
