/*
 * Base item type exposed to Lua scripts, holding item data plus default behavior that subclasses
 * change through virtual hooks. Colors are layered: the natural ground color comes from an
 * altitude gradient blended toward sand and ice, GetColorGroundMesh mixes in an item-specific
 * ground color, and GetColorWorld then mixes in colorItem. Init must run before use: it sets
 * className, supplies a default icon and localized texts, and builds hidden container model
 * instances. Build by default calls BuildFinalize, which lowers the owned count, refreshes the
 * affected hex views and can play build effects.
 */
using System;
using System.Collections.Generic;


using MoonSharp.Interpreter;


using UnityEngine;
using static UnityEngine.Object;
using Debug = UnityEngine.Debug;

[MoonSharpUserData]
public class CItem : CLuaEntity
{
    #region Lua
    public CItemUIGroup uiGroup = null;
    public CAssetSprite icon = null;
    public string locIdOverride = null;

    public bool hiddenInItemBar = false;
    [MoonSharpHidden] public bool isSelectable = false;
    public bool isFloatable = false;

    /// <summary>
    /// Init logs a warning when this is left at default(Color).
    /// </summary>
    public Color colorItem; // 1 dot color, 1 pixel color...
    public Color colorGroundSpecific;
    /// <summary>
    /// Blend weight toward colorGroundSpecific in GetColorGroundMesh: 0 keeps the natural ground
    /// color, and exactly 1 skips the natural computation and uses colorGroundSpecific outright.
    /// </summary>
    public float colorGroundSpecificRate = 0;
    public Color colorGroundSpecific2;
    public int UVsSpecial = 0; // 0 none, 1 hexCrop

    public bool showBuildingPreview = true;
    public bool historyIgnore = false;
    public bool isMultiSelectable = true;
    /// <summary>
    /// Lerp weight toward colorItem in GetColorWorld and TransformColorWorld_ByItem; with the
    /// default 0.5, a ground of (0,0,0,1) and an item of (1,1,1,1) give (0.5,0.5,0.5,1).
    /// </summary>
    public float colorWorld_itemRate = 0.5f;
    public float forcedOrientation = -1f;

    public CAssetModels models;
    public CAssetModels modelsAlt;
    public CAssetModels modelsAlt2;
    public CAssetModel modelPreview;
    public CAssetModel modelGlobal;
    public int[] previewAltitudeNeighboorsToCheck; // neighbors shifts to check for old model clear, altitude flattening (w, sw, se, e, ne, nw) directions

    public CAssetModelsContainers containersModels;
    public int containersDumpDestroyed;
    /// <summary>
    /// Filled in Init in the same order as containersModels.models, so index i of this list and of
    /// containersContentMeshes refer to the same source model.
    /// </summary>
    public List<Mesh> containersMeshes = new List<Mesh>();
    public List<Mesh> containersContentMeshes = new List<Mesh>();
    /// <summary>
    /// Created only in Init when containersModels is set; one hidden, inactive instance per
    /// container model.
    /// </summary>
    public List<GameObject> containersModelsGenerated;

    public Material containerContentMat;

    public bool isFavorite = false;
    /// <summary>
    /// BuildFinalize lowers this by one on each build, clamped so it never goes below zero.
    /// </summary>
    public int nbOwned = 0;
    public int nbOwnedMax = -1;
    public int nbProduced = 0;
    public bool isFree = false;
    #endregion
    #region C#

    /// <summary>
    /// Set in Init from ToString(), so it stays null until Init has run.
    /// </summary>
    public string className { get; private set; }

    public string localizedName;
    public string localizedDesc;
    public string localizedTooltip;
    public bool localisationUnused = false;
    public CAssetSound soundOnSelect;
    public CAssetSound soundOnBuild;

    public virtual void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
    }

    protected virtual void TransformColorWorld_ByItem(int2 coords, ref Color colorWorld)    // affects 3D colors (both for meshes & models)
    {
        // Same blend as GetColorWorld, applied in place to a color the caller already computed.
        colorWorld = Color.Lerp(colorWorld, colorItem, colorWorld_itemRate);
    }

    public Color GetColorGroundNatural(int2 coords)
    {
        // First step: the altitude at coords picks a color along the GView altitude gradient.
        Color colGroundData = SMisc.ColorLerpMultiple_Gamma(GView.colorsGroundAltitudes, GView.colorsGround, GHexes.altitude[coords.x, coords.y]);
        Color colorSand = GView.colorSand.ColorGamma;
        // Sand weight is colorSand.a times the water proximity divided by 5, clamped to [0,1];
        // e.g. proximity 2 with sand alpha 1 gives 0.4, and any proximity of 5 or more gives the
        // full alpha.
        Color colorSandMerge = Color.Lerp(colGroundData, colorSand, colorSand.a * Mathf.Clamp01(GHexes.GetWaterProximity(coords) / 5f));
        Color colorIce = GView.colorIce.ColorGamma;
        // Color.Lerp clamps its weight, so ice values outside [0,1] act as 0 or 1.
        return Color.Lerp(colorSandMerge, colorIce, SSingleton<SWorld>.Inst.GetIceValue(coords));
    }

    public Color GetColorGroundNatural_NoSandNoIce(int2 coords)
    {
        // Only the altitude gradient step of GetColorGroundNatural.
        return SMisc.ColorLerpMultiple_Gamma(GView.colorsGroundAltitudes, GView.colorsGround, GHexes.altitude[coords.x, coords.y]);
    }

    public virtual Color GetColorGroundMesh(int2 coords)    // affects 3D ground meshes (including underwater), NOT affected by transparent items meshes
    {
        Color colorGround;
        
        // Exact equality with 1 short-circuits; any other rate goes through Lerp, which clamps it
        // to [0,1].
        if (colorGroundSpecificRate == 1)
        {
            colorGround = colorGroundSpecific;
        }
        else
        {
            colorGround = GetColorGroundNatural(coords);
            colorGround = Color.Lerp(colorGround, colorGroundSpecific, colorGroundSpecificRate);
        }

        return colorGround;
    }

    public virtual Color GetColorWorld(int2 coords) // affects 3D colors (both for meshes & models), NOT affected by items colorGroundSpecific (which are seen from UI for example, cranes, shovels)
    {
        // Built on GetColorGroundMesh, so subclasses that override that method also shift this
        // world color.
        return Color.Lerp(GetColorGroundMesh(coords), colorItem, colorWorld_itemRate);
    }

    public virtual CCursor GetBuildCursor()
    {
        // The animated build cursor is shown only while the action input is held.
        return GInputs.action.IsKey() ? GMouse.cursorBuildAnim : GMouse.cursorBuild;
    }

    public virtual CCursor GetCursorSelected()
    {
        return GMouse.cursorDefault;
    }

    public virtual bool IsSelectable(int2 coords)
    {
        return isSelectable;
    }

    public virtual void OnSelectItemInItemBar()
    {
    }

    public virtual void OnUnselectItemInItemBar()
    {
    }

    public virtual void OnUnselectItem(int2 coords)
    {
    }

    public virtual void OnSelectItem(int2 coords)
    {
    }

    public virtual bool TryCancel()
    {
        return false;
    }

    /// <summary>
    /// Early exits in order: dev mode or no current level, creative mode with a group flagged for
    /// creative, minerals when requested. Otherwise it scans the levels and returns true when this
    /// item is in any scanned level's unlockItems.
    /// </summary>
    public bool IsItemUnlocked(bool skipLevelCheck = false, bool includeMinerals = false)
    {
        if (GGame.debugDevMode || GGame.level == null)
            return true;

        // A null uiGroup counts as not shown in creative mode.
        if (GCreativeMode.creativeOn && (uiGroup?.showInItemBar_IfCreative ?? false))
            return true;

        if (includeMinerals && this is CItem_GroundMineral)
            return true;

        // During a level preview the next level counts too; e.g. at level 3, levels numbered up to
        // 4 are scanned.
        bool includeNextLevel = SSceneSingleton<SSceneLevels>.Inst.Active && SSceneSingleton<SSceneLevels>.Inst.IsLevelPreview();
        for (int i = 0; i < GGame.levels.Count; i++)
        {
            CLevel level = GGame.levels[i];
            // With skipLevelCheck or everything unlocked, every level is scanned regardless of
            // number or demo limits.
            if (!skipLevelCheck && !GGame.AllUnlocked)
            {
                if (level.levelNumber > GGame.level.levelNumber + (includeNextLevel ? 1 : 0))
                    continue;

                // Demo builds never scan levels numbered above 4.
                if (GGame.isDemo && level.levelNumber > 4)
                    continue;
            }

            for (int j = 0; j < level.unlockItems.Count; j++)
            {
                if (level.unlockItems[j] == this)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Container setup only runs when containersModels is set; the mesh lists are appended to, not
    /// cleared.
    /// </summary>
    public virtual void Init()
    {
        if (colorItem == default(Color))
            Debug.LogWarning("- Item " + codeName + " doesn't have any 'colorItem' value");

        className = ToString();

        if (icon == null)
            icon = new CAssetSprite() { fileName = GItems.defaultIconsFilename, spriteName = codeName };

        RefreshTexts();

        // Containers
        if (containersModels != null)
        {
            containersModelsGenerated = new List<GameObject>();

            // A per-item copy of the shared content material, tinted with colorItem, so the tint
            // does not reach other items.
            containerContentMat = new Material(GItems.containerContentMaterial.Asset);
            containerContentMat.color = colorItem;

            for (int i = 0; i < containersModels.models.Count; i++)
            {
                // Generate container models with items colors
                GameObject model = containersModels.GetAt(i);
                GameObject containerStructure = containersModels.GetContainerStructureModel(model);

                // Meshes are taken from the source model, not from the instance created below.
                containersMeshes.Add(containerStructure.GetComponent<MeshFilter>().sharedMesh);
                containersContentMeshes.Add(containersModels.GetContainerContentModel(model).GetComponent<MeshFilter>().sharedMesh);

                GameObject modelInstanciated = Instantiate(model);
                modelInstanciated.hideFlags = HideFlags.HideInHierarchy; // Prevent appear in play mode
                // Inactive, so the instance is not rendered until something activates it.
                modelInstanciated.SetActive(false);
                containersModels.GetContainerStructureModel(modelInstanciated).GetComponent<MeshRenderer>().material = GItems.containerStructureMaterial.Asset;
                containersModels.GetContainerContentModel(modelInstanciated).GetComponent<MeshRenderer>().material = containerContentMat;
                containersModelsGenerated.Add(modelInstanciated);
            }
        }
    }

    public virtual void InitLate()
    {
    }

    public virtual void InitGlobal(int2 coords, GameObject model)
    {
    }

    public virtual bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int indexInSelection = 0)
    {
        return false;
    }

    public virtual void RefreshTexts()
    {
        // locIdOverride, when set, replaces codeName as the key suffix for both name and
        // description.
        string textId = locIdOverride != null ? locIdOverride : codeName;
        localizedName = SLoc.GetOrNull("ITEM_NAME_" + textId);
        if (localizedName != null)
        {
            localizedName = localizedName.ToUpper();
        }
        else
        {
            // Fallback name built from the key; e.g. "iron_mine" becomes "IRON MINE".
            localizedName = textId.ToUpper().Replace("_", " ");
            // No warning for items in debug groups or flagged with localisationUnused.
            if (uiGroup == null || !uiGroup.isDebug)
            {
                if (!localisationUnused)
                    Debug.LogWarning("- Localization missing for item " + codeName + (locIdOverride != null ? " (locIdOverride=" + locIdOverride + ")" : "") + " (group=" + uiGroup?.codeName + ")");
            }
        }

        localizedDesc = SLoc.Get("ITEM_DESC_" + textId);
        // The tooltip starts as a copy of the description.
        localizedTooltip = localizedDesc;
    }

    public virtual void RefreshTextsAdded()
    {
    }

    /// <summary>
    /// Default build only finalizes; overrides can skip BuildFinalize entirely.
    /// </summary>
    public virtual void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        BuildFinalize(coords, fx);
    }

    public void SpawnFX(int2 coords)
    {
        (soundOnBuild ?? uiGroup?.soundOnBuild ?? GAudio.build).Play(int2.negative);
        // Effects spawn only when the option is on and the camera is at Close zoom or closer.
        if ((SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Close) && GOptions.itemsFx.value))
        {
            CTransform hexTransform = SSingleton<SWorld>.Inst.GetHexTransform(coords);
            Instantiate(SScene3D.Inst.fxBuildItem, hexTransform.pos, hexTransform.rot, GScene3D.fxParentGO);
        }
    }

    public void SpawnDestroyFX(int2 coords)
    {
        // Destruction always uses the generic sound, with no per-item or per-group override.
        GAudio.destroy.Play(int2.negative);
        if ((SSingleton<SCamera>.Inst.IsZoom_EqualOrCloser(GCamera.Zoom.Close) && GOptions.itemsFx.value))
        {
            CTransform hexTransform = SSingleton<SWorld>.Inst.GetHexTransform(coords);
            Instantiate(SScene3D.Inst.fxDestroyItem, hexTransform.pos, hexTransform.rot, GScene3D.fxParentGO);
        }
    }


    protected void BuildFinalize(int2 coords, bool fx = true)
    {
        nbOwned = Mathf.Max(0, nbOwned - 1);

        SViewArea.FlagsUpdate flags = SViewArea.FlagsUpdate.ContentChanged | SViewArea.FlagsUpdate.CoveredRedoMinerals | SViewArea.FlagsUpdate.RedoMinerals | SViewArea.FlagsUpdate.Neighbors;
        // Neighbors is always set just above, so the XOR clears it: city content, including its
        // subclasses, skips the neighbor update.
        if (this is CItem_ContentCity)
            flags ^= SViewArea.FlagsUpdate.Neighbors;

        SSingleton<SViewArea>.Inst.OnChangeHex(coords, flags);
        SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords);              // 1 neighbor (to visually disable coastAbove, and minerals)
        SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxBuildings(coords);         // 7 neighbors

        if (fx)
            SpawnFX(coords);
    }

    /// <summary>
    /// The color is valid, invalid, or the shift-needed color when invalid but validWithShift. The
    /// last validity is also stored for other code to read. The preview follows the item parameter,
    /// not this instance.
    /// </summary>
    public virtual void GenerateItemBuildingMesh(int2 coords, bool isValid, CItem item, bool validWithShift = false, int index = 0)
    {
        CColor color = isValid ? GColors.colorOK_Alpha : GColors.colorInvalid_Alpha;
        GScene3D.isLastBuildValid = isValid;
        if (!isValid && validWithShift)
            color = GColors.colorNeedShift_Alpha;

        int neighboorsToSkipForPlainHexGeneration = 0;
        {
            // 1 for content items with is7Hex, otherwise 0.
            CItem_Content item2 = item as CItem_Content;
            if (item2 != null)
                neighboorsToSkipForPlainHexGeneration = item2.is7Hex ? 1 : 0;
        }

        // Without a building preview only a plain colored hex is drawn.
        if (!item.showBuildingPreview)
            SScene3D.Inst.uiHex_ItemBuilding.GenerateHexPlain(coords, color, neighboorsToSkipForPlainHexGeneration, index);

        if (item.showBuildingPreview)
        {
            SScene3D.Inst.uiTransparentBuilding.Generate(coords, color, item, index);
            // With a preview, items that skip neighbors also get a plain colored hex under the
            // transparent model.
            if (neighboorsToSkipForPlainHexGeneration > 0) // Generate plain color
                SScene3D.Inst.uiHex_ItemBuilding.Generate(coords, 0f, color, index, neighboorsToSkipForPlainHexGeneration);
        }
    }
    #endregion
}
