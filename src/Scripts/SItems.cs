/*
 * Keeps the global item table in step with the world and save files. Reset fills a native per-item
 * struct array and hands it to native code, and timed Update methods sweep dynamic content, planet
 * hexes and stack checks. Save writes item code names and recipe hashes, and Load uses them to
 * build maps from saved ids to current ids, which ConvertItemId, ConvertDataItem and
 * ConvertRecipeId then apply. OnChangeContent maintains the dynamic-coordinate list, which
 * Update01s_DynamicItems copies and shuffles on each 0.1 loop. Load and Update30s_Planet share the
 * tree O2 tally.
 */
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class SItems : SSingleton<SItems>
{
  /// <summary>
  /// Saved item index to current index, filled by Load and null before it; a name not found keeps
  /// its own index when that index still exists, otherwise -1, and slot 0 stays 0.
  /// </summary>
  private int[] _itemsSavedIdConversion;
  /// <summary>
  /// Indexed by current factory id; each list maps a saved recipe index to the current recipe
  /// index.
  /// </summary>
  private List<int>[] _itemsSavedRecipeConversion;
  /// <summary>
  /// Cursor into the shuffled dynamic list; it persists across frames so one pass can span several
  /// frames.
  /// </summary>
  private int itDynamicUpdate;
  /// <summary>
  /// Running O2 tally of trees and grass; a negative value turns counting off in Increase02Counter.
  /// </summary>
  private float nbTreeO2counter = -1f;

  public int ConvertItemId(int oldId)
  {
    // Without a loaded map, ids pass through unchanged; otherwise oldId must be below the saved
    // item count.
    if (_itemsSavedIdConversion == null)
      return oldId;
    else
      return _itemsSavedIdConversion[oldId];
  }

  public void ConvertDataItem(int2 coords, CItemData dataItemId)
  {
    // Rewrites the item id stored at coords in place with its current id.
    dataItemId.SetValue(coords, Inst.ConvertItemId(dataItemId.GetValue(coords)));
  }

  public int ConvertRecipeId(CItem_ContentFactory factory, int oldId)
  {
    // Any out-of-range or missing factory or recipe index is logged and mapped to recipe 0.
    if (factory.id < 0 || factory.id >= _itemsSavedRecipeConversion.Length
      || _itemsSavedRecipeConversion[factory.id] == null
      || oldId < 0 || oldId >= _itemsSavedRecipeConversion[factory.id].Count)
    {
      Debug.LogWarning("Warning, recipe badly loaded oldId=" + oldId + " factory=" + factory.codeName);
      return 0;
    }
    return _itemsSavedRecipeConversion[factory.id][oldId];
  }

  public void RefreshTexts()
  {
    // Slot 0 of GItems.items is skipped in every item loop of this class. RefreshTextsAdded runs
    // only after every item has had RefreshTexts, so the second pass sees all refreshed base
    // texts.
    for (int i = 1; i < GItems.items.Count; ++i)
    {
      GItems.items[i].RefreshTexts();
    }
    for (int i = 1; i < GItems.items.Count; ++i)
    {
      GItems.items[i].RefreshTextsAdded();
    }
  }

  public void OnChangeContent(CItem_Content item, int2 coords, EModification modification)
  {
    bool isDynamic = item != null && item.isDynamic;
    // Removal happens whatever the item is, so clearing a hex always drops it from the dynamic
    // list.
    if (modification == EModification.removed) GItems.itemsDynamicCoords.Remove(coords);
    else if (modification == EModification.added)
    {
      // Added entries are not checked for duplicates; Load removes duplicates with Distinct.
      if (isDynamic) GItems.itemsDynamicCoords.Add(coords);
    }
    else //Change
    {
      if (isDynamic)
      {
        // On a change, a dynamic item is added only if missing, and a non-dynamic one is removed.
        if (GItems.itemsDynamicCoords.IndexOf(coords) < 0) GItems.itemsDynamicCoords.Add(coords);
      }
      else GItems.itemsDynamicCoords.Remove(coords);
    }
  }

  /// <summary>
  /// Order matters: combined container models, then per-item Init and struct fill, then depot and
  /// ship container meshes, then InitLate, and only then the array goes to native code.
  /// </summary>
  public void Reset()
  {
    nbTreeO2counter = -1;
    foreach (CAssetModelsContainers model in GItems.containersModels)
      model.GenerateCombinedContainerUpTo4();

    // One struct per item; slot 0 stays default because the loop starts at 1.
    GItems.itemsDll = new CItemDll[GItems.items.Count];
    for (int i = 1; i < GItems.items.Count; ++i)
    {
      CItem item = GItems.items[i];
      CItem_Content itemContent = item as CItem_Content;
      item.Init();

      // Copies item fields into the native struct; each boolean becomes an int of 0 or 1.
      GItems.itemsDll[i].colorItem_gamma = item.colorItem;
      GItems.itemsDll[i].colorWorld_itemRate = item.colorWorld_itemRate;
      GItems.itemsDll[i].colorGroundSpecific_gamma = item.colorGroundSpecific;
      GItems.itemsDll[i].colorGroundSpecific_ratio = item.colorGroundSpecificRate;
      GItems.itemsDll[i].colorGroundSpecific2_gamma = item.colorGroundSpecific2;
      GItems.itemsDll[i].UVsSpecial = item.UVsSpecial;

      CItem_Way way = item as CItem_Way;
      GItems.itemsDll[i].wayTypes = way == null ? 0 : (uint)way.wayTypes;
      GItems.itemsDll[i].wayIsStop = (way is CItem_WayStop) ? 1 : 0;

      GItems.itemsDll[i].isItemContent = itemContent == null ? 0 : 1;
      CItem_GroundMineral mineral = item as CItem_GroundMineral;
      GItems.itemsDll[i].isItemMineral = mineral == null ? 0 : 1;
      GItems.itemsDll[i].mineral_QuantityMax = mineral == null ? 0 : mineral.quantityMax;
      GItems.itemsDll[i].mineral_colorGroundSpecific_MinRate = mineral == null ? 0f : mineral.colorWorld_itemRate_min;
      CItem_GroundMountain mountain = item as CItem_GroundMountain;
      GItems.itemsDll[i].isItemMountain = mountain == null ? 0 : 1;
      GItems.itemsDll[i].mountain_colorGroundSpecific_deltaSlope = mountain == null ? 0f : mountain.colorGroundSpecific_deltaSlope;
      GItems.itemsDll[i].isItemGrass = (item is CItem_GroundGrass) ? 1 : 0;

      GItems.itemsDll[i].damHeight = (itemContent == null) ? 0f : itemContent.damHeight;
      GItems.itemsDll[i].isDestructibleAuto = ((itemContent != null) && itemContent.isDestructibleAuto) ? 1 : 0;
      CItem_ContentDamPump pump = item as CItem_ContentDamPump;
      // -1 marks items that are not pumps.
      GItems.itemsDll[i].damPumpSpeed = (pump != null) ? pump.pumpSpeed : -1f;
      GItems.itemsDll[i].isNei7Hex = (item is CItem_ContentNei) ? 1 : 0;
    }
    for (int i = 0; i < GItems.containersModels.Count; ++i)
    {
      GItems.containersModels[i].GenerateDepotContainerMeshes();
      GItems.containersModels[i].GenerateContainerShipContainerMeshes();
    }
    for(int i = 1; i < GItems.items.Count; ++i)
      GItems.items[i].InitLate();

    // Called last, once every entry of itemsDll is filled.
    SDll.Dll_InitGItemsCPP(SDll.GetPtr(GItems.itemsDll));
  }


  public void Update()
  {
    SDebug.FPS_Start("- SItems.Update() checkStacksCorruptions");
    // Every 0.3 simulation units the stacks are checked; every 6 real seconds each item's
    // containersDumpDestroyed drops by 1, floored at 0.
    if (SMisc.CheckSimuUnitsTime(0.3f)) CheckStacksCorruption03s();
    if (SMisc.CheckRealTime(6f)) for (int i = 1; i < GItems.items.Count; ++i)
        GItems.items[i].containersDumpDestroyed = Mathf.Max(GItems.items[i].containersDumpDestroyed - 1, 0);
    SDebug.FPS_End();
  }

  public void Update01s_DynamicItems()
  {
    SDebug.FPS_Start("- SItems.Update01s_DynamicItems()");
    int nbItemsDynamic = GItems.itemsDynamicCoordsShuffled.Count;
    float deltaTime = 0.1f;
    bool isLoop = SMisc.CheckSimuUnitsTime(deltaTime);
    if (nbItemsDynamic != 0)
    {
      // End of the current 0.1 window, e.g. simuUnitsTime 2.34 gives (23 + 1) * 0.1 = 2.4.
      double totalTime = (((int)(GMain.simuUnitsTime / deltaTime)) + 1) * deltaTime;
      // This frame's share of the time left in the window, e.g. a 0.02 frame with 0.06 left gives
      // 0.02 / 0.08 = 0.25, so the cursor moves a quarter of the way to the end.
      double simuRatio = GMain.simuUnitsDeltaTime / (totalTime + GMain.simuUnitsDeltaTime - GMain.simuUnitsTime);
      // On the loop frame the rest of the list is processed so each pass finishes.
      int target = isLoop ? nbItemsDynamic : (int)Mathf.Lerp(itDynamicUpdate, nbItemsDynamic, (float)Math.Clamp(simuRatio, 0, 1));
      while (itDynamicUpdate < target)
      {
        int2 coords = GItems.itemsDynamicCoordsShuffled[itDynamicUpdate];
        CItem_Content content = SWorld.Inst.GetContent(coords);
        // The list is a snapshot from the last loop, so the content may be gone; null is skipped.
        if (content != null) content.Update01s(coords);

        itDynamicUpdate++;
      }
    }
    // Each loop takes a fresh shuffled snapshot, resets the cursor, shifts the planet-time stamps
    // and updates every city once.
    if (isLoop)
    {
      GItems.dynamicUpdatesCount++;
      GItems.itemsDynamicCoordsShuffled.Clear();
      GItems.itemsDynamicCoordsShuffled.AddRange(GItems.itemsDynamicCoords);
      SMisc.Shuffle(GItems.itemsDynamicCoordsShuffled);
      itDynamicUpdate = 0;
      GItems.simuPlanetTime_LastUpdate01s = GItems.simuPlanetTime_CurrentUpdate01s;
      GItems.simuPlanetTime_CurrentUpdate01s = GMain.simuPlanetTime;
      // A jump of more than 1 in planet time sets last equal to current, so no elapsed time is
      // seen.
      if (Math.Abs(GItems.simuPlanetTime_LastUpdate01s - GItems.simuPlanetTime_CurrentUpdate01s) > 1)
      {
        GItems.simuPlanetTime_LastUpdate01s = GItems.simuPlanetTime_CurrentUpdate01s;
      }

      { //Cities
        for (int i = 0; i < GGame.cities.Count; ++i)
        {
          GGame.cities[i].Update01s();
        }
      }
    }
    SDebug.FPS_End();
  }

  public void Update10s_Planet()
  {
    SDebug.FPS_Start("- SItems.Update10s_Planet()");
    // Returns a start index and a count of hexes for this frame; indices wrap modulo nbHexes and
    // go through indexesRandom, so hexes are visited in shuffled order.
    var iit = SMisc.GetSimuLoopIndexes(GMain.simuPlanetTime_LastFrame, GMain.simuPlanetTime, 10f, GWorld.nbHexes);
    int begin = iit.Item1;
    int nb = iit.Item2;
    for (int i = 0; i < nb; ++i)
    {
      int it = (begin + i) % GWorld.nbHexes;
      int2 coords = SMisc.IntToCoord(GHexes.indexesRandom[it]);
      int contentId = GHexes.contentId[coords.x, coords.y];
      // Content id 0 means the hex is empty.
      if (contentId != 0)
      {
        CItem_Content content = GItems.items[contentId] as CItem_Content;
        if(content == null)
          Debug.Log("- Try to update10s not a content: " + GItems.items[contentId] + " at coords " + coords);
        else
          content.Update10s_Planet(coords, 10f);
      }
    }
    SDebug.FPS_End();
  }

  public void Update30s_Planet()
  {
    SDebug.FPS_Start("- SItems.Update30s_Planet()");
    var iit = SMisc.GetSimuLoopIndexes(GMain.simuPlanetTime_LastFrame, GMain.simuPlanetTime, 30f, GWorld.nbHexes);
    int begin = iit.Item1;
    int nb = iit.Item2;
    for (int i = 0; i < nb; ++i)
    {
      int it = (begin + i) % GWorld.nbHexes;
      int2 coords = SMisc.IntToCoord(GHexes.indexesRandom[it]);
      Increase02Counter(coords);

      // When the sweep wraps to index 0, the finished tally is published if counting was on and
      // then restarted at 0; after Reset sets -1, the first wrap only starts counting.
      if (it == 0)
      {
        if (nbTreeO2counter >= 0f)
          GPlanet.o2_NbTrees = nbTreeO2counter;
        DebugEndO2Count();
        nbTreeO2counter = 0;
      }

      // Only grass grounds take part in the 30-unit update.
      CItem_GroundGrass grass = SWorld.Inst.GetGround(coords) as CItem_GroundGrass;
      if (grass != null) grass.Update30s_Planet(coords, 30f);
    }
    SDebug.FPS_End();
  }

  public void Save(CBinaryWriter w)
  {
    // Layout: item count, code names, per-item recipe hashes, dynamic coords with optional stacks,
    // then per-item counters; Load reads in the same order.
    w.Write(GItems.items.Count);
    for (int i = 1; i < GItems.items.Count; ++i)
      w.Write(GItems.items[i].codeName);

    for (int i = 1; i < GItems.items.Count; ++i)
    {
      CItem_ContentFactory factory = GItems.items[i] as CItem_ContentFactory;
      // Non-factories write a 0 recipe count, so Load reads one count per saved item.
      w.Write(factory == null ? 0 : factory.recipes.Length);
      if (factory != null)
      {
        foreach (CRecipe recipe in factory.recipes)
          w.Write(recipe.GetRecipeHash());
      }
    }

    w.Write(GItems.itemsDynamicCoords);
    for (int i = 0; i < GItems.itemsDynamicCoords.Count; ++i)
    {
      int2 coords = GItems.itemsDynamicCoords[i];
      CStacks stacks = GHexes.stacks[coords.x, coords.y];
      CItem_ContentStock data = SWorld.Inst.GetContent(coords) as CItem_ContentStock;
      // A mismatch is logged, and stacks are written only when both stacks and stock content
      // exist.
      if ((stacks != null) != (data != null))
        Debug.LogError("Error saving stacks at coords " + coords + " item=" + data + " stacks=" + stacks);
      bool isWithStacks = (stacks != null) && (data != null);
      w.Write(isWithStacks);
      if (isWithStacks)
        stacks.Save(w);
    }

    for (int i = 1; i < GItems.items.Count; ++i)
    {
      w.Write(GItems.items[i].nbOwned);
      w.Write(GItems.items[i].nbOwnedMax);
      w.Write(GItems.items[i].isFavorite);
      w.Write(GItems.items[i].nbProduced);
    }
  }

  public void Load(CBinaryReader r)
  {
    int nbItemsWhenSaved = r.Readint();
    _itemsSavedIdConversion = new int[nbItemsWhenSaved];
    for (int i = 1; i < nbItemsWhenSaved; ++i)
    {
      string oldCodeName = r.ReadString();
      // FindIndex gives -1 when no current item has the name.
      int it = GItems.items.FindIndex(x => x != null && x.codeName == oldCodeName);
      // Unmatched names fall back to their own index if it is still in range; a match at index 0
      // also falls back.
      if (it <= 0 && i < GItems.items.Count) it = i;
      _itemsSavedIdConversion[i] = it;
      if (_itemsSavedIdConversion[i] != i)
      {
        Debug.Log(SDebug.Tabs + "\t<color=lightblue>- Convert item " + i + " to " + it
          + "\t (savedName=" + oldCodeName + "\t itemName=" + ((it > 0 && it < GItems.items.Count) ? GItems.items[it].codeName : "") + ")</color>");
      }
    }

    // Sized by the current item count because it is indexed by converted ids.
    _itemsSavedRecipeConversion = new List<int>[GItems.items.Count];
    for (int oldId = 1; oldId < nbItemsWhenSaved; ++oldId)
    {
      // Counts and hashes are read even for items that no longer exist, so the stream stays
      // aligned.
      int nbR = r.Readint();
      if (nbR != 0)
      {
        int id = ConvertItemId(oldId);
        CItem_ContentFactory factory = id > 0 ? GItems.items[id] as CItem_ContentFactory : null;
        if (id > 0 && factory != null) _itemsSavedRecipeConversion[id] = new List<int>();
        for (int j = 0; j < nbR; ++j)
        {
          string oldRecipeHash = r.ReadString();
          if (id > 0 && factory != null)
          {
            int it = Array.FindIndex(factory.recipes, x => x.GetRecipeHash() == oldRecipeHash);
            // A hash not found keeps the saved index j.
            _itemsSavedRecipeConversion[id].Add(it >= 0 ? it : j);
            if (_itemsSavedRecipeConversion[id][j] != j)
            {
              Debug.Log(SDebug.Tabs + "\t<color=lightblue>- Convert recipe of item " + factory.codeName + " from " + j + " to " + it
                + "\t( savedHash=" + oldRecipeHash + "\t newHash=" + factory.recipes[it].GetRecipeHash() + ")</color>");
            }
          }
        }
      }
    }

    // Counting is switched on for the full scan below, published, then switched off again with -1.
    nbTreeO2counter = 0;
    DebugResetO2Count();
    {
      bool isCorruptedSaveItem = false;
      for (int x = 0; x < GWorld.size.x; ++x) for (int y = GWorld.rowsMin[x]; y <= GWorld.rowsMax[x]; ++y)
        {
          var coords = new int2(x, y);
          int groundId = ConvertItemId(GHexes.groundId[x, y]);
          int contentId = ConvertItemId(GHexes.contentId[x, y]);
          // Any negative converted id marks the save as corrupted, and that hex is cleared to 0.
          isCorruptedSaveItem |= groundId < 0 || contentId < 0;
          GHexes.groundId[x, y] = (byte)(groundId > 0 ? groundId : 0);
          GHexes.contentId[x, y] = (byte)(contentId > 0 ? contentId : 0);
          if (contentId > 0)
            SWorld.Inst.GetContent(coords)?.ConvertItemsIdAtLoad(coords);
          Increase02Counter(coords);
        }
      GPlanet.o2_NbTrees = nbTreeO2counter;
      DebugEndO2Count();
      nbTreeO2counter = -1;

      GItems.itemsDynamicCoords = r.ReadListint();
      for (int i = 0; i < GItems.itemsDynamicCoords.Count; ++i)
      {
        int2 coords = GItems.itemsDynamicCoords[i];
        if (SWorld.Inst.GetContent(coords) == null) Debug.LogError("Trying to load a dynamic item null at " + coords);
        CItem_ContentStock data = SWorld.Inst.GetContent(coords) as CItem_ContentStock;
        // Saves without the SAVE_STACK_FIX tag hold no flag; stacks are then assumed present
        // exactly when the content is a stock.
        bool isWithStacks = SLoad.Inst.HasLoadedFileTag(SSaveUtils.Tags.SAVE_STACK_FIX) ? r.ReadBoolean() : (data != null);
        if (isWithStacks)
        {
          CStacks stacks = GHexes.stacks[coords.x, coords.y] = new CStacks(data);
          // The stacks are set up from the content before their saved data is read, then refreshed
          // again with the loaded contents.
          data.RefreshStacksInfos(coords, stacks);
          stacks.Load(r);
          data.RefreshStacksInfos(coords, stacks);
        }
        SWorld.Inst.GetContent(coords)?.OnLoadDynamic(coords);
      }
      // Entries without content are dropped first, then duplicates are removed.
      GItems.itemsDynamicCoords.RemoveAll(x => SWorld.Inst.GetContent(x) == null); //Security, in theory should never happen

      int nbDynamicTest = GItems.itemsDynamicCoords.Count;
      GItems.itemsDynamicCoords = GItems.itemsDynamicCoords.Distinct().ToList(); //Remove duplicates
      if (GItems.itemsDynamicCoords.Count != nbDynamicTest) Debug.LogWarning("Duplicates removed from itemsDynamicCoords (" + (nbDynamicTest - GItems.itemsDynamicCoords.Count) + ")");

      // All four fields are read for every saved item, even for ones that map to no current item,
      // to keep the stream aligned.
      for (int oldId = 1; oldId < nbItemsWhenSaved; ++oldId)
      {
        int id = ConvertItemId(oldId);
        int nbOwned = r.Readint();
        int nbOwnedMax = r.Readint();
        bool isFavorite = r.ReadBoolean();
        var nbProduced = SLoad.Inst.HasLoadedFileTag(SSaveUtils.Tags.NB_PRODUCED) ? r.Readint() : 0;
        if (id > 0)
        {
          GItems.items[id].nbOwned = nbOwned;
          GItems.items[id].nbOwnedMax = nbOwnedMax;
          GItems.items[id].isFavorite = isFavorite;
          GItems.items[id].nbProduced = nbProduced;
          GItems.items[id].containersDumpDestroyed = 0;
        }
      }

      if (isCorruptedSaveItem)
      {
        // The callback, used for the quit choice, leaves the game and returns to the home scene.
        SSceneUIOverlay.Inst.popup.Show(SLoc.Get("MODS_DELETE_CORRUPTED_ITEM"), "QUIT", "CONTINUE_simple", () =>
                {
                  SLoad.Inst.QuitGameAndUI();
                  SSceneHome.Inst.Activate();
                });
      }
    }
    var terrainLevelOwned = Mathf.Max(0, GItems.itemTerrainLevel.nbOwned);
    var terrainSmoothOwned = Mathf.Max(0, GItems.itemTerrainSmooth.nbOwned);
    if (terrainLevelOwned > 0 || terrainSmoothOwned > 0)
    {
      // Each leveling or smoothing item becomes two dynamite, e.g. 3 and 1 give 8; both old counts
      // are then zeroed.
      var terrainNewOwned = 2 * terrainLevelOwned + 2 * terrainSmoothOwned;
      GItems.itemTerrainLevel.nbOwned = 0;
      GItems.itemTerrainLevel.nbOwnedMax = 0;
      GItems.itemTerrainSmooth.nbOwned = 0;
      GItems.itemTerrainSmooth.nbOwnedMax = 0;
      GItems.itemDynamite.nbOwned += terrainNewOwned;

      var logStr = string.Format("{0} {1} and {2} {3} have been converted into {4} {5} (to be used by the new Terrain Tool)", terrainLevelOwned, GItems.itemTerrainLevel.localizedName, terrainSmoothOwned, GItems.itemTerrainSmooth.localizedName, terrainNewOwned, GItems.itemDynamite.localizedName);
      SSceneUIOverlay.Inst.ShowMessage(logStr, SSceneUIOverlay.MessageType.Normal, 10);
      Debug.LogWarning(logStr);
    }
    // Set on every load, the same -1 that SetInitialItems gives each item.
    GItems.itemPileOfDirt.nbOwnedMax = -1;
  }

  /// <summary>
  /// Pours each stack into matching depots or dumps within range 3. Any remainder goes onto the
  /// first empty hex as one new dump holding all the stacks, which is recorded with the source
  /// content id.
  /// </summary>
  public void DumpContainersAround(int2 coords, CItem_ContentStock contentFrom)
  {
    var neis = SWorld.Inst.GetNeighborsCoordsRange(coords, 3);
    var stacksFrom = contentFrom.GetStacks(coords);
    for (int i = 0; i < stacksFrom.stacks.Length; i++)
      stacksFrom.stacks[i].nb = DumpContainersIntoNeis(neis, stacksFrom.stacks[i].item, stacksFrom.stacks[i].nb);
    var hasStocksRemains = Array.FindIndex(stacksFrom.stacks, x => x.nb > 0) >= 0;
    if (hasStocksRemains)
    {
      int2 dumpCoord = neis.Find(x => SWorld.Inst.GetContent(x) == null);
      // Find returns default(int2) when no hex is free, so (0,0) is read as not found.
      if (dumpCoord == default) return; //Can't dump containers, no place
      GHexes.contentData[dumpCoord.x, dumpCoord.y] = 0;
      GHexes.contentId[dumpCoord.x, dumpCoord.y] = GItems.itemDump.id;
      GItems.itemDump.dataOldContentStock.SetValue(dumpCoord, (int)contentFrom.id);
      var stacksDump = GHexes.stacks[dumpCoord.x, dumpCoord.y] = new CStacks(contentFrom);
      for (int i = 0; i < stacksFrom.stacks.Length; i++)
        stacksDump.stacks[i].SetItem(stacksFrom.stacks[i].item, stacksFrom.stacks[i].nb);
      OnChangeContent(GItems.itemDump, dumpCoord, EModification.added);
      SViewArea.Inst.OnChangeHex(dumpCoord, SViewArea.FlagsUpdate.Containers);
    }
  }
  /// <summary>
  /// After topping up matching depots and dumps, the remainder is spread over empty hexes in dumps
  /// of up to 40 each, e.g. 95 gives 40, 40 and 15; whatever is left when free hexes run out is not
  /// placed.
  /// </summary>
  public void DumpContainersAround(int2 coords, CItem containerItem, int amount)
  {
    var neis = SWorld.Inst.GetNeighborsCoordsRange(coords, 3);
    amount = DumpContainersIntoNeis(neis, containerItem, amount);
    for (int i = 0; i < neis.Count && amount > 0; ++i)
    {
      int2 c = neis[i];
      if (SWorld.Inst.GetContent(c) != null) continue;
      GHexes.contentData[c.x, c.y] = 0;
      GHexes.contentId[c.x, c.y] = GItems.itemDump.id;
      var stacksDump = GHexes.stacks[c.x, c.y] = new CStacks(GItems.itemDump);
      stacksDump.stacks[0].SetItem(containerItem, Mathf.Min(amount, 40));
      amount = Mathf.Max(0, amount - 40);
      OnChangeContent(GItems.itemDump, c, EModification.added);
      SViewArea.Inst.OnChangeHex(c, SViewArea.FlagsUpdate.Containers);
    }
  }

  /// <summary>
  /// Only the first stack of a depot or dump is compared; AddIFP adds what fits and the measured
  /// gain is subtracted. Returns the amount still unplaced.
  /// </summary>
  private int DumpContainersIntoNeis(List<int2> neis, CItem containerItem, int amount)
  {
    for (int i = 0; i < neis.Count && amount > 0; ++i)
    {
      int2 c = neis[i];
      CItem_ContentStock content = SWorld.Inst.GetContent(c) as CItem_ContentStock;
      if ((content is CItem_ContentDepot || content is CItem_ContentDump))
      {
        var stacks = content.GetStacks(c);
        if (stacks.stacks[0].item == containerItem)
        {
          int OldNb = stacks.stacks[0].nb;
          stacks.stacks[0].AddIFP(amount);
          amount -= (stacks.stacks[0].nb - OldNb);
          SViewArea.Inst.OnChangeHex(c, SViewArea.FlagsUpdate.Containers);
        }
      }
    }
    return amount;
  }

  /// <summary>
  /// Clears the dynamic list and every item's counters, then reads initialItems as flat [item,
  /// number] pairs; a bad pair is logged but still processed.
  /// </summary>
  public void SetInitialItems()
  {
    GItems.itemsDynamicCoords.Clear();
    for (int i = 1; i < GItems.items.Count; ++i)
    {
      GItems.items[i].nbOwned = 0;
      GItems.items[i].nbOwnedMax = -1;
      GItems.items[i].nbProduced = 0;
    }
    for (int i = 0; i < GItems.initialItems.Length; i += 2)
    {
      if (!(GItems.initialItems[i] is CItem) || !SMisc.IsNumber(GItems.initialItems[i + 1]))
        Debug.LogError("Wrong format for GItems.initialItems pair [" + GItems.initialItems[i]
          + "(" + GItems.initialItems[i].GetType() + "), " + GItems.initialItems[i + 1]
          + "(" + GItems.initialItems[i + 1].GetType() + ")], must be [item, int] ");
      CItem item = GItems.initialItems[i] as CItem;
      int nb = Convert.ToInt32(GItems.initialItems[i + 1]);
      item.nbOwned = nb;
    }
  }

  private enum ModificationType { added, removed, changed }

  /// <summary>
  /// Checks drone containers, vehicles on lines from index 1, and the stacks of each dynamic hex; a
  /// vehicle is checked against its line's first stop.
  /// </summary>
  private void CheckStacksCorruption03s()
  {
    for (int i = 0; i < GDrones.drones.Count; ++i)
      GDrones.drones[i].CheckCorruption_ReportDroneContainers();
    for (int i = 1; i < GWays.lines.Count; ++i)
      for (int j = 0; j < GWays.lines[i].vehicles.Count; ++j)
      {
        CVehicle vehicle = GWays.lines[i].vehicles[j];
        vehicle.stacks.CheckCorruption(vehicle.line.stops[0].coords, vehicle, true);
      }
    for (int i = 0; i < GItems.itemsDynamicCoords.Count; ++i)
    {
      int2 coords = GItems.itemsDynamicCoords[i];
      GHexes.stacks[coords.x, coords.y]?.CheckCorruption(coords, null, true);
    }
  }

  private void Increase02Counter(int2 coords)
  {
    if (nbTreeO2counter < 0) return;
    // Living, visible forests add their own value; otherwise a grass ground adds the grass value.
    if (GHexes.contentId[coords.x, coords.y] != 0 && SWorld.Inst.GetContent(coords) is CItem_ContentForest content
      && content.IsAliveAndVisible(coords))
    {
      nbTreeO2counter += content.nbTreeO2;
    }
    else if (GHexes.groundId[coords.x, coords.y] == GItems.itemGrass.id)
      nbTreeO2counter += GItems.itemGrass.nbTreeO2;
  }
  private void DebugResetO2Count()
  {

  }
  private void DebugEndO2Count()
  {

  }
}
