using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Object = UnityEngine.Object;

public static class SMisc
{
	//======================================================================== Deterministic random

	// Same inputs -> same value (model choice/orientation of a hex...)
	static uint Hash(int x, int y, int a, int b)
	{
		uint h = 0x9747b28cu;
		h = Mix(h, (uint)x);
		h = Mix(h, (uint)y);
		h = Mix(h, (uint)a);
		h = Mix(h, (uint)b);
		h ^= h >> 16;
		h *= 0x85ebca6bu;
		h ^= h >> 13;
		h *= 0xc2b2ae35u;
		h ^= h >> 16;
		return h;
	}

	static uint Mix(uint h, uint k)
	{
		k *= 0xcc9e2d51u;
		k = (k << 15) | (k >> 17);
		k *= 0x1b873593u;
		h ^= k;
		h = (h << 13) | (h >> 19);
		return h * 5 + 0xe6546b64u;
	}

	// int in [0, int.MaxValue]
	public static int RandomInt(int x, int y, int a = 0, int b = 0)
	{
		return (int)(Hash(x, y, a, b) >> 1);
	}

	// float in [0, 1[
	public static float Random(int x, int y, int a = 0, int b = 0)
	{
		return (Hash(x, y, a, b) >> 8) / 16777216f;
	}

	// Index of an element chosen with the weights 'probas', the same for the same index
	public static int GetRandomIndexFromProbas(List<int> probas, int index)
	{
		int total = 0;
		for (int i = 0; i < probas.Count; i++)
			total += probas[i];
		if (total <= 0)
			return Mod(index, probas.Count);

		int r = RandomInt(index, probas.Count) % total;
		for (int i = 0; i < probas.Count; i++)
		{
			r -= probas[i];
			if (r < 0)
				return i;
		}
		return probas.Count - 1;
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			(list[i], list[j]) = (list[j], list[i]);
		}
	}

	//======================================================================== Maths

	public static int Mod(int a, int m)
	{
		int r = a % m;
		return r < 0 ? r + m : r;
	}

	public static float Mod(float a, float m)
	{
		return a - m * MathF.Floor(a / m);
	}

	public static float Round(float value, int digits)
	{
		return (float)Math.Round(value, digits);
	}

	public static float RoundToLower(float value)
	{
		return MathF.Floor(value);
	}

	public static int Min(params int[] values)
	{
		int m = values[0];
		for (int i = 1; i < values.Length; i++)
			m = Math.Min(m, values[i]);
		return m;
	}

	public static float Min(params float[] values)
	{
		float m = values[0];
		for (int i = 1; i < values.Length; i++)
			m = Math.Min(m, values[i]);
		return m;
	}

	public static float Remap(float value, float from0, float from1, float to0, float to1)
	{
		return to0 + (value - from0) / (from1 - from0) * (to1 - to0);
	}

	public static float RemapClamped(float value, float from0, float from1, float to0, float to1)
	{
		float t = Math.Clamp((value - from0) / (from1 - from0), 0f, 1f);
		return to0 + t * (to1 - to0);
	}

	// Angles in radians, going the shortest way
	public static float LerpAngleRad(float a, float b, float t)
	{
		float d = (b - a) % M3D.TWO_PI;
		if (d > MathF.PI)
			d -= M3D.TWO_PI;
		else if (d < -MathF.PI)
			d += M3D.TWO_PI;
		return a + d * Math.Clamp(t, 0f, 1f);
	}

	// Signed shortest distance from a to b on a loop of 'size'
	public static int DistanceSignedLooped(int a, int b, int size)
	{
		int d = Mod(b - a, size);
		return d > size / 2 ? d - size : d;
	}

	public static float Cross(Vector2 a, Vector2 b)
	{
		return a.x * b.y - a.y * b.x;
	}

	public static void Reverse<T>(ref T a, ref T b)
	{
		(a, b) = (b, a);
	}

	public static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		float u = 1 - t;
		return u * u * p0 + 2 * u * t * p1 + t * t * p2;
	}

	public static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1 - t;
		return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
	}

	// longitude: angle around the Y axis, latitude: -PI/2 (south pole) .. PI/2 (north pole)
	public static Vector3 SphereCoordToVector3(float longitude, float latitude, float radius)
	{
		float c = MathF.Cos(latitude);
		return new Vector3(radius * c * MathF.Cos(longitude), radius * MathF.Sin(latitude), radius * c * MathF.Sin(longitude));
	}

	public static float DistanceRayPointSqr(Ray ray, Vector3 point)
	{
		return Vector3.Cross(ray.direction.normalized, point - ray.origin).sqrMagnitude;
	}

	public static bool IsNumber(object o)
	{
		return o is sbyte or byte or short or ushort or int or uint or long or ulong or float or double or decimal;
	}

	public static string FormatNumberRegional(long n)
	{
		return n.ToString("N0", CultureInfo.CurrentCulture);
	}

	//======================================================================== Hex coords

	public static bool IsInWorld(int2 c)
	{
		return c.x >= 0 && c.x < GWorld.size.x && c.y >= 0 && c.y < GWorld.size.y;
	}

	public static void AssertInWorld(int2 c, int info = 0)
	{
		if (!IsInWorld(c))
			Debug.LogError("- Coords out of world: " + c + " size=" + GWorld.size + " info=" + info);
	}

	// Index of the hex in the [x, y] arrays of GHexes (x major)
	public static int CoordToInt(int2 c)
	{
		return c.x * GWorld.size.y + c.y;
	}

	public static int2 IntToCoord(uint i)
	{
		return new int2((int)(i / (uint)GWorld.size.y), (int)(i % (uint)GWorld.size.y));
	}

	public static int GetClosestHexIndex(Vector3 pos, List<int2> hexes)
	{
		int best = -1;
		float bestDist = float.MaxValue;
		for (int i = 0; i < hexes.Count; i++)
		{
			float d = (GHexes.Pos(hexes[i]) - pos).sqrMagnitude;
			if (d < bestDist)
			{
				bestDist = d;
				best = i;
			}
		}
		return best;
	}

	// Grid rows with odd rows shifted half a hex to +x (see SWorld.GetNeighborsCoords) <-> cube coords (q, r, s), q + r + s = 0
	public static (int, int, int) CoordsToCube(int2 c)
	{
		int q = c.x - (c.y - (c.y & 1)) / 2;
		int r = c.y;
		return (q, r, -q - r);
	}

	public static int2 CubeToCoords(int q, int r)
	{
		return new int2(q + (r - (r & 1)) / 2, r);
	}

	//======================================================================== Time

	// True when the simulation time crossed a multiple of period this frame
	public static bool CheckSimuUnitsTime(float period)
	{
		return Math.Floor(GMain.simuUnitsTime / period) != Math.Floor(GMain.simuUnitsTime_LastFrame / period);
	}

	// True when the real time crossed a multiple of period this frame
	public static bool CheckRealTime(float period)
	{
		return Math.Floor(GMain.frameRealTime / period) != Math.Floor(GMain.frameRealTime_LastFrame / period);
	}

	// A loop over 'count' elements done once every 'loopDuration': the elements to process between timeLast and time
	public static (int offset, int count) GetSimuLoopIndexes(double timeLast, double time, float loopDuration, int count)
	{
		if (count <= 0)
			return (0, 0);
		long i0 = (long)Math.Floor(timeLast / loopDuration * count);
		long i1 = (long)Math.Floor(time / loopDuration * count);
		int nb = (int)Math.Clamp(i1 - i0, 0, count);
		int offset = (int)(((i0 % count) + count) % count);
		return (offset, nb);
	}

	// Frame of an animation at 'framesPerSecond' (real time), and whether it changed this frame
	public static (bool, int) GetAnimIndex_realtime(float framesPerSecond)
	{
		int index = (int)(GMain.frameRealTime * framesPerSecond);
		int indexLast = (int)(GMain.frameRealTime_LastFrame * framesPerSecond);
		return (index != indexLast, index);
	}

	public static float SmoothDamp_realtime(float current, float target, float speed)
	{
		return current + (target - current) * (1 - MathF.Exp(-speed * GMain.frameRealTime_DeltaTime));
	}

	//======================================================================== Colors

	// Gradient: keys[i] -> colors[i], linear in between (gamma space)
	public static Color ColorLerpMultiple_Gamma(float[] keys, CColor[] colors, float value)
	{
		if (value <= keys[0])
			return colors[0].ColorGamma;
		for (int i = 0; i < keys.Length - 1; i++)
		{
			if (value < keys[i + 1])
				return Color.Lerp(colors[i].ColorGamma, colors[i + 1].ColorGamma, (value - keys[i]) / (keys[i + 1] - keys[i]));
		}
		return colors[keys.Length - 1].ColorGamma;
	}

	// amount > 0: further from grey
	public static Color ColorSaturate(Color c, float amount)
	{
		float grey = (c.r + c.g + c.b) / 3f;
		float k = 1 + amount;
		return new Color(Math.Clamp(grey + (c.r - grey) * k, 0f, 1f), Math.Clamp(grey + (c.g - grey) * k, 0f, 1f), Math.Clamp(grey + (c.b - grey) * k, 0f, 1f), c.a);
	}

	static readonly Color[] _progressiveColors = { Color.blue, Color.cyan, Color.green, Color.yellow, Color.red };

	// Debug colour of value in [0, max]: blue, cyan, green, yellow, red
	public static Color ColorProgressive(int value, float max)
	{
		float t = Math.Clamp(value / max, 0f, 1f) * (_progressiveColors.Length - 1);
		int i = Math.Min((int)t, _progressiveColors.Length - 2);
		return Color.Lerp(_progressiveColors[i], _progressiveColors[i + 1], t - i);
	}

	//======================================================================== Transforms

	public static void DestroyChildren(Transform parent, Transform except = null)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			Transform child = parent.GetChild(i);
			if (child != except)
				Object.Destroy(child.gameObject);
		}
	}

	// Keeps only t (a template) under its parent, hidden
	public static void DestroySiblingsAndDeactivate(Transform t)
	{
		DestroyChildren(t.parent, t);
		t.gameObject.SetActive(false);
	}

	public static Transform FindChildRecursively(Transform parent, string name)
	{
		for (int i = 0; i < parent.childCount; i++)
		{
			Transform child = parent.GetChild(i);
			if (child.name == name)
				return child;
			Transform found = FindChildRecursively(child, name);
			if (found != null)
				return found;
		}
		return null;
	}
}
