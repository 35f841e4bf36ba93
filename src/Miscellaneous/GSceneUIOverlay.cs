using UnityEngine;
using MoonSharp.Interpreter;

[GlobalData]
[MoonSharpUserData]
public static class GSceneUIOverlay
{
	public static float loadingTipDuration = 5f;	//Behaviours in scene 3d may need to reference it.
	public static float loadingTipInitialWait = 1f;
}
