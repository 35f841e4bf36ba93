using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;


/// <summary>
/// Provides access to scene-3D related variables and settings, shared by the scripts
/// of the 3D scene.
/// </summary>
[GlobalData]
[MoonSharpUserData]
public static class GScene3D
{
	public const string scene3DName = "Scene3D";

	public const float uiWay_Width = 0.17f;
	public const float uiWay_WidthPixelMin = 3f;	//If you zoom out, force a minimum width.
	public const float uiLineAltitude = 0.1f;   //Ensure that UI lines doesn't show inside, but over tiles and camera.

	public const float hexSelection_DistInt = 0.15f;

	//Mouseover & MoveManagement. Check if mouse movement should trigger new command (since our process cost raycast & supercover)
	public const float hexDepotRange_DistInt = 0.3f;

	public const float stopDest_DistInt = 0.8f;
	public const float stopDest_DistExt = 0.5f;

	public const float hexMouseover_dotted = 0.6f;		//Between 0 and 1, percentage of dotted line that is not rendered (10% each 1.0)
	public const float stopDestinationMouseover_dotted = 0.4f;
	public const bool VehiclesOverlayInZoomInter = true;

	public const float doubleClickTrigger_timeInterval = 0.25f;

	
	public static float dragTrigger_PressDuration = 0.15f;
	public static float rectTrigger_PressDistance = 5f;

	public static int2 mouseoverCoords;
	public static int2 mouseoverCoordsLastFrame;
	public static bool mouseMovedHex = false; //If mouse is still, not considered to move.

	public static List<CLine> mouseoverLines = new List<CLine>();

	public enum ActionModes
	{
		None,
		WaitingForActionRelease,
		Delete,
		Build,
		RectSelect,
		Drag,
		Duplicate,
		Minimap,
		Animal,
		NONE = None, Normal = None, Select = None, Hover = None // names of other versions
	}

	public static ActionModes actionMode = ActionModes.None;

	public static Transform fxParentGO = null;


	//Public vars
	public static bool isLastBuildValid = false;

	public static int debugCtrlRange = 1;
	public static bool isRangeBuilding = false;

	public static Camera camSkybox;

}
