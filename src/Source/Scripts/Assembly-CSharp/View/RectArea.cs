/*
 * A rectangle of hex coordinates on a world that wraps horizontally. width columns start at xMin
 * and wrap modulo the world width; rows run from yMin up to yMax, which is excluded.
 */
using System;
using UnityEngine;

public struct RectArea : IEquatable<RectArea>
{
  public int xMin;
  public int width;
  public int yMin;
  public int yMax; // excluded

  /// <summary>
  /// After a reset, width 0 makes ContainsCoords and ContainsBlock false.
  /// </summary>
  public void Reset()
  {
    xMin = -1;
    width = 0;
    yMin = int.MaxValue;
    yMax = 0;
  }

  // x of the i-th column of the area
  public int GetX(int i)
  {
    // On a world 100 wide, xMin 98 with i = 3 gives column 1.
    return SMisc.Mod(xMin + i, GWorld.size.x);
  }

  public int GetXMax()
  {
    return GetX(width - 1);
  }

  public int GetYCenter()
  {
    return (yMin + yMax) / 2;
  }

  // i-th column: its x and its rows [start, end[ that are in the area and on the world
  public (int x, int start, int end) GetColumn(int i)
  {
    int x = GetX(i);
    int start = yMin, end = yMax;
    if (GWorld.rowsMin != null)
    {
      start = Mathf.Max(start, GWorld.rowsMin[x]);
      // rowsMax is inclusive, hence the +1 for the excluded end.
      end = Mathf.Min(end, GWorld.rowsMax[x] + 1);
    }
    return (x, start, end);
  }

  public bool ContainsCoords(int2 c)
  {
    return width > 0 && c.y >= yMin && c.y < yMax && SMisc.Mod(c.x - xMin, GWorld.size.x) < width;
  }

  public bool ContainsEntirely(RectArea r)
  {
    if (r.width <= 0)
      return true;
    if (width <= 0 || r.yMin < yMin || r.yMax > yMax)
      return false;
    // The wrapped offset of r's start, plus r's width, must fit: xMin 98 and width 5 contain r at
    // xMin 0 with width 3, since (0 - 98) mod 100 = 2 and 2 + 3 ≤ 5.
    return width >= GWorld.size.x || SMisc.Mod(r.xMin - xMin, GWorld.size.x) + r.width <= width;
  }

  // Does the block, enlarged by margin hexes, touch the area ?
  public bool ContainsBlock(CBlock block, int margin)
  {
    if (width <= 0)
      return false;
    RectInt b = block.coords;
    if (b.yMax + margin <= yMin || b.yMin - margin >= yMax)
      return false;
    int sizeX = GWorld.size.x;
    int length = b.xMax - b.xMin + 2 * margin;
    if (width >= sizeX || length >= sizeX)
      return true;
    int d = SMisc.Mod(b.xMin - margin - xMin, sizeX);
    // The block touches the area if it starts inside it (d < width) or if it starts after the area
    // and wraps around into it (d + length > sizeX).
    return d < width || d + length > sizeX;
  }

  public static bool operator ==(RectArea a, RectArea b) => a.Equals(b);
  public static bool operator !=(RectArea a, RectArea b) => !a.Equals(b);
  public bool Equals(RectArea r) => xMin == r.xMin && width == r.width && yMin == r.yMin && yMax == r.yMax;
  public override bool Equals(object obj) => obj is RectArea r && Equals(r);
  public override int GetHashCode() => HashCode.Combine(xMin, width, yMin, yMax);
  public override string ToString() => "(x=" + xMin + " w=" + width + " y=" + yMin + ".." + yMax + ")";
}
