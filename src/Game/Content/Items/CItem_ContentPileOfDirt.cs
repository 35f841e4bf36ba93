/*
 * Declares a content item type that MoonSharp exposes to Lua scripts.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_ContentPileOfDirt : CItem_Content
{
	public float addedAltitude = 0.5f;	
	
	/// <summary>
	/// Seven-slot buffer, allocated once for each instance.
	/// </summary>
	private int2[] _neis = new int2[7];
}
