/*
 * Defines the kinds of ground that can cover a hex: a base ground item, dirt, grass, mineral and
 * mountain, plus an empty intermediary item. Every kind writes its id into GHexes.groundId and
 * keeps its own per-hex state in the ushort GHexes.groundData. Grass packs a quality and a
 * neighbour count, mineral stores a remaining quantity, and mountain stores a variant code.
 * Placement goes through Update_TryToBuild, which previews hexes and calls Build on the action
 * key. Create rewrites a hex directly and refreshes the view singletons. Colours blend the natural
 * ground with item colours according to groundData. SpawnGroundModels places per-hex models using
 * random values that SMisc draws from the hex coordinates.
 */
using MoonSharp.Interpreter;
using System;
using System.Collections.Generic;
using UnityEngine;
using static UnityEngine.Object;


// Ground items. Simple items that level up the affected hex.
[MoonSharpUserData]
public class CItem_Ground : CItem
{
    // Some options
    public float                        decoPeriod = 10;                        // If this ground item spawn decorative model, we cannot have one item every hex, so we spawn (random) one every X.
    public CAssetSoundLooped            sound;
    public CAssetSoundLooped            soundWithIce;


    // Inherited from CItem
     public override bool Update_TryToBuild(int2 coords, int2 coordsLastFrame, int indexInSelection)
    {
        // Holding ctrl with fewer than two items selected widens the affected area to
        // GScene3D.debugCtrlRange. Otherwise the range is 0.
        int debugRange = SSingleton<SSelection>.Inst.selection.Count < 2 && GInputs.ctrl.IsKey() ? GScene3D.debugCtrlRange : 0;

        // If just changing the selected hex, we don't want to drag several times item already placed.
        if (GScene3D.mouseMovedHex && GInputs.action.IsKey() && GScene3D.mouseoverCoordsLastFrame.Positive)
            SSingleton<SWorld>.Inst.ApplyOnNeighbors(coords, debugRange, true, (int i, int2 coord, int ss) =>
            {
                // While dragging with the action key held, each buildable hex in range is built as
                // soon as the mouse enters it. The Positive check requires a valid hex on the
                // previous frame.
                if (IsBuildable(coord))
                    Build(coord, indexInSelection);
            });

        // This pass runs every frame. It draws the preview mesh for every hex in range and builds
        // the buildable ones when the action key is released.
        SSingleton<SWorld>.Inst.ApplyOnNeighbors(coords, debugRange, true, (int i, int2 coord, int ss) =>
        {
            bool    isBuildable = IsBuildable(coord);
            GenerateItemBuildingMesh(coord, isBuildable, this, true, i);
            if(isBuildable && GInputs.action.IsKeyUp())
                Build(coord, indexInSelection);
        });

        // Always reports success, whatever was built.
        return true;
    }


    // Specific

    bool    IsBuildable(int2 coords)
    {
        // Mountains are the only hexes that block ground placement.
        return !GHexes.IsMountain(coords);
    }


    /// <summary>
    /// Sets the hex without calling Build, so no effects play, and resets groundData to 0. It then
    /// refreshes the area models, the world texture and the altitude texture for that hex. Grass
    /// spread and grass death both go through this path.
    /// </summary>
    public virtual void Create(int2 coords)
    {
        GHexes.groundId[coords.x, coords.y] = id;
        GHexes.groundData[coords.x, coords.y] = 0;

        SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Models);
        SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords);
        SSingleton<SViewWorld>.Inst.OnAltitudeTxChange(coords);
    }
    /// <summary>
    /// The id is written before base.Build, so anything base.Build reads for this hex already sees
    /// the new ground.
    /// </summary>
    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        // Call base function
        GHexes.groundId[coords.x, coords.y] = id;
        base.Build(coords, indexInSelection, fx);
    }


    /// <summary>
    /// Nothing is spawned when the hex has content whose hideGroundModels is nonzero. A contentId
    /// of 0 means the hex has no content.
    /// </summary>
    public virtual void SpawnGroundModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        int     hideGroundModels = GHexes.contentId[coords.x, coords.y] == 0 ? 0 : SSingleton<SWorld>.Inst.GetContent(coords).hideGroundModels;
        if (hideGroundModels != 0)
            return;

        Vector3         pos = GHexes.Pos(coords);

        if(models != null)
        {
            int             indexModel = SMisc.RandomInt(coords.x, coords.y, 0);                                        // One model per hex
            GameObject      modelPrefab = models.GetAt(indexModel);                                                     // Random model
            // Scaled by 360 below to give a yaw in degrees.
            float           randomAngle = SMisc.Random(coords.x, coords.y, 0);

            // FromToRotation aligns the model's up axis with the position vector, so it stands out
            // along the direction from the origin to the hex.
            Transform   newTransf = Instantiate(modelPrefab, pos, Quaternion.FromToRotation(Vector3.up, pos), parentTr).transform;
            newTransf.Rotate(0, randomAngle * 360, 0, Space.Self);

            hexModelsTrs.Add(newTransf);
        }

        // A decoPeriod of 0 turns decorative models off.
        if(decoPeriod != 0)
        {
            int     decoRandomInt = SMisc.RandomInt(coords.x, coords.y, 0);
            // The modulo is done in float. For example, with decoPeriod 10, values 0, 10, 20 and
            // so on spawn a decoration.
            if((decoRandomInt % decoPeriod) == 0)
            {
                // The two mountain flags form a two-bit index from 0 to 3: MountainModel0 adds 2
                // and MountainModel1 adds 1. The modulo on the next line wraps the index if fewer
                // than four model sets exist.
                int                             bonusModelIndex = (GHexes.HasFlag(coords, GHexes.Flag.MountainModel0) ? 2 : 0) + (GHexes.HasFlag(coords, GHexes.Flag.MountainModel1) ? 1 : 0);
                CAssetModels                    decoMesh = GItems.decoModelsPerMountain[bonusModelIndex % GItems.decoModelsPerMountain.Length];
                Vector3                         up = GHexes.upVector[coords.x, coords.y];
                // LookRotation needs a forward direction that is not parallel to up. When up is
                // plus or minus world up, Cross(Vector3.up, up) would be zero, so Vector3.right is
                // used instead.
                Quaternion                      orientation = up == Vector3.up || up == -Vector3.up ? Quaternion.LookRotation(Vector3.right, up) : Quaternion.LookRotation(Vector3.Cross(Vector3.up, up), up);
                Transform                       newTransf = Instantiate(decoMesh.GetAt(decoRandomInt), pos, orientation, parentTr).transform;
                // A negative forcedOrientation means a random yaw. Otherwise the fixed angle is
                // used.
                newTransf.Rotate(0, forcedOrientation < 0 ? SMisc.Random(coords.x, coords.y, 0) * 360 : forcedOrientation, 0, Space.Self);

                hexModelsTrs.Add(newTransf);
            }
        }
    }
}

/// <summary>
/// Adds nothing to CItem_Ground. Grass derives from it, and dying grass is turned into
/// GItems.itemDirt.
/// </summary>
[MoonSharpUserData]
public class CItem_GroundDirt : CItem_Ground
{

    
}

// Grass. Grows when placed. Slow "propagation". Dies if placed on mineral or mountains.
[MoonSharpUserData]
public class CItem_GroundGrass : CItem_GroundDirt
{
    // Some options

    public float                qualityTemp0 = 0;
    /// <summary>
    /// qualityTemp0 and qualityTemp1 bound the average temperature that SetData maps onto the 0..1
    /// temperature factor.
    /// </summary>
    public float                qualityTemp1 = 20;
    public float                qualityWaterLog0 = -5;                          // = 0.00001m
    public float                qualityWaterLog1 = -3;                          // = 0.001m

    public float                nbTreeO2 = 0.2f;

    /// <summary>
    /// Checked in Update30s_Planet, both for spreading to a neighbour and for dying on the hex
    /// itself.
    /// </summary>
    public CLifeConditions      lifeConditions = new CLifeConditions();

    /// <summary>
    /// Scratch buffer of seven coordinates shared by SetData and Update30s_Planet. Each
    /// GetNeighborsCoords call overwrites it.
    /// </summary>
    int2[]                      _neis = new int2[7];


    // Inherited from CItem
    public override void Create(int2 coords)
    {
        // Same steps as the base Create, but SetData runs before the view notifications, so the
        // refreshed colours use the new data.
        GHexes.groundId[coords.x, coords.y] = id;
        GHexes.groundData[coords.x, coords.y] = 0;

        // Set data quality
        SetData(coords);

        SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Models);
        SSingleton<SViewWorld>.Inst.OnBuildItem_UpdateTxWorld(coords);
        SSingleton<SViewWorld>.Inst.OnAltitudeTxChange(coords);
    }
    /// <summary>
    /// CItem_Ground.Build sets the id first, so SetData runs on a hex that is already grass.
    /// </summary>
    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        // Build item
        base.Build(coords, indexInSelection, fx);

        // Set data quality
        SetData(coords);
    }

    public override Color GetColorGroundMesh(int2 coords)
    {
        // groundData packs quality in the low seven bits (0..127) and the grass count above them.
        // For example, 448 gives a count of 3 and a ratio of 64/128 = 0.5.
        float       ratio = (GHexes.groundData[coords.x, coords.y] % 128) / 128f;
        int         countGrass = GHexes.groundData[coords.x, coords.y] / 128;

        // With a count below 7, the colour fades toward natural ground. For example, a count of 3
        // keeps 3/7 of the grass colour.
        Color       col = Color.Lerp(colorGroundSpecific2, colorGroundSpecific, ratio);
        if (countGrass < 7)
            col = Color.Lerp(GetColorGroundNatural_NoSandNoIce(coords), col, countGrass / 7f);

        // Ice
        return Color.Lerp(col, GView.colorIce.ColorGamma, Mathf.Clamp01(1 * SSingleton<SWorld>.Inst.GetIceValue(coords)));
    }
    /// <summary>
    /// Ice is blended again over a mesh colour that already includes it. An ice value of 0.5
    /// therefore ends up with 0.75 ice weight.
    /// </summary>
    public override Color GetColorWorld(int2 coords)
    {
        return Color.Lerp(GetColorGroundMesh(coords), GView.colorIce.ColorGamma, Mathf.Clamp01(1 * SSingleton<SWorld>.Inst.GetIceValue(coords)));
    }

    // Evolution during time passing
    public virtual void Update30s_Planet(int2 coords, float period)
    {
        // Refreshes this hex's own packed data before spreading or dying.
        SetData(coords);

        // One value drives both steps. Death is only tested when it is below 0.5, and in that case
        // the spread target comes from the first half of the neighbour list.
        float   randomRate = UnityEngine.Random.value;

        // Spread
        int     nei = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
        if (nei > 0)
        {
            // For example, with 7 coordinates and a rate of 0.4, index 2 is chosen.
            int2        neiAssigned = _neis[(int)(randomRate * nei)];
            // A neighbour that passes the conditions becomes grass through Create, which also
            // computes its data.
            if(lifeConditions.Check(this, neiAssigned, false, CItem_ContentForest.State._0_Baby, false) == CLifeConditions.Result.OK)
                GItems.itemGrass.Create(neiAssigned);
        }

        // Death
        if (randomRate < 0.5f)
        {
            // Any result other than OK or Dormant turns the hex into dirt. Dormant grass survives.
            if (lifeConditions.Check(this, coords, false, CItem_ContentForest.State._0_Baby, true) is var res and not (CLifeConditions.Result.OK or CLifeConditions.Result.Dormant))
                GItems.itemDirt.Create(coords);
        }
    }
    

    // Specific
    void        SetData(int2 coords)
    {
        // Update quality
        float       temperature = SSingleton<SPlanet>.Inst.GetTemperatureAverage(coords);
        // A water height of zero gives a Log10 of negative infinity, which is below
        // qualityWaterLog0.
        float       waterHeight = GHexes.water[coords.x, coords.y];

        float       q1 = SMisc.RemapClamped(temperature,                qualityTemp0,       qualityTemp1,       0, 1);
        // The water factor is mapped onto 0.5..1, so dry ground only halves the quality.
        // Temperature at or below qualityTemp0 maps to 0.
        float       q2 = SMisc.RemapClamped(Mathf.Log10(waterHeight),   qualityWaterLog0,   qualityWaterLog1,   0.5f, 1);

        float       quality = q1 * q2;

        int         count = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
        // Scaled to 127 so the quality fits the low seven bits.
        int         newData = (int)(quality * 127);
        int         countNeiGrass = 0;
        for (int i = 0; i < count; i++)
        {
            if (SSingleton<SWorld>.Inst.GetGround(_neis[i]) is CItem_GroundGrass)
            {
                // Adds only the neighbour's quality bits, not its count.
                newData += GHexes.groundData[_neis[i].x, _neis[i].y] % 128;
                countNeiGrass++;
            }
        }

        // Averages this hex's quality with the grass neighbours' qualities. For example, 100, 40
        // and 70 give 210 / 3 = 70.
        int         newDataMean = newData / (countNeiGrass + 1);
        // Zero grass neighbours gives (int)(7 * 0.2) = 1. Three gives (int)(7 * 0.6) = 4. Six
        // gives 7.
        int         newCountGrass = (int)(7 * Mathf.Clamp01(0.2f + 0.8f * countNeiGrass / 6));
        // For example, a quality of 70 with a count of 4 is stored as 70 + 4 * 128 = 582.
        GHexes.groundData[coords.x, coords.y] = (ushort)(newDataMean + newCountGrass * 128);
    }

    /// <summary>
    /// Returns true with a probability equal to the fractional part of callPeriod / actionPeriod.
    /// For example, 30 / 8 = 3.75 gives a 75% chance.
    /// </summary>
    bool        GetRandomChance(float callPeriod, float actionPeriod)
    {
        float       quarters = callPeriod / actionPeriod;           // Number of actions we need to do on average
        return UnityEngine.Random.value < (quarters % 1);           // Chance to do an action one more quarter.
    }
}




// Mineral. Can't be built. Spawn when initializing. Slowly depletes when going near a mine.
[MoonSharpUserData]
public class CItem_GroundMineral : CItem_Ground
{
    // Some options

    public int                  quantityMax = 800;
    public int                  quantityMax_WithOption;
    public float                colorWorld_itemRate_min = 0.3f;
    /// <summary>
    /// In SpawnGroundModels, a remaining ratio below displayLowRatio selects modelsAlt2, and one
    /// below this value selects modelsAlt.
    /// </summary>
    public float                displayMediumRatio = 0.75f;
    public float                displayLowRatio = 0.5f;

    /// <summary>
    /// Two buffers are needed because Build loops over _neis while UpdateGroundDataOnBuild fills
    /// _neis2. A single buffer would overwrite the list being looped over.
    /// </summary>
    int2[]                      _neis = new int2[7];
    int2[]                      _neis2 = new int2[7];


    // Inherited from CItem
    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        // The text is only rebuilt on a full reset. It shows ∞ when minerals are infinite, and
        // otherwise the remaining quantity.
        if (fullReset)
            uiSelection.textAdditional.Set(SLoc.Get("UI_Selection_Mineral_Detail", GPlanetOptions.MineralsInfinite ? "∞" : (object)GHexes.GroundData(coords)));
    }
    public override Color GetColorGroundMesh(int2 coords)
    {
        Color     colNat = GetColorGroundNatural(coords);
        int       data = GHexes.groundData[coords.x, coords.y];

        // For example, 400 left out of a quantityMax_WithOption of 800 applies half of
        // colorGroundSpecificRate.
        return Color.Lerp(colNat, colorGroundSpecific, colorGroundSpecificRate * Mathf.Clamp01(data / (float)quantityMax_WithOption));
    }
    public override Color GetColorWorld(int2 coords)
    {
        Color     col = GetColorGroundMesh(coords);
        int       data = GHexes.groundData[coords.x, coords.y];

        // Mathf.Lerp clamps its factor. An empty hex still mixes in colorWorld_itemRate_min of the
        // item rate, and a full hex mixes in all of it.
        float     colRate = Mathf.Lerp(colorWorld_itemRate_min, 1, data / (float)quantityMax_WithOption);
        return Color.Lerp(col, colorItem, colorWorld_itemRate * colRate);
    }


    public override void Init()
    {
        // Set before base.Init runs, so mineral hexes can be selected.
        isSelectable = true;

        base.Init();
    }


    public override void SpawnGroundModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        int     hideGroundModels = GHexes.contentId[coords.x, coords.y] == 0 ? 0 : SSingleton<SWorld>.Inst.GetContent(coords).hideGroundModels;
        // A value of 1 keeps the model but flattens it (see below). A value of 2 or more hides it.
        if (hideGroundModels >= 2)
            return;

        Vector3         pos = GHexes.Pos(coords);

        if(models != null)
        {
            int             indexModel = SMisc.RandomInt(coords.x, coords.y, 0);                                        // One model per hex
            float           ratio = GHexes.groundData[coords.x, coords.y] / (float)quantityMax_WithOption;
            // The nested conditional falls back to the next set when one is missing. For example,
            // a ratio of 0.4 with no modelsAlt2 uses modelsAlt if present, and otherwise models.
            GameObject      modelPrefab = (ratio < displayLowRatio && modelsAlt2 != null ? modelsAlt2 : ratio < displayMediumRatio && modelsAlt != null ? modelsAlt : models).GetAt(indexModel);         // Random model
            float           randomAngle = SMisc.Random(coords.x, coords.y, 0);

            Transform   newTransf = Instantiate(modelPrefab, pos, Quaternion.FromToRotation(Vector3.up, pos), parentTr).transform;
            // Reading Renderer.material gives this renderer its own material instance, so the tint
            // affects only this model.
            newTransf.GetComponent<Renderer>().material.SetColor("_BaseColor", colorItem);
            newTransf.Rotate(0, randomAngle * 360, 0, Space.Self);

            if(hideGroundModels == 1)
                newTransf.localScale = new Vector3(1, 0.3f, 1);

            hexModelsTrs.Add(newTransf);
        }
    }

    /// <summary>
    /// A hex's quantity depends on how many same-ground hexes surround it. Building therefore
    /// recomputes this hex and each mineral hex around it, then destroys any forest content here.
    /// </summary>
    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        // Call base function
        base.Build(coords, indexInSelection, fx);
        
        // Update fertility data
        int         count = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis, true);
        for (int i = 0; i < count; i++)
            if (GHexes.groundId[_neis[i].x, _neis[i].y] == GHexes.groundId[coords.x, coords.y])
                UpdateGroundDataOnBuild(_neis[i]);
        
        // Only groundId is read by these calls, so their order does not change the results.
        UpdateGroundDataOnBuild(coords);

        // Destroy content
        if (SSingleton<SWorld>.Inst.GetContent(coords) is CItem_ContentForest contentForest)
            contentForest.Destroy(coords, true, false);
    }
    void            UpdateGroundDataOnBuild(int2 coords)
    {
        int             count = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, _neis2, true);
        float           countGroundMineral = 0;
        for(int i = 0; i < count; i++)
            countGroundMineral += GHexes.groundId[_neis2[i].x, _neis2[i].y] == GHexes.groundId[coords.x, coords.y] ? 1 : 0;

        // The ratio is cubed before mapping from 0.3 to 1 of quantityMax. For example, with
        // quantityMax 800 and a ratio of 0.5: 240 + 560 * 0.125 = 310. The result is then
        // multiplied by a random 0.8..1.
        float           proximityRatio = countGroundMineral / count;
        GHexes.groundData[coords.x, coords.y] = (ushort)(Mathf.Lerp(quantityMax * 0.3f, quantityMax, proximityRatio * proximityRatio * proximityRatio) * Mathf.Lerp(0.8f, 1f, SMisc.Random(coords.x, coords.y, 0)));
    }
}





// Mountain
[MoonSharpUserData]
public class CItem_GroundMountain : CItem_Ground
{
    // Some options
    public float                colorGroundSpecific_deltaSlope = 5;
    public float                colorWorld_itemRate_min = 0.7f;
    public float                colorWorld_itemRate_deltaSlope = 5;
    public float                sizeMax_Max = 2;
    public bool                 followSlope = false;
    public bool                 groupableIn7Hexes = true;

    
    // Inherited from CItem
    public override Color GetColorGroundMesh(int2 coords)
    {
        Color       colNat = GetColorGroundNatural(coords);
        // Degrees of slope above GWorld.angleMountain, divided by the delta. Mathf.Lerp clamps the
        // factor, so with a delta of 5, a slope 5 degrees past the threshold gives the full tint.
        float       slopeRate = (GHexes.slopeMax[coords.x, coords.y] - GWorld.angleMountain) / colorGroundSpecific_deltaSlope;
        if (GHexes.groundData[coords.x, coords.y] == 7)
            slopeRate = 0;

        return Color.Lerp(colNat,colorGroundSpecific, colorGroundSpecificRate * Mathf.Lerp(0, 1, slopeRate));
    }
    public override Color GetColorWorld(int2 coords)
    {
        Color       col = GetColorGroundMesh(coords);
        // A grouped mountain (data 7) keeps the minimum item rate regardless of slope.
        float       slopeRate = Mathf.Lerp(colorWorld_itemRate_min, 1, (GHexes.slopeMax[coords.x, coords.y] - GWorld.angleMountain) / colorWorld_itemRate_deltaSlope);

        if (GHexes.groundData[coords.x, coords.y] == 7)
            slopeRate = colorWorld_itemRate_min;

        // Mix with item
        col = Color.Lerp(col, colorItem, colorWorld_itemRate * slopeRate);

        // Ice
        return Color.Lerp(col, GView.colorIce.ColorGamma, Mathf.Clamp01(0.5f * SSingleton<SWorld>.Inst.GetIceValue(coords)));
    }


    public override void SpawnGroundModels(Transform parentTr, List<Transform> hexModelsTrs, int2 coords)
    {
        Vector3     pos = GHexes.Pos(coords);

        if (GHexes.groundData[coords.x, coords.y] == 4 ||           // Mountain removed
            GHexes.groundData[coords.x, coords.y] == 6)             // Mountain hub removed
            return;

        // Model
        int             indexModel = SMisc.RandomInt(coords.x, coords.y, 0);                                                                                // One model per hex
        GameObject      modelPrefab = models.GetAt(indexModel);                                                                                             // Random model
        if(modelPrefab == null)
            UnityEngine.Debug.LogError("Error loading model of " + codeName + " at " + coords);
        // Data values above 2 switch to modelsAlt. A value of 7 is then replaced by modelsAlt2
        // just below.
        if (GHexes.groundData[coords.x, coords.y] > 2)
            modelPrefab = modelsAlt.GetAt(indexModel);                                                                                                      // Special models
        bool        grouped = GHexes.groundData[coords.x, coords.y] == 7;
        if (grouped)
            modelPrefab = modelsAlt2.GetAt(indexModel);                                                                                                     // Too close to other mountain

        // Parameters
        float       randomInclination = SMisc.Random(coords.x, coords.y, 0);
        // Grouped mountains use range entry 1. Otherwise groundData indexes mountainRangesPerData
        // directly.
        GViewBlocks.MountainParamsRange     paramsMountain = GViewBlocks.mountainRangesPerData[grouped ? 1 : GHexes.groundData[coords.x, coords.y]];
        Transform newTransf = null;

        // Instantiate according to type
        if (!followSlope && !grouped)
        {
            // Lifts the model along the hex up vector by a random amount between the range's min
            // and max.
            Vector3         posAdd = GHexes.upVector[coords.x, coords.y] * Mathf.Lerp(paramsMountain.altitudeAdd_Min, paramsMountain.altitudeAdd_Max, randomInclination);

            Quaternion  orientation = Quaternion.FromToRotation(Vector3.up, pos);

            newTransf = Instantiate(modelPrefab, pos + posAdd, orientation, parentTr).transform;
            // The same random value is spread into a yaw. For example, 0.5 * 43579 = 21789.5, and
            // 21789.5 % 360 = 189.5 degrees.
            newTransf.Rotate(0, randomInclination * 43579 % 360, 0, Space.Self);
        }
        else
        {
            Vector3         normal = GHexes.normal[coords.x, coords.y];

            // A negative forcedOrientation gives a random yaw around the surface normal.
            if (forcedOrientation < 0)
            {
                Quaternion  orientation = Quaternion.FromToRotation(Vector3.up, normal);

                newTransf = Instantiate(modelPrefab, pos, orientation, parentTr).transform;
                newTransf.Rotate(0, randomInclination * 43579 % 360, 0, Space.Self);
            }
            else
            {
                // Hex aligned mountains. Handle them a little differently, better to always keep the original mesh orientation so that hex relief don't have seams.
                Vector3         rightVector2 = Vector3.Cross(normal, pos).normalized;
                // A tangent perpendicular to both the normal and the position. LookAt points the
                // model's forward along it with up along the normal, which fixes the yaw to the
                // grid.
                Vector3         up = Vector3.Cross(rightVector2, normal);
                newTransf = Instantiate(modelPrefab, pos, Quaternion.identity, parentTr).transform;
                newTransf.LookAt(pos + up, normal);
            }
        }

        // The upper size bound is capped by sizeMax_Max. The factor is the fractional part of
        // randomInclination * 41879.
        newTransf.localScale = Vector3.one * Mathf.Lerp(paramsMountain.sizeMult_Min, Mathf.Min(sizeMax_Max, paramsMountain.sizeMult_Max), (randomInclination * 41879) % 1);

        // Log model
        if (newTransf != null)
            hexModelsTrs.Add(newTransf);
    }
}




// Intermediary object for iteration
[MoonSharpUserData]
public class CItem_Intermediary : CItem
{
}
