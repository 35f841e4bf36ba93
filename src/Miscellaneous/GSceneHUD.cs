using MoonSharp.Interpreter;
using System.Collections.Generic;
using UnityEngine;

[GlobalData]
[MoonSharpUserData]
public static class GSceneHud
{
	public static float tooltipDelay = 0.2f; 

	
	public static List<CItemUIGroup> itemGroupsInBar = new List<CItemUIGroup>();
	public static float[] speeds = new float[] { 0f, 1f, 2.5f, 5f };

	public static CItemUIGroup groupInBarSelected = null;

	/// <summary>
	/// The Item currently referenced in the itembar, whose group is referenced by <see cref="groupInBarSelected"/>. WARNING : MIGHT NOT BE FOCUSED IN INVENTORY (test inventory if not set)
	/// </summary>
	public static CItem itemInBarSelected = null;
}
