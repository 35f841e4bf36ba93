/*
 * Builds a recipe from flat Lua lists of item/quantity pairs and answers queries about it. Create
 * fills the inputs and outputs lists. GetRecipeHash and IsUnlocked then read those lists, and
 * GetElements returns one of them. Malformed Lua data is reported through Debug.LogError rather
 * than rejected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.GridLayoutGroup;

[MoonSharp.Interpreter.MoonSharpUserData]
public class CRecipe : CLuaEntity
{
	[MoonSharp.Interpreter.MoonSharpUserData]
	public class CRecipeElement
	{
		public CItem item;
		public int nb;
	}

	public float duration;
	public List<CRecipeElement> inputs = new List<CRecipeElement>();
	public List<CRecipeElement> outputs = new List<CRecipeElement>();
	public int cityPop;

	public void Create(object[] luaInputs, object[] luaOutputs)
	{
		// An odd length only logs an error. The loop bound of Length-1 then drops the trailing
		// unpaired entry: with 5 entries, pairs (0,1) and (2,3) are read and entry 4 is ignored.
		if (luaInputs != null && luaInputs.Length % 2 != 0)
			Debug.LogError("Error in recipe input list: " + GetDebug(luaInputs));
		if (luaOutputs != null && luaOutputs.Length % 2 != 0)
			Debug.LogError("Error in recipe output list: " + GetDebug(luaOutputs));
		for (int i = 0; luaInputs != null && i < luaInputs.Length - 1; i += 2)
		{
			inputs.Add(CreateRecipeElement(luaInputs, i, i + 1));
		}
		for (int i = 0; luaOutputs != null && i < luaOutputs.Length - 1; i += 2)
		{
			outputs.Add(CreateRecipeElement(luaOutputs, i, i + 1));
		}
	}

	public string GetRecipeHash()
	{
		// Inputs [A,B] and outputs [C] give "-A-B+C". The hash follows list order and leaves
		// quantities out.
		string str = "";
		for (int i = 0; inputs != null && i < inputs.Count; i++)
			str += "-" + inputs[i].item.codeName;
		for (int i = 0; outputs != null && i < outputs.Count; i++)
			str += "+" + outputs[i].item.codeName;
		return str;
	}

	public List<CRecipeElement> GetElements(bool isOut)
	{
		return isOut ? outputs : inputs;
	}

	public bool IsUnlocked()
	{
		bool recipeIsLocked = false;
		for (int i = 0; i < inputs.Count; i++)
			recipeIsLocked |= !inputs[i].item.IsItemUnlocked(false);
		// Every input must be unlocked, but only the first output is checked. The outputs list
		// must hold at least one element.
		return !recipeIsLocked && outputs[0].item.IsItemUnlocked(false, false);
	}

	private CRecipeElement CreateRecipeElement(object[] luaList, int itemIndex, int nbIndex)
	{
		// A bad entry is logged, but the element is still built. A non-item entry gives a null
		// item.
		if (!(luaList[itemIndex] is CItem) || !SMisc.IsNumber(luaList[nbIndex]))
			Debug.LogError("Lua error in recipe input list: '" + luaList[itemIndex] + "' (index=" + itemIndex + ") must be an item and '" + luaList[nbIndex] + "' (index=" + nbIndex + ") must be its quantity. " + GetDebug(luaList));
		return new CRecipeElement() { item = (luaList[itemIndex] as CItem), nb = System.Convert.ToInt32(luaList[nbIndex]) };
	}

	private string GetDebug(object[] list)
	{
		if (list == null) return "";
		string str = "Elements(" + list.Length + "): ";
		for (int i = 0; i < list.Length; i++)
			str += (i != 0 ? ", " : "") + (list[i] != null && list[i] is CItem ? (list[i] as CItem).codeName : list[i] != null ? list[i] + "(" + list[i].GetType() + ")" : "");
		return str;
	}
}
