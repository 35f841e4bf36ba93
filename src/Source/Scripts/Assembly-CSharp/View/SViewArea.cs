/*
 * Keeps 3D models spawned only for hexes near the camera view. Each frame Update saves last
 * frame's per-column visible row ranges, has SViewArea_ComputeArea fill new ones and the bounding
 * rect, then RefreshModels walks old and new ranges to spawn, reactivate, refresh or hide hex
 * models and to drive per-hex visible updates and looped sounds. Hidden models stay loaded,
 * stamped with a load counter, and BufferUpdate sweeps a slice of columns each frame to destroy
 * those stamped long ago. OnChangeHex marks hexes so their models are rebuilt when next refreshed.
 * Init must run before GenerateData, and GenerateData before Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class SViewArea : SSingleton<SViewArea>

{
  /// <summary>
  /// Bit flags, so several updates combine with | and are tested with &amp;.
  /// </summary>
  public enum FlagsUpdate
  {
    None = 0,
    Neighbors = 1,
    
    Vertices = 2,
    UVs = 4,

    Containers = 8, // just 8 because 4 is used
    Models = 16,
    
    Everything = Models | Containers | UVs | Vertices | Neighbors,

    // names used by other versions of the callers, mapped onto the updates above
    All = Everything, REFRESH_SURROUNDING = Neighbors,
    Visuals = Vertices | UVs, Normal = Vertices, TextureAlt = Vertices | UVs,
    Color = UVs, TransformTexturePos = UVs, TextureMountainMask = UVs, OverlayData = UVs,
    Content = Models, Model = Models, ModelsOnly = Models, GroundModels = Models, Transforms = Models, Fx = Models, Roads = Models,
    RedoMinerals = Models, CoveredRedoMinerals = Models, LANDMARK_REFRESH = Models, ContentChanged = Models | Containers,
    adjustToGround = Models, allRotations = Models, buoyVisible = Models, newBridgeHeight = Models
  }

  /// <summary>
  /// A hidden hex keeps its models until more than this many newer hex loads have been stamped
  /// after it.
  /// </summary>
  public const int bufferNbHexesLoaded = 50000;
  public const float bufferCleanCycleDuration = 1f;

  private RectArea rect;
  /// <summary>
  /// Per column x, the visible rows form the half-open range [yMin[x], yMax[x]); the column shows
  /// nothing when yMin &gt;= yMax.
  /// </summary>
  private int[] yMin;
  private int[] yMax;
  private int[] yMin_lastFrame;
  private int[] yMax_lastFrame;
  private Transform parentModelsGround;
  private Transform parentModelsContent;
  private Transform parentModelsContainers;
  /// <summary>
  /// Global load stamp, raised by one for each hex whose models are freshly spawned; 0 in
  /// GHexes.modelsLoadedCounter means no models are loaded for that hex.
  /// </summary>
  private int modelsLoadedCounter;
  private int nbModelsLoaded;
  private int nbModelsVisible;

  public int[] YMin
  {
    get { return yMin; }
  }

  public int[] YMax
  {
    get { return yMax; }
  }
  
  public RectArea Rect
  {
    get { return rect; }
  }
  
  public int NbModelsLoaded { get { return nbModelsLoaded; } }

  public int NbModelsVisible { get { return nbModelsVisible; } }
  
  public bool IsVisible(int2 c, bool onlyZoomClose = true)
  {
    // The zoom must be at least Close, or only Intermediary when onlyZoomClose is false, and the
    // row must lie inside the column's visible range.
    return SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(onlyZoomClose ? GCamera.Zoom.Close : GCamera.Zoom.Intermediary) && c.y >= yMin[c.x] && c.y < yMax[c.x];
  }

  public bool IsVisible(CBlock block)
  {
    return SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Intermediary) && rect.ContainsBlock(block, 30);
  }
  
  public void OnChangeHex(int2 c, FlagsUpdate flags = FlagsUpdate.Containers | FlagsUpdate.Models)
  {
    // Flags are ORed, so requests on the same block accumulate. Vertices and UVs only reach this
    // block field, while Containers and Models also set per-hex flags consumed by
    // RespawnFlaggedHexagons.
    SSingleton<SBlocks>.Inst.GetBlock(c).updateFlags |= flags;

    if ((flags & FlagsUpdate.Containers) != 0)
    {
      GHexes.SetFlag(c, GHexes.Flag.ContainersChanged, true);
    }
    
    if ((flags & FlagsUpdate.Models) != 0)
    {
      GHexes.SetFlag(c, GHexes.Flag.ModelsChanged, true);
    }
    
    if ((flags & FlagsUpdate.Neighbors) != 0)
    {
      int nei = SSingleton<SWorld>.Inst.GetNeighborsCoords(c, neis);
      for (int i = 0; i < nei; i++)
        OnChangeHex(neis[i], flags ^ FlagsUpdate.Neighbors);
    }
  }
  
  public RectArea GetViewRectWithMargin(int margin)
  {
    int2 size = GWorld.size;
    RectArea viewRectMargin = rect;

    // Rows are clamped to [1, size.y - 2].
    viewRectMargin.yMin = Mathf.Max(viewRectMargin.yMin - margin, 1);
    viewRectMargin.yMax = Mathf.Min(viewRectMargin.yMax + margin, size.y - 2);
    
    // Uses the edge row nearer the world's top or bottom boundary to count margin columns.
    int yClosest = viewRectMargin.GetYCenter() > size.y / 2 ? viewRectMargin.yMax : viewRectMargin.yMin;

    // Grows leftward with wraparound until margin columns with a hex on row yClosest are added, at
    // most size.x / 2 steps or the full width. Example: margin 2, xMin 10, width 5, both columns
    // hexes gives xMin 8, width 7.
    for (int i = 0, nbMargin = 0; i < size.x / 2 && nbMargin < margin && viewRectMargin.width < size.x; i++)
    {
      viewRectMargin.xMin = SMisc.Mod(viewRectMargin.xMin - 1, size.x);
      viewRectMargin.width++;
      
      if (GHexes.IsHex(new int2(viewRectMargin.xMin, yClosest)))
      {
        nbMargin++;        
      }
    }
    
    // Same widening on the right side, moving GetXMax by increasing width.
    for (int i = 0, nbMargin = 0; i < size.x / 2 && nbMargin < margin && viewRectMargin.width < size.x; i++)
    {
      viewRectMargin.width++;
      if (GHexes.IsHex(new int2(viewRectMargin.GetXMax(), yClosest)))
      {
        nbMargin++;        
      }
    }
    
    return viewRectMargin;
  }

  private int2[] neis = new int2[7];
  
  public void Init()
  {
    parentModelsGround = GameObject.Find("ModelsGround").transform;
    parentModelsContent = GameObject.Find("ModelsContent").transform;
    parentModelsContainers = GameObject.Find("ModelsContainers").transform;
  }

  public void GenerateData()
  {
    yMin = new int[GWorld.size.x];
    yMax = new int[GWorld.size.x];
    yMin_lastFrame = new int[GWorld.size.x];
    yMax_lastFrame = new int[GWorld.size.x];
    // Starting at 1 keeps 0 as the "nothing loaded" mark; the first spawn stamps 2.
    modelsLoadedCounter = 1;
    for (int i = 0; i < GWorld.size.x; i++)
    {
      // An empty last-frame range makes the first RefreshModels treat every visible hex as newly
      // entered.
      yMin_lastFrame[i] = GWorld.size.y;
      yMax_lastFrame[i] = 0;

      for (int j = GWorld.rowsMin[i]; j < GWorld.rowsMax[i]; j++)
      {
        GHexes.modelsLoadedCounter[i, j] = 0;
      }
    }

    SMisc.DestroyChildren(parentModelsGround);
    SMisc.DestroyChildren(parentModelsContent);
    SMisc.DestroyChildren(parentModelsContainers);
  }

  public void Update()
  {
    SDebug.FPS_Start("- SViewArea.Update() - Compute area", 1);
    // Must be copied before the recompute, because RefreshModels compares both frames' ranges.
    System.Array.Copy(yMin, yMin_lastFrame, yMin.Length);
    System.Array.Copy(yMax, yMax_lastFrame, yMax.Length);

    SSingleton<SViewArea_ComputeArea>.Inst.ComputeCamAreaV2(yMin, yMax);
    SSingleton<SViewArea_ComputeArea>.Inst.ExpandView(2, 4);
    
    SSingleton<SViewArea_ComputeArea>.Inst.RecomputeRectFromYMinMax(ref rect);
    SDebug.FPS_End();

    SDebug.FPS_Start("- SViewArea.Update() - Refresh models", 1);
    RefreshModels();

    // Runs after RefreshModels, so hexes visible this frame already carry a fresh stamp and are
    // not unloaded.
    BufferUpdate();
    SDebug.FPS_End();
  }

  private void BufferUpdate()
  {
    int2 size = GWorld.size;

    (int offset, int count) = SMisc.GetSimuLoopIndexes(GMain.frameRealTime_LastFrame, GMain.frameRealTime, bufferCleanCycleDuration, GWorld.size.x);
    for (int j = 0; j < count; j++)
    {
      int i = (offset + j) % GWorld.size.x;
      
      // cache line to cache line instead of row to row
      i = CacheLineOrder(i, size.x);
      
      for (int k = GWorld.rowsMin[i]; k < GWorld.rowsMax[i]; k++)
      {
        int counter = GHexes.modelsLoadedCounter[i, k];
        // Unloads a hex only if loaded and stamped over bufferNbHexesLoaded loads ago. Example:
        // global 60001, stamp 10000 is below 10001, so it goes.
        if (counter > 0 && counter < modelsLoadedCounter - bufferNbHexesLoaded)
        {
          int2 coords = new int2(i, k);
          if (IsVisible(coords, true))
          {
            Debug.LogError(Time.frameCount + " Try to remove models of a visible hex c=" + coords + " counter=" + counter + "/" + modelsLoadedCounter);
          }
          else
          {
            RemoveModels(GHexes.modelsGround[i, k]);
            RemoveModels(GHexes.modelsContent[i, k]);
            RemoveModels(GHexes.modelsContainers[i, k]);
            GHexes.modelsLoadedCounter[i, k] = 0;
            nbModelsLoaded--;
          }
        }
      }
    }
  }

  private static int CacheLineOrder(int i, int width)
  {
    int lines = (width + 63) / 64;
    int lastLine = width - 64 * (lines - 1);
    if (i < lastLine * lines)
      return (i % lines) * 64 + i / lines;
    // Offsets past lastLine exist only in the full blocks, so the remainder cycles over lines - 1
    // blocks.
    i -= lastLine * lines;
    return (i % (lines - 1)) * 64 + lastLine + i / (lines - 1);
  }

  private void RefreshModels()
  {
    nbModelsVisible = 0;
    int2 size = GWorld.size;
    for (int i = 0; i < size.x; i++)
    {
      bool previouslyVisible = yMin_lastFrame[i] < yMax_lastFrame[i];
      bool nowVisible = yMin[i] < yMax[i];
      if (!previouslyVisible && !nowVisible)
        continue;

      // Scans the union of both ranges; rows lying between two disjoint ranges match none of the
      // cases below.
      int jMin = System.Math.Min(yMin[i], yMin_lastFrame[i]);
      int jMax = System.Math.Max(yMax[i], yMax_lastFrame[i]);
      for (int j = jMin; j < jMax; j++)
      {
        int2 c = new int2(i, j);
        bool firstTime = j < yMin_lastFrame[i] || j >= yMax_lastFrame[i];
        bool wasJustUpdated = j >= yMin[i] && j < YMax[i];
        if (firstTime && wasJustUpdated)
        {
          // Models still buffered from an earlier visit are reactivated and restamped with the
          // current counter, not a new one.
          if (GHexes.modelsLoadedCounter[i, j] > 0)
          {
            GHexes.modelsLoadedCounter[i, j] = modelsLoadedCounter;
            SetModelsActive(GHexes.modelsGround[i, j], true);
            SetModelsActive(GHexes.modelsContent[i, j], true);
            SetModelsActive(GHexes.modelsContainers[i, j], true);
            SSingleton<SWorld>.Inst.GetContent(c)?.OnNewlyVisible(GHexes.modelsContent[i, j], c);
            RespawnFlaggedHexagons(c);
          }
          else
          {
            nbModelsLoaded++;
            GHexes.modelsLoadedCounter[i, j] = ++modelsLoadedCounter;
            SpawnModelsGround(c);
            SpawnModelsContent(c);
            SpawnModelsContainers(c);
          }

          GHexes.SetFlag(c, GHexes.Flag.ModelsChanged, false);
          GHexes.SetFlag(c, GHexes.Flag.ContainersChanged, false);
        }
        else if (!firstTime && !wasJustUpdated)
        {
          SetModelsActive(GHexes.modelsGround[i, j], false);
          SetModelsActive(GHexes.modelsContent[i, j], false);
          SetModelsActive(GHexes.modelsContainers[i, j], false);
        }
        else if (!firstTime & wasJustUpdated)
        {
          GHexes.modelsLoadedCounter[i, j] = modelsLoadedCounter;
          RespawnFlaggedHexagons(c);
          GHexes.SetFlag(c, GHexes.Flag.ModelsChanged, false);
          GHexes.SetFlag(c, GHexes.Flag.ContainersChanged, false);
        }

          // For each visible hex, counts it and updates its content, spawning content models if
          // missing. Without content, plays the ground's looped ice sound when there is ice, else
          // its plain sound when water is below waterDepthMin.
          if (wasJustUpdated)
          {
            nbModelsVisible++;
            CItem_Content content = SSingleton<SWorld>.Inst.GetContent(c);
            if (content != null)
            {
              if (GHexes.modelsContent[c.x, c.y] == null)
              {
                  SpawnModelsContent(c);
              }
              if (GHexes.modelsContent[c.x, c.y] == null)
              {
                Debug.LogError(Time.frameCount + " Try to UpdateIfVisible with null modelsContent coords=" + c+ " content=" +  SSingleton<SWorld>.Inst.GetContent(c)?.ToString());
              }
              content.Update_IfVisible(c, GHexes.modelsContent[c.x, c.y]);
            }
            else
            {
              CItem_Ground ground = SSingleton<SWorld>.Inst.GetGround(c);
              if (ground?.soundWithIce != null && (SSingleton<SWorld>.Inst.GetIceValue(c) > 0))
              {
                ground?.soundWithIce?.PlayLooped(c);
              } else if (GHexes.water[c.x, c.y] < GWater.waterDepthMin && ground != null)
              {
                ground?.sound?.PlayLooped(c);
              }
            }
          }
      }
    }
  }
  

  private void RespawnFlaggedHexagons(int2 coords)
  {
    // Ground and content models are rebuilt together; containers only under their own flag.
    // Callers clear both flags afterwards.
    if (GHexes.HasFlag(coords, GHexes.Flag.ModelsChanged))
    {
      RemoveModels(GHexes.modelsGround[coords.x, coords.y]);
      RemoveModels(GHexes.modelsContent[coords.x, coords.y]);
      SpawnModelsGround(coords);
      SpawnModelsContent(coords);
    }      
    if (GHexes.HasFlag(coords, GHexes.Flag.ContainersChanged))
    {
      RemoveModels(GHexes.modelsContainers[coords.x, coords.y]);
      SpawnModelsContainers(coords);
    }      
  }
  
  private void RemoveModels(List<Transform> models)
  {
    if (models != null)
    {
      for (int m = 0; m < models.Count; m++)
      {
        Object.Destroy(models[m].gameObject);
      }

      // The list object is kept, so the spawn methods below refill it instead of allocating.
      models.Clear();
    }
  }

  private void SpawnModelsGround(int2 coords)
  {
    CItem_Ground ground = SSingleton<SWorld>.Inst.GetGround(coords);
    if (ground != null)
    {
      // Creates the per-hex list lazily on first spawn and reuses it after.
      List<Transform> container = GHexes.modelsGround[coords.x, coords.y] ??= new List<Transform>();
      ground.SpawnGroundModels(parentModelsGround, container, coords);
    }
  }

  private void SpawnModelsContent(int2 coords)
  {
    CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coords);
    if (content != null)
    {
      List<Transform> container = GHexes.modelsContent[coords.x, coords.y] ??= new List<Transform>();
      content.SpawnContentModels(parentModelsContent, container, coords);
      content.OnNewlyVisible(container, coords);
    }
  }

  private void SpawnModelsContainers(int2 coords)
  {
    CItem_ContentStock content = SSingleton<SWorld>.Inst.GetContentStock(coords);
    if (content != null)
    {
      List<Transform> container = GHexes.modelsContainers[coords.x, coords.y] ??= new List<Transform>();
      content.SpawnContainersModels(parentModelsContainers, container, coords, false);
    }
  }

  private void SetModelsActive(List<Transform> models, bool active)
  {
    if (models != null)
    {
      for (int m = 0; m < models.Count; m++)
        models[m].gameObject.SetActive(active);
    }
  }

}
