/*
 * Cursor data exposed to Lua: hotspot, animation textures and animation speed.
 */
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public class CCursor : CLuaEntity
{
	public int2 hotspot;

	public CAssetTexture2D[] textures2D;

	public int animationSpeed = 15;
}
