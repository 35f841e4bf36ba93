/*
 * Static world-view values for MoonSharp Lua scripts.
 */
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public static class GViewWorld
{
  public static int textureSize ;
  
  public static float rockRandomness = 0.1f;

}
