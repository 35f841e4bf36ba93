/*
 * Finds, for each hex column, the range of rows visible to the camera. ComputeCamAreaV2 takes
 * caller-owned yMin/yMax arrays and resets every column to empty. It then seeds hexes along lines
 * out from the focus, and in animal mode around the mouse and the animal. For each seed,
 * ComputeFromCoords walks toward a pole until it leaves the camera, then traces the camera
 * boundary hex by hex. UpdateLimits widens the column ranges and stamps each hex with the pass
 * counter. RecomputeRectFromYMinMax and ExpandView must run after a compute, because they read the
 * arrays it fills.
 */
using System;
using UnityEngine;

public class SViewArea_ComputeArea : SSingleton<SViewArea_ComputeArea>

{
  /// <summary>
  /// These are the caller's arrays, stored by reference. Per column, yMin is inclusive and yMax is
  /// exclusive, and yMin &gt;= yMax means the column has no visible hex.
  /// </summary>
  private int[] yMin;
  private int[] yMax;
  /// <summary>
  /// These hold a copy of the bounds before the sideways pass in ExpandView, so that pass compares
  /// against fixed bounds instead of ones it is growing. They are allocated on first use at world
  /// width.
  /// </summary>
  private int[] yMinRef;
  private int[] yMaxRef;
  private float maxViewDistance;

  /// <summary>
  /// neis2 is kept separate because ComputeFromCoords overwrites neis while the animal-neighbour
  /// loop is still reading neis2.
  /// </summary>
  private int2[] neis = new int2[7];
  private int2[] neis2 = new int2[7];

  public float GetMaxViewDistance() { return maxViewDistance; }

  public void ComputeCamAreaV2(int[] yMin_, int[] yMax_)
  {
    int2 size = GWorld.size;
    int2 centerCoords = GCamera.focusCoords;
    // The new counter value makes stamps from earlier passes stale, so FollowSliceBorder treats
    // those hexes as unvisited.
    GWorld.hexesVersionCounter++;
    yMin = yMin_;
    yMax = yMax_;
    maxViewDistance = 0;

    // Starting at yMin = size.y - 1 and yMax = 0 lets any Min/Max update tighten the range. A
    // column that is never touched keeps yMax 0.
    for (int x = 0; x < size.x; x++)
    {
      yMin[x] = size.y - 1;
      yMax[x] = 0;
    }

    // On this early exit every column stays empty and maxViewDistance stays 0.
    if (centerCoords.Negative || centerCoords == int2.zero || GCamera.camDistance > GCamera.zoomDistance_MeshVisible)
      return;

    // Lines
    ComputeFromALine(centerCoords, new int2(0, 1), 20); // vertical
    ComputeFromALine(centerCoords, new int2(0, -1), 20); // vertical
    ComputeFromALine(centerCoords, new int2(3, 3), 8);
    ComputeFromALine(centerCoords, new int2(3, -3), 8);
    ComputeFromALine(centerCoords, new int2(-3, 3), 8);
    ComputeFromALine(centerCoords, new int2(-3, -3), 8);

    if (GGame.isAnimalMode)
    {
      ComputeFromCoords(GScene3D.mouseoverCoords);
      ComputeFromCoords(GScene3D.mouseoverCoordsLastFrame);

      int2 animalCoords = SSingleton<SWorld>.Inst.GetCoordsOnSphere_FromPos(SSceneSingleton<SSceneCinematic>.Inst.animalControl.animal.transform.position);
      ComputeFromCoords(animalCoords);
      int nei = SSingleton<SWorld>.Inst.GetNeighborsCoords(animalCoords, neis2);
      for (int i = 0; i < nei; i++)
      {
        ComputeFromCoords(neis2[i]);
      }
    }
  }

  private void ComputeFromALine(int2 start, int2 offset, int nb)
  {
    int2 size = GWorld.size;
    for (int i = 0; i < nb; i++)
    {
      // The step grows because 3 * i / nb is integer division. With nb = 20, the step multiplier
      // is 1 for i 0 to 6, 2 for i 7 to 13 and 3 for i 14 to 19.
      start += offset * (1 + 3 * i / nb);
      start.x = SMisc.Mod(start.x, size.x);
      if (start.y < 2 || start.y >= size.y - 3)
        break;

      // If the point is not a hex, it slides up to sliceWidth columns (rightward when offset.x is
      // 0) to find one. If none is found, the last coordinate tried is seeded anyway.
      for (int v = 0; v < GWorld.sliceWidth; v++)
      {
        if (GHexes.IsHex(start))
          break;
        start.x = SMisc.Mod(start.x + (offset.x >= 0 ? 1 : -1), size.x);
      }
      ComputeFromCoords(start);
    }
  }

  /// <summary>
  /// Returns 1 when a boundary trace ran and 0 when the seed is outside the world, outside the
  /// camera, or already covered.
  /// </summary>
  private int ComputeFromCoords(int2 start)
  {
    if (!SSingleton<SWorld>.Inst.IsInWorld(start, false))
      return 0;
    bool alreadyInCamera = SSingleton<SCamera>.Inst.IsCoordInCamera(start);

    bool alreadyComputed = start.y >= yMin[start.x] && start.y < yMax[start.x];
    if (!alreadyInCamera || alreadyComputed) // only if in camera, and not already computed
      return 0;
    int2 size = GWorld.size;

    // In the top quarter of the rows the walk goes to the N neighbour, and otherwise to the S
    // neighbour. The walk stops at the last in-camera hex, and outCameraCoord is the hex just
    // outside it.
    bool poleIsNorth = (start.y < size.y * 0.25f);
    int2 outCameraCoord = int2.zero;
    // Look for outCameraCoord and the 'd' dir
    for (int i = 0; i < size.y; i++)
    {
      SSingleton<SWorld>.Inst.GetNeighborsCoords(start, neis);
      int2 neigh = neis[poleIsNorth ? 1 : 4]; // 0, 1, 2, 4, 5, 6 // NW, N, NE, SE, S, SW
      bool nextIsIn = SSingleton<SCamera>.Inst.IsCoordInCamera(neigh);
      if (!nextIsIn)
      {
        outCameraCoord = neigh;
        break;
      }
      start = neigh;
    }

    int2 start2 = start; // we don't initialize it at the pole because we have to do our slice loop stuff once

    int2 prev = outCameraCoord; // 'd' is just an offset from start by 1 hex in any direction. The goal is to be in it
    int index = 0;
    // Each step records the current hex and then scans its neighbours, starting just past the hex
    // it came from. The first in-camera neighbour after prev becomes the next hex, which keeps the
    // walk on the camera edge. Scanning two full turns lets the scan wrap past prev.
    for (int j = 0; j < 2000; j++)
    {
      UpdateLimits(start);

      int neiSize = SSingleton<SWorld>.Inst.GetNeighborsCoords(start, neis);
      bool wasVisibleOnce = false;
      // index still holds the slot chosen on the last step. With six neighbours, a last slot of 1
      // gives Mod(-3, 6) = 3, and the increment makes slot 4 the first one read.
      index = SMisc.Mod(index - 4, neiSize); // index of 'd' - 1
      for (int neiIndex = 0; neiIndex < neiSize * 2; neiIndex++) // "one loop + the number of neighbors ahead" : this is where the magic happens
      {
        index = (index + 1) % neiSize;
        int2 next = neis[index];

        // Neighbours in the first and last rows are never entered.
        if (next.y > size.y - 2 || next.y < 1)
          continue;

        if (!wasVisibleOnce && next == prev)
          wasVisibleOnce = true;
        else if (SSingleton<SCamera>.Inst.IsCoordInCamera(next) && wasVisibleOnce)
        {
          // The move crosses into another sliceWidth block of columns, so the border rows of both
          // blocks are filled in too.
          if (start.x / GWorld.sliceWidth != next.x / GWorld.sliceWidth)
            FollowSliceBorders(start, next); // we reached a corner between 2 sliceWidth columns, we start a new loop section
          prev = start;
          start = next;
          break;
        }
      }

      if (start == start2)
        break; // done.
    }

    // An unclosed trace only logs. The limits already added are kept, and the method still returns
    // 1.
    if (start != start2)
      Debug.LogError("ViewArea not found! start=" + start2);
    return 1;
  }


  /// <summary>
  /// Uses rowsMin for a crossing in the northern half and rowsMax in the southern half. From each
  /// side of the crossing it walks left from x and right from x + 1.
  /// </summary>
  void FollowSliceBorders(int2 c1, int2 c2)
  {
    int[] rowsMinMax = c1.y < GWorld.size.y / 2 ? GWorld.rowsMin : GWorld.rowsMax;
    FollowSliceBorder(c1.x, -1, rowsMinMax);
    FollowSliceBorder(c1.x + 1, +1, rowsMinMax);
    FollowSliceBorder(c2.x, -1, rowsMinMax);
    FollowSliceBorder(c2.x + 1, +1, rowsMinMax);
  }

  void FollowSliceBorder(int i, int dir, int[] rowsMinMax)
  {
    // The % maps c.x + 1 == size.x back to column 0.
    i %= GWorld.size.x;
    for (int j = 0; j < GWorld.sliceWidth; j++)
    {
      int2 c = new int2(i, rowsMinMax[i]);
      // The walk stops after sliceWidth steps, at a hex already stamped this pass, or at a hex
      // outside the camera.
      if (GHexes.version[c.x, c.y] == GWorld.hexesVersionCounter || !SSingleton<SCamera>.Inst.IsCoordInCamera(c))
        break;
      UpdateLimits(c);
      i = SMisc.Mod(i + dir, GWorld.size.x);
    }
  }

  void UpdateLimits(int2 c)
  {
    yMin[c.x] = Mathf.Min(yMin[c.x], c.y);
    // The + 1 keeps yMax exclusive.
    yMax[c.x] = Mathf.Max(yMax[c.x], c.y + 1);
    GHexes.version[c.x, c.y] = GWorld.hexesVersionCounter;
    maxViewDistance = Mathf.Max(maxViewDistance, (GHexes.Pos(c) - GCamera.camTransform.position).magnitude);
  }

  /// <summary>
  /// Scanning starts half a world width left of the focus column, so a span around the focus is not
  /// split by the x wrap. xMin below zero means no active column has been found yet.
  /// </summary>
  public void RecomputeRectFromYMinMax(ref RectArea rect)
  {
    int2 size = GWorld.size;
    int2 focusCoords = GCamera.focusCoords;
    rect.Reset();

    int lastActive = 0;
    for (int i0 = 0; i0 < size.x; i0++)
    {
      int i = (focusCoords.x - size.x / 2 + i0 + size.x) % size.x;
      // A yMax of 0 means the column has not been touched since the reset.
      if (yMax[i] == 0)
        continue;
      if (rect.xMin < 0)
      {
        rect.xMin = i;
      }
      lastActive = i;

      rect.yMin = Mathf.Min(rect.yMin, yMin[i]);
      rect.yMax = Mathf.Max(rect.yMax, yMax[i]);
    }

    if (rect.xMin < 0)
    {
      return;
    }
    // The else branch counts across the wrap. With size.x 100, xMin 95 and lastActive 4, width is
    // 1 + 100 - 91 = 10, covering columns 95 to 99 and 0 to 4.
    rect.width = lastActive > rect.xMin ? 1 + lastActive - rect.xMin : 1 + size.x - (rect.xMin - lastActive); ;
  }

  // in a world where a column is an island of 'forbidden' hexes, you need to offsetTotal it +1 to not see through that column
  public void ExpandView(int offset, int addOffsetToRight)
  {
    int2 size = GWorld.size;
    RectArea rect = SSingleton<SViewArea>.Inst.Rect;
    
    if (yMinRef == null)
    {
      yMinRef = new int[GWorld.size.x];
      yMaxRef = new int[GWorld.size.x];
    }
    
    for (int i = 0; i < GWorld.size.x; i++)
    {
      if (yMin[i] >= yMax[i])
        continue;
      // Each non-empty column first grows by offset rows both up and down.
      yMin[i] -= offset;
      yMax[i] += offset;
    }

    Array.Copy(yMin, yMinRef, yMin.Length);
    Array.Copy(yMax, yMaxRef, yMax.Length);

    // Starting from each column's top and bottom hex, the pass walks offset + addOffsetToRight
    // steps one way and offset steps the other way. This widens neighbouring columns that the
    // copied bounds do not cover.
    for (int i = 0; i < GWorld.size.x; i++)
    {
      if (yMinRef[i] >= yMaxRef[i])
        continue;
      ExpandView2(new int2(i, yMinRef[i]), offset + addOffsetToRight);
      ExpandView2(new int2(i, yMinRef[i]), - offset);
      ExpandView2(new int2(i, yMaxRef[i] - 1), offset + addOffsetToRight);
      ExpandView2(new int2(i, yMaxRef[i] - 1), - offset);
    }
    
    // clamp all (Commenting this is the way for seeing the abyss outer limits)
    for (int i = 0; i < GWorld.size.x; i++)
    {
      // The clamp keeps rows within 2 to size.y - 2 and within the column's rowsMin to rowsMax +
      // 1, with yMax exclusive.
      yMin[i] = Mathf.Max(2, Mathf.Max(yMin[i], GWorld.rowsMin[i]));
      yMax[i] = Mathf.Min(size.y - 2, Mathf.Min(yMax[i], GWorld.rowsMax[i] + 1));
    }
  }
  
  /// <summary>
  /// The sign of offsetTotal picks the direction and its absolute value the number of steps. The
  /// walk stops at the first coordinate inside the copied range, where yMaxRef counts as inside.
  /// </summary>
  void ExpandView2(int2 c, int offsetTotal) // +1 because refIndex is outside of the area
  {
    if (c.y < 1 || c.y >= GWorld.size.y - 2)
      return;
    
    if (!GHexes.IsHex(c))
      return;
    
    for (int i = 0, iEnd = Mathf.Abs(offsetTotal); i < iEnd; i++)
    {
      c = SSingleton<SWorld>.Inst.GetNextValidCoords(c, offsetTotal > 0 ? 1 : -1);
      if (yMinRef[c.x] <= c.y && yMaxRef[c.x] >= c.y)
      {
        return;
      }

      yMin[c.x] = Mathf.Min(yMin[c.x], c.y);
      yMax[c.x] = Mathf.Max(yMax[c.x], c.y + 1);
    }
  }

  /// <summary>
  /// Draws the vertical extent of the first and last columns of the rect. It then joins the tops,
  /// and the bottoms, of consecutive non-empty columns across the rect's width.
  /// </summary>
  public void DebugArea(Color color = default)
  {
    RectArea rectArea = SSingleton<SViewArea>.Inst.Rect;
    if (rectArea.width <= 0)
      return;
    int xEnd = rectArea.GetX(rectArea.width - 1);
    if (rectArea.width <= 0)
      return;

    _ = GWorld.size;
    int lastActive = -1;

    if (yMin[rectArea.xMin] < yMax[rectArea.xMin])
    {
      SDebug.DrawLine(new int2(rectArea.xMin, yMin[rectArea.xMin]), new int2(rectArea.xMin, yMax[rectArea.xMin] - 1), color);
    }

    if (yMin[xEnd] < yMax[xEnd])
    {
      SDebug.DrawLine(new int2(xEnd, yMin[xEnd]), new int2(xEnd, yMax[xEnd] - 1), color);
    }

    for (int i = 0; i < rectArea.width; i++)
    {
      int x = rectArea.GetX(i);
      if (yMin[x] > yMax[x])
      {
        continue;
      }

      if (lastActive != -1)
      {
        SDebug.DrawLine(new int2(lastActive, yMin[lastActive]), new int2(x, yMin[x]), color, 0f, 0.1f);
        SDebug.DrawLine(new int2(lastActive, yMax[lastActive] - 1), new int2(x, yMax[x] - 1), color, 0f, 0.1f);
      }

      lastActive = x;
    }
  }
}
