/*
 * A serializable pair of ints, marked as MoonSharp userdata for Lua scripts, that converts to and
 * from Unity's Vector2 and Vector2Int and compares by value.
 */
using System;
using UnityEngine;
using MoonSharp.Interpreter;

[Serializable]
[MoonSharpUserData]
public struct int2 : IEquatable<int2>
{
	public int x;
	public int y;

	public static readonly int2 negative = new int2(-1, -1);
	public static readonly int2 zero = new int2(0, 0);

	public int2(int x_, int y_)
	{
		x = x_;
		y = y_;
	}

	public int2(Vector2Int v)
	{
		x = v.x;
		y = v.y;
	}

	public int2(Vector2 v)
	{
		// The casts truncate toward zero, so (-1.7, 2.9) becomes (-1, 2), not (-2, 2).
		x = (int)v.x;
		y = (int)v.y;
	}

	public bool Negative => x < 0 || y < 0;
	/// <summary>
	/// This is the exact opposite of Negative, and zero counts as positive, so (0, 0) is Positive.
	/// </summary>
	public bool Positive => x >= 0 && y >= 0;
	public bool IsPositive() => Positive;

	// 0: x, 1: y
	public int this[int i]
	{
		// Any index other than 0, such as 5 or -1, reads or writes y.
		get => i == 0 ? x : y;
		set
		{
			if (i == 0) x = value;
			else y = value;
		}
	}

	public static int2 operator +(int2 a, int2 b) => new int2(a.x + b.x, a.y + b.y);
	public static int2 operator -(int2 a, int2 b) => new int2(a.x - b.x, a.y - b.y);
	public static int2 operator *(int2 a, int k) => new int2(a.x * k, a.y * k);
	public static bool operator ==(int2 a, int2 b) => a.x == b.x && a.y == b.y;
	public static bool operator !=(int2 a, int2 b) => a.x != b.x || a.y != b.y;
	public static implicit operator Vector2(int2 a) => new Vector2(a.x, a.y);
	public static implicit operator Vector2Int(int2 a) => new Vector2Int(a.x, a.y);

	public bool Equals(int2 other) => x == other.x && y == other.y;
	public override bool Equals(object obj) => obj is int2 other && Equals(other);
	/// <summary>
	/// The products can overflow and wrap in the default unchecked context.
	/// </summary>
	public override int GetHashCode() => x * 73856093 ^ y * 19349663;
	public override string ToString() => "(" + x + ", " + y + ")";
}
