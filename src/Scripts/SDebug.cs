/*
 * Debug helpers: nested timing blocks that log their durations, indented by depth, and scene-view
 * lines drawn with Unity's Debug.DrawLine between hexes, around a hex and as arrows. Each
 * TimeStart needs a matching TimeEnd to keep the indentation right. Hex outlines reuse static
 * buffers of neighbors and corners on every call.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public static class SDebug
{
  static readonly Stopwatch _clock = Stopwatch.StartNew();
  /// <summary>
  /// Open timing blocks with the innermost on top, each with its start time in seconds read from
  /// the stopwatch.
  /// </summary>
  static readonly Stack<(string label, double start)> _timeBlocks = new Stack<(string, double)>();
  static readonly int2[] _neis = new int2[7];
  static readonly Vector3[] _corners = new Vector3[6];

  // Indentation of the logs: one tab per open TimeStart block
  public static string Tabs { get; private set; } = "";

  static double Now => _clock.Elapsed.TotalSeconds;

  public static void TimeStart(string label)
  {
    Debug.Log(Tabs + label);
    _timeBlocks.Push((label, Now));
    Tabs = new string('\t', _timeBlocks.Count);
  }

  public static void TimeEnd()
  {
    // A TimeEnd with no open block is ignored rather than popping an empty stack.
    if (_timeBlocks.Count == 0)
      return;
    var (label, start) = _timeBlocks.Pop();
    // Tabs shrinks before the log, so the end line lines up with its start line: a block opened at
    // depth 1 logs both lines with one tab.
    Tabs = new string('\t', _timeBlocks.Count);
    Debug.Log(Tabs + "- " + label + " done in " + SMisc.Round((float)(Now - start), 3) + "s");
  }

  // Profiling sections of the frame: markers only, as nothing in the game reads their durations
  public static void FPS_Start(string name, int level = 0) { }

  public static void FPS_End() { }

  public static void DrawLine(int2 a, int2 b, Color color, float duration = 0f, float altitude = 0f)
  {
    SWorld world = SSingleton<SWorld>.Inst;
    Debug.DrawLine(world.GetPosAbove(a, altitude), world.GetPosAbove(b, altitude), color, duration);
  }

  // Outline of a hex: its corners are the centers of the triangles it makes with 2 consecutive neighbors
  public static void DrawHexa(int2 coords, Color color, bool addWater = false, float altitude = 0f, bool drawCenter = false, bool drawUp = false)
  {
    if (coords.Negative)
      return;
    SWorld world = SSingleton<SWorld>.Inst;
    Vector3 center = world.GetPosAbove(coords, altitude, addWater);
    // At most 6 neighbors are used. Any pair that includes a negative neighbor gives no corner, so
    // a hex at an edge can get a partial outline.
    int nb = Mathf.Min(world.GetNeighborsCoords(coords, _neis), 6);
    int nbCorners = 0;
    for (int i = 0; i < nb; i++)
    {
      int2 n0 = _neis[i], n1 = _neis[(i + 1) % nb];
      if (n0.Negative || n1.Negative)
        continue;
      // Each corner is the centroid of the hex center and two consecutive neighbor centers.
      _corners[nbCorners++] = (center + world.GetPosAbove(n0, altitude, addWater) + world.GetPosAbove(n1, altitude, addWater)) / 3f;
    }
    for (int i = 0; i < nbCorners; i++)
    {
      Debug.DrawLine(_corners[i], _corners[(i + 1) % nbCorners], color, 0f);
      if (drawCenter)
        Debug.DrawLine(center, _corners[i], color, 0f);
    }
    if (drawUp)
      Debug.DrawLine(center, center + center.normalized, color, 0f);
  }

  public static void DrawArrow(Vector3 from, Vector3 to, Color color, float duration = 0f)
  {
    Vector3 dir = to - from;
    Vector3 side = Vector3.Cross(dir, Vector3.up);
    // When dir is vertical, its cross product with up is nearly zero, so right is used instead to
    // still get a side direction.
    if (side.sqrMagnitude < 1e-8f)
      side = Vector3.Cross(dir, Vector3.right);
    // Each barb reaches out 10% of the arrow's length from a point 20% back from the tip: a 5-unit
    // arrow gets barbs 0.5 wide, starting 1 unit from the end.
    side = side.normalized * dir.magnitude * 0.1f;
    Vector3 headBase = to - dir * 0.2f;
    Debug.DrawLine(from, to, color, duration);
    Debug.DrawLine(to, headBase + side, color, duration);
    Debug.DrawLine(to, headBase - side, color, duration);
  }
}
