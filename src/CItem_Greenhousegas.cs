/*
 * Item type with no members of its own beyond CItem.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CItem_Greenhousegas : CItem
{
}
