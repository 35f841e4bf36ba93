/*
 * Global camera settings and live camera state, held as static fields and exposed to Lua. Each
 * per-zoom array has eight entries indexed by zoom level. The animal control cinematic writes the
 * focus fields and shadowDistanceAdditional while it runs.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;

[GlobalData]
[MoonSharpUserData]
public static class GCamera
{
	/// <summary>
	/// The values are used as indexes into the zoom arrays; QuarterWorld shares 6 with Far.
	/// </summary>
	public enum Zoom
	{
		Close = 3,
		Intermediary = 4,
		RoadsSystem = 5,
		Far = 6,
		QuarterWorld = Far,
		FarWithClouds = 7
	}

	public static angles focusPosition = new angles(0f, 1.6115848f, 0f);

	public static int zoomLevelInitial = 1;

	/// <summary>
	/// Entries 3 and 4 also set the details and mesh thresholds below.
	/// </summary>
	public static List<float> zoomDistances = new List<float> { 10f, 22f, 42f, 70f, 170f, 700f, 1650f, 2000f };

	public static float[] zoomAngles = new float[8] { 50f, 40f, 35f, 30f, 0f, 0f, 0f, 0f };

	public static float[] zoomDepthOfField_Start = new float[8] { 12f, 24f, 47f, 76f, -1f, -1f, -1f, -1f };

	public static float[] zoomDepthOfField_End = new float[8] { 13f, 26f, 50f, 80f, -1f, -1f, -1f, -1f };

	public static float[] zoomDepthOfField_Radius = new float[8] { 2f, 2f, 1.5f, 2f, -1f, -1f, -1f, -1f };

	public static float zoomDepthOfField_AnimalControlRadius = 2f;

	/// <summary>
	/// Copied once when the class is initialised, so later changes to zoomDistances do not change
	/// these values.
	/// </summary>
	public static float zoomDistance_DetailsVisible = zoomDistances[3];

	public static float zoomDistance_MeshVisible = zoomDistances[4];

	public static float shadowDistanceAdditional = 0f;

	public const float zoomChangeSpeed = 4f;

	public const float zoomChangeFadeDuration = 0.5f;

	public const float zoomDistanceDragExact = 200f;

	public static float scrollSpeed = 40f;

	public static float slowCameraMult = 0.1f;

	public static bool debugRotateCameraIJKL = false;

	public static float camAngleMin = 0.01f;

	public const string sunGOName = "LightSun";

	public const float sunDeltaAngleY = -70f;

	public static float sunAngleY;

	public static float? sunAngleYForced = null;

	public static int zoomLevelTarget = 1;

	public static float[] zoomLogs;

	public static float zoomLog = 0f;

	public static float camDistance = 0f;

	public static float camAngleCurrent = 0f;

	public static Vector2 camAngleOffset = Vector2.zero;

	public static Camera camera;

	public static Camera cameraSkybox;

	public static Transform camTransform;

	public static int2 focusCoords;

	/// <summary>
	/// Holds the previous frame's focus; the animal cinematic assigns it before overwriting
	/// focusPosition.
	/// </summary>
	public static angles focusPositionLastFrame;

	public static angles focusPositionLastFrame2;

	public static Vector3 focusPositionVector3;
}
