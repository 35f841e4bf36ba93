/*
 * Sets up the hex-sphere world and keeps its per-hex terrain data consistent. InitGlobalData
 * derives the sphere's geometry from the seed and column count, allocates every GHexes grid and
 * passes pointers to them to the native library, so it must run before any Dll_Compute call or any
 * per-hex method here. Compute_HexesAltitudeData then runs the native position, normal and
 * mountain passes as a loading coroutine and fills bare hexes with dirt. The Recompute1Hex methods
 * update one hex after its altitude changes: steep hexes become mountains and flat ones go back to
 * dirt. FixMountainType and CheckMineralsDepleted scan the whole map, and the shared neis and
 * neisPos buffers mean the neighbor loops must not overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public class SWorld_Generation : SSingleton<SWorld_Generation>
{
    /// <summary>
    /// Static work queue for the flood fill in FixMountainType, which clears it at the start of
    /// each run.
    /// </summary>
    static Queue<int2> queue = new Queue<int2>();
    /// <summary>
    /// Reused neighbor-coordinate buffer of seven slots; the count returned by GetNeighborsCoords
    /// says how many entries are valid for the current hex.
    /// </summary>
    int2[] neis = new int2[7];
    /// <summary>
    /// Reused neighbor-position buffer filled by GetNeighborsPos, read the same way as neis.
    /// </summary>
    Vector3[] neisPos = new Vector3[7];

    /// <summary>
    /// Raised at the end of Recompute1Hex_AltitudeData without a null check, so a handler must be
    /// subscribed before that method runs.
    /// </summary>
    public event Action eventAltitudeModified;

    //--------------------------------------------------------------------------
    // Global data
    //--------------------------------------------------------------------------
    #region Init Global Data

    public void InitGlobalData()
    {
        // A negative configured seed means take one from the clock; the ushort cast keeps only the
        // low 16 bits of the ticks, so such seeds fall in 0..65535. The seed actually used is
        // stored for logging and for the native side.
        int seed = GWorld.randomSeed >= 0 ? GWorld.randomSeed : (ushort)DateTime.Now.Ticks;
        GWorld.randomSeedUsed = seed;
        Random.InitState(seed);
        GWorld.size.x = GWorld.sizeX;
        // Angle between neighboring columns around the equator, e.g. 2π/360 for 360 columns.
        GWorld.triAlpha = 2f * Mathf.PI / GWorld.size.x;

        // At this radius the chord spanning triAlpha is exactly 1, so neighboring equator hexes
        // sit one unit apart.
        GWorld.worldRadius = 0.5f / Mathf.Sin(0.5f * GWorld.triAlpha); // Radius so hexes are not superpose (because triangles are rectangle)

        GWorld.triBeta = 2f * Mathf.Asin(0.5f * GWorld.triHeight / GWorld.worldRadius); // alpha so (a,b,c) equilateral on sphere
        // Whole rows in a quarter turn of latitude, rounded down, times four, plus 5, so size.y is
        // always odd; e.g. 10.7 gives 10*4+5 = 45 rows, with row 22 (size.y/2) as the equator.
        GWorld.size.y = (int)(0.25f * Mathf.PI / GWorld.triBeta) * 4 + 1 + 4;
        int2 worldSize = GWorld.size;

        // Both checks only log an error and carry on. With a texture size of 4096, 320 columns in
        // 10 slices gives 32 and 4096/64 = 64 passes; 360 columns gives 36 and 4096/72 ≈ 56.9,
        // which logs.
        float sliceWidthFloat = (float)GWorld.size.x / GWorld.nbSlices;
        if (sliceWidthFloat != (int)sliceWidthFloat)
        {
            Debug.LogError("GWorld.nbSlices must be a divider of GWorld.sizeX");
        }

        float worldTexHexaWidth = GViewWorld.textureSize / (sliceWidthFloat * 2);
        if (worldTexHexaWidth != (int)worldTexHexaWidth)
        {
            Debug.LogError("Slices width * 2 must be a divider of world texture size (4096 by default) - so slices are not split on several textures (sliceWidth=" + sliceWidthFloat + " worldPartTxSize=" + GViewWorld.textureSize);
        }

        GWorld.sliceWidth = worldSize.x / GWorld.nbSlices;
        // One entry per row from the equator (index 0) to the pole; the other hemisphere reads
        // them by mirrored index.
        GWorld.sliceLeft = new int[worldSize.y / 2 + 1];
        GWorld.sliceRight = new int[worldSize.y / 2 + 1];
        GWorld.sliceFull_Width = new int[worldSize.y];
        GWorld.sliceFull_Separation = new int[worldSize.y];
        // Per-column range rowsMin..rowsMax of rows holding real hexes; the whole-map loops below
        // iterate only this range.
        GWorld.rowsMin = new int[worldSize.x];
        GWorld.rowsMax = new int[worldSize.x];
        GHexes.pos = new Vector3[worldSize.x, worldSize.y];
        GHexes.altitude = new float[worldSize.x, worldSize.y];
        GHexes.altitudePreview = new float[worldSize.x, worldSize.y];
        GHexes.altitudePreviewHexType = new GHexes.TerrainPreviewHexType[worldSize.x, worldSize.y];
        GHexes.upVector = new Vector3[worldSize.x, worldSize.y];
        GHexes.normal = new Vector3[worldSize.x, worldSize.y];
        GHexes.slopeMax = new float[worldSize.x, worldSize.y];
        GHexes.flags = new GHexes.Flag[worldSize.x, worldSize.y];
        GHexes.groundId = new byte[worldSize.x, worldSize.y];
        GHexes.groundData = new ushort[worldSize.x, worldSize.y];
        GHexes.contentId = new byte[worldSize.x, worldSize.y];
        GHexes.contentData = new uint[worldSize.x, worldSize.y];
        GHexes.water = new float[worldSize.x, worldSize.y];
        GHexes.stacks = new CStacks[worldSize.x, worldSize.y];
        GHexes.version = new int[worldSize.x, worldSize.y];
        GHexes.pf_G = new float[worldSize.x, worldSize.y];
        GHexes.pf_ParentDir = new byte[worldSize.x, worldSize.y];
        GHexes.temp = new float[worldSize.x, worldSize.y];
        GHexes.debug = new Color[worldSize.x, worldSize.y];
        GHexes.waterflow = new float[worldSize.x, worldSize.y];

        GHexes.modelsGround = new List<Transform>[worldSize.x, worldSize.y];
        GHexes.modelsContent = new List<Transform>[worldSize.x, worldSize.y];
        GHexes.modelsContainers = new List<Transform>[worldSize.x, worldSize.y];
        GHexes.modelsLoadedCounter = new int[worldSize.x, worldSize.y];

        GWater.waterInGroundEvaporated = 0;
        GWater.cloudsGridSize = new int2(Mathf.CeilToInt(GWorld.size.x / 10f), Mathf.CeilToInt(GWorld.size.y / 10f));
        GWater.cloudsGrid = new float[GWater.cloudsGridSize.x, GWater.cloudsGridSize.y];
        GWater.cloudsNeis = new int2[GWater.cloudsGridSize.x, GWater.cloudsGridSize.y, 8];
        GWater.windAngle = new float[GWater.cloudsGridSize.y];

        // Angle one slice covers around the axis.
        float sliceanglerad = 2f * Mathf.PI / GWorld.nbSlices;

        int sliceL = 0;
        int sliceR = GWorld.sliceWidth - 1;
        GWorld.nbHexes = 0;
        // Walks rows from the equator (r = 0) to one pole; each row's bounds also serve its mirror
        // in the other hemisphere.
        for (int r = 0; r <= worldSize.y / 2; r++)
        {
            float arad = r * GWorld.triBeta;
            // Radius of the circle of latitude at this row, so rows get shorter toward the poles.
            float rowWidth = GWorld.worldRadius * Mathf.Cos(arad);
            float hexRowTriAlpha = 2f * Mathf.Asin(0.5f / rowWidth);
            // Number of unit-wide hexes that fit in one slice at this latitude; at r = 0
            // hexRowTriAlpha equals triAlpha, so this equals sliceWidth.
            float sliceWidthFloat3 = sliceanglerad / hexRowTriAlpha;
            int rowHalfSliceWidth = Mathf.Max(1, Mathf.RoundToInt(sliceWidthFloat3)); // half slice width for triAlpha (or less if not enough room for this line of hexes)
            // Centres that many columns inside the slice, e.g. sliceWidth 32 and 20 fitting hexes
            // gives sl = 16 - 10 = 6 and sr = 25.
            int sl = (int)(0.5f * GWorld.sliceWidth) - rowHalfSliceWidth / 2;
            int sr = sl + rowHalfSliceWidth - 1;
            // Each row keeps one edge of the row before: even rows keep the previous left edge,
            // odd rows the previous right edge, so a row shrinks on one side at a time. At r = 0
            // sliceL is 0, so the equator row starts at column 0.
            if (r % 2 == 0)
            {
                sl = sliceL;
            }
            else
            {
                sr = sliceR;
            }
            GWorld.sliceLeft[r] = sliceL = sl;
            GWorld.sliceRight[r] = sliceR = sr;
            // The edge columns of this row take its extent; since r grows, a column that is an
            // edge of a later, narrower row ends up with that later, larger extent.
            GWorld.rowsMax[sl] = GWorld.rowsMax[sr] = worldSize.y / 2 + r;
            GWorld.rowsMin[sl] = GWorld.rowsMin[sr] = worldSize.y / 2 - r;
            // The equator row counts once, every other row twice (north and south copies), and
            // each is multiplied by the number of slices.
            GWorld.nbHexes += (r == 0 ? 1 : 2) * (sr - sl + 1) * GWorld.nbSlices;
        }

        for (int r = 0; r < worldSize.y; r++)
        {
            // Distance from the equator row, used to read the mirrored slice bounds; e.g. with 45
            // rows, rows 30 and 14 both read index 8.
            int rr = Mathf.Abs(r - worldSize.y / 2);
            GWorld.sliceFull_Width[r] = GWorld.sliceRight[rr] - GWorld.sliceLeft[rr] + 1;
            // Columns of each slice that stay empty in this row.
            GWorld.sliceFull_Separation[r] = GWorld.sliceWidth - GWorld.sliceFull_Width[r];
        }

        // Extends values of slices to fill the map horizontally
        for (int i = GWorld.sliceWidth; i < worldSize.x; i++)
        {
            // Every slice has the same shape, so column i reuses column i mod sliceWidth of the
            // first slice.
            GWorld.rowsMax[i] = GWorld.rowsMax[i % GWorld.sliceWidth];
            GWorld.rowsMin[i] = GWorld.rowsMin[i % GWorld.sliceWidth];
        }

        // One entry per real hex, so it can only be sized after the row loop has counted nbHexes.
        GHexes.indexesRandom = new uint[GWorld.nbHexes];

        // The native initializers receive pointers to the managed arrays allocated above, so these
        // calls must come after every allocation.
        SDll.Dll_InitGWorld(GWorld.altitudeMaxMountain, GWorld.altitudeMaxAbsolute, GWorld.nbSlices, GWorld.angleMountain, GWorld.worldRadius, GWorld.size, SDll.GetPtr(GWorld.rowsMin), SDll.GetPtr(GWorld.rowsMax), GWorld.triBeta, GWorld.sliceWidth, SDll.GetPtr(GWorld.sliceRight), SDll.GetPtr(GWorld.sliceLeft), GWorld.randomSeedUsed, GWorld.debugGenerationColors ? 1 : 0, SDll.GetPtr(GWorld.hexesVersionCounter));

        SDll.Dll_InitGHexes(SDll.GetPtr(GHexes.flags), SDll.GetPtr(GHexes.pos), SDll.GetPtr(GHexes.altitude), SDll.GetPtr(GHexes.upVector), SDll.GetPtr(GHexes.normal), SDll.GetPtr(GHexes.slopeMax), SDll.GetPtr(GHexes.groundId), SDll.GetPtr(GHexes.groundData), SDll.GetPtr(GHexes.contentId), SDll.GetPtr(GHexes.contentData), SDll.GetPtr(GHexes.water), SDll.GetPtr(GHexes.version), SDll.GetPtr(GHexes.pf_G), SDll.GetPtr(GHexes.pf_ParentDir), SDll.GetPtr(GHexes.temp), SDll.GetPtr(GHexes.debug), SDll.GetPtr(GHexes.indexesRandom), SDll.GetPtr(GHexes.waterflow));

        SDll.Dll_InitGView(GViewWorld.rockRandomness, GView.colorsGround.Length, SDll.GetPtr(GView.colorsGroundAltitudes), SDll.GetPtr(GView.colorsGround), SDll.GetPtr(GView.colorSand), GView.colorGroundVariation);

        SDll.Dll_InitGWater(GWater.waterInGroundInitial, SDll.GetPtr(GWater.cloudsGrid), GWater.cloudsGridSize, GPlanet.waterStartTemp, GPlanet.waterEndTemp, GWater.rainSpeedMin, GWater.rainSpeedMountains, GWater.rainSpeedCloudMult, GWater.groundWaterEvaporationSpeed, GWater.waterEvaporationSpeed);

        Debug.Log(SDebug.Tabs + "\t<color=lightblue>" + "- Generation initialized. " + "Seed=" + seed + " size=" + worldSize + " radius=" + GWorld.worldRadius + " nbHexes=" + GWorld.nbHexes + "</color>");
    }
    #endregion

    //--------------------------------------------------------------------------
    // Hexa games logics
    //--------------------------------------------------------------------------
    #region Hexa games logics

    public void Compute_HexesStandards()
    {
        SDll.Dll_Compute_HexesStandards();
        SDll.Dll_Compute_HexesPos();
    }

    /// <summary>
    /// Coroutine used during loading. Positions and normals are always recomputed natively, while
    /// mountain areas, seven-hex mountain shapes and dirt ground are generated only when
    /// isLoadingFromSave is false. stepBase offsets the progress steps by 0, 2, 4 and 6.
    /// </summary>
    public IEnumerator Compute_HexesAltitudeData(bool isLoadingFromSave = false, int stepBase = 40)
    {
        if (isLoadingFromSave) // filter moutains below 0 has it is unitialized. Game saved before 09/01/2021 didn't filter altitude < 0
        {
            for (int i = 0; i < GWorld.size.x; i++)
            {
                // A step of size.y - 1 visits only the first and last rows, e.g. 0 and 44 with 45
                // rows.
                for (int j = 0; j < GWorld.size.y; j += GWorld.size.y - 1)
                {
                    if (GHexes.altitude[i, j] != 0) { Debug.Log($"fix alt[{i}, {j}]={GHexes.altitude[i, j]} => 0"); GHexes.altitude[i, j] = 0; };
                }
            }
        }

        yield return SSingleton<SLoad>.Inst.LoadingStep(stepBase, "SWorldGeneration.Compute_MountainData");

        yield return SSingleton<SLoad>.Inst.LoadingStep(stepBase + 2, "SDll.Dll_Compute_HexesPos", SLoad.ProgressBarFlags.IsDll);
        SDll.Dll_Compute_HexesPos();

        yield return SSingleton<SLoad>.Inst.LoadingStep(stepBase + 4, "SDll.Dll_Compute_MoutainAreas", SLoad.ProgressBarFlags.IsDll);
        SDll.Dll_Compute_HexesNormal();
        if (!isLoadingFromSave)
        {
            // Copied into an int array so a pointer to it can be handed to the native call.
            int[] mountainsId = System.Array.ConvertAll(GItems.itemsMountain, x => (int)x.id); // Id required to determine larges mounts location
            SDll.Dll_Compute_MoutainAreas_FromContentData(GWorld.angleMountain, mountainsId.Length, SDll.GetPtr(mountainsId), isLoadingFromSave);

            yield return SSingleton<SLoad>.Inst.LoadingStep(stepBase + 6, "SDll.Dll_Compute_MountainsHexa7", SLoad.ProgressBarFlags.IsDll);
            SDll.Dll_Compute_MountainsHexa7();

            // Runs nested in this coroutine, so its fixed step 47 follows here whatever stepBase
            // is.
            yield return SSingleton<SWorld_Generation>.Inst.GenerateDirtGround();
        }
    }

    public IEnumerator GenerateDirtGround()
    {
        yield return SSingleton<SLoad>.Inst.LoadingStep(47, "SWorldGeneration.GenerateDirtGround");
        for (int x = 0; x < GWorld.size.x; x++)
        {
            for (int y = 0; y < GWorld.size.y; y++)
            {
                // Only cells with no ground yet are filled: cells with the IsHex flag get dirt,
                // others stay 0.
                if (GHexes.groundId[x, y] == 0)
                {
                    byte groundid = GHexes.HasFlag(new int2(x, y), GHexes.Flag.IsHex) ? GItems.itemDirt.id : (byte)0;
                    GHexes.groundId[x, y] = groundid;
                }
            }
        }
    }
    #endregion


    //--------------------------------------------------------------------------
    // Recompute altitude
    //--------------------------------------------------------------------------
    #region Recompute altitude
    public void Recompute1Hex_PosFromAltitude(int2 coords)
    {
        // Places the hex along its up vector at radius plus altitude, e.g. radius 57.3 and
        // altitude 2 puts it 59.3 units from the centre; its stored water flow is reset to 0.
        GHexes.pos[coords.x, coords.y] = GHexes.upVector[coords.x, coords.y] * (GWorld.worldRadius + GHexes.altitude[coords.x, coords.y]);
        GHexes.waterflow[coords.x, coords.y] = 0;
    }

    /// <summary>
    /// Normals and slope read GHexes.pos of the hex and its neighbors, so positions must already
    /// reflect the new altitude. With recomputeMountainData false, only the IsMountain flag is
    /// synced to whether the ground item is a mountain.
    /// </summary>
    public void Recompute1Hex_AltitudeData(int2 coords, bool createDynamiteMountain = true, bool recomputeMountainData = true, bool isFromTerrainTool = false)
    {
        Recompute1Hex_Normals(coords);
        if (recomputeMountainData)
            Recompute1Hex_MountainData(coords, createDynamiteMountain, isFromTerrainTool);
        else
            GHexes.SetFlag(coords, GHexes.Flag.IsMountain, SSingleton<SWorld>.Inst.GetGround(coords) is CItem_GroundMountain);

        eventAltitudeModified();
    }

    void Recompute1Hex_Normals(int2 coords)
    {
        // Compute hex normal
        Vector3 pos = GHexes.pos[coords.x, coords.y];
        // Fills the shared neisPos buffer; neisNb says how many entries are valid.
        int neisNb = SSingleton<SWorld>.Inst.GetNeighborsPos(coords, neisPos);

        Vector3 norm = Vector3.zero;
        float slopeMax = 0;
        for (int i = 0; i < neisNb; i++)
        {
            Vector3 pos1 = neisPos[i];
            // Consecutive neighbors, wrapping from the last back to the first, form a fan of
            // triangles around the hex whose unit normals are summed.
            Vector3 pos2 = neisPos[(i + 1) % neisNb];
            Vector3 tri1 = Vector3.Cross(pos - pos2, pos - pos1).normalized;
            norm += tri1;
            Vector3 toNei = (pos1 - pos);
            // Angle between the outward direction and the direction to the neighbor, taken from
            // 90°: 0 when the neighbor lies in the tangent plane; e.g. 60° gives a slope of 30°.
            float slope = Mathf.Abs(Vector3.Angle(pos, toNei) - 90);
            slopeMax = Mathf.Max(slopeMax, slope);
        }
        // Mean of unit normals without normalizing again, so its length can be below 1.
        norm /= neisNb;
        GHexes.normal[coords.x, coords.y] = norm;
        GHexes.slopeMax[coords.x, coords.y] = slopeMax;
    }

    void Recompute1Hex_MountainData(int2 coords, bool createDynamiteMountain, bool isFromTerrainTool)
    {
        CItem content = SSingleton<SWorld>.Inst.GetContentOrGround(coords);
        CItem_Content contentContentData = content as CItem_Content;

        CItem_GroundMineral mineralData = content as CItem_GroundMineral;

        // A hex is a mountain when its steepest slope reaches the threshold (the terrain tool uses
        // its own) and it holds no content, or only content marked isDestructibleAuto.
        bool shouldBeMountain = GHexes.slopeMax[coords.x, coords.y] >= (isFromTerrainTool ? GWorld.angleMountain_TerrainTool : GWorld.angleMountain)
                            && (contentContentData == null || contentContentData.isDestructibleAuto);

        // Already a mountain and still steep: only groundData is set back to 1.
        if (GHexes.HasFlag(coords, GHexes.Flag.IsMountain) && shouldBeMountain)
        {
            GHexes.groundData[coords.x, coords.y] = 1;
        }
        else if (shouldBeMountain)
        {
            // A mineral under a new mountain is moved: its ground id and groundData are copied to
            // the closest hex that is empty, holds auto-destructible content, or is plain ground.
            // If no hex is found, the mineral is overwritten below.
            if (mineralData != null)
            {
                // Replace mineral under mountain by another ground
                int2 minCoords = SPF.FindClosestHex(coords, (c) => { var c2 = SSingleton<SWorld>.Inst.GetContentOrGround(c); return (c2 == null || (c2 as CItem_Content)?.isDestructibleAuto == true || ((c2 is CItem_Ground) && !(c2 is CItem_GroundMountain) && !(c2 is CItem_GroundMineral))); }); // not a building, not a mountain, not a mineral
                if (minCoords.Positive)
                {
                    GHexes.groundId[minCoords.x, minCoords.y] = GHexes.groundId[coords.x, coords.y];
                    GHexes.groundData[minCoords.x, minCoords.y] = GHexes.groundData[coords.x, coords.y];
                    SSingleton<SViewArea>.Inst.OnChangeHex(minCoords, SViewArea.FlagsUpdate.Models);
                }
            }

            if (createDynamiteMountain)
            {
                GHexes.groundId[coords.x, coords.y] = GItems.itemMountainDynamite.id;
            }
            else
            {
                // Two model flags pick the mountain item: MountainModel0 adds 2 and MountainModel1
                // adds 1, so only Model0 gives index 2; the modulo keeps it inside itemsMountain.
                int mountIndex = (GHexes.HasFlag(coords, GHexes.Flag.MountainModel0) ? 2 : 0) + (GHexes.HasFlag(coords, GHexes.Flag.MountainModel1) ? 1 : 0);
                GHexes.groundId[coords.x, coords.y] = GItems.itemsMountain[mountIndex % GItems.itemsMountain.Length].id;
            }
            GHexes.groundData[coords.x, coords.y] = 1;
            GHexes.SetFlag(coords, GHexes.Flag.IsMountain, true);
            SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Models);

            // Remove any flattening groundss over a mountain
            if (contentContentData != null && contentContentData.isDestructibleAuto)
            {
                contentContentData.Destroy(coords, true, false);
            }
        }
        else if (content is CItem_GroundMountain)
        {
            // No longer steep but still mountain ground: revert to dirt and clear the flag.
            GHexes.groundId[coords.x, coords.y] = GItems.itemDirt.id;
            GHexes.groundData[coords.x, coords.y] = 0;
            GHexes.SetFlag(coords, GHexes.Flag.IsMountain, false);
        }
    }

    /// <summary>
    /// Clears an IsMountain flag left on a hex whose ground is not a mountain item; the first and
    /// last rows are skipped.
    /// </summary>
    public void CheckMountainFlag(int2 coords)
    {
        if (coords.y > 0 && coords.y < GWorld.size.y - 1) // Line 0 and size.y-1 have _matUnlit by default
        {
            if (GHexes.IsMountain(coords) && !(SSingleton<SWorld>.Inst.GetGround(coords) is CItem_GroundMountain))
            {
                Debug.LogWarning($"- Mountain flag on on coords={coords}, but ground item is {SSingleton<SWorld>.Inst.GetGround(coords)}. Reset flag to false");
                GHexes.SetFlag(coords, GHexes.Flag.IsMountain, false);
            }
        }
    }

    /// <summary>
    /// Classifies the listed mountain hexes in two passes. The first pass sets 2 for interior hexes
    /// (all neighbors mountain) and 1 for borders. The second pass marks plateaus: an interior hex
    /// whose neighbors all lie within 3 altitude units, none above 2, becomes 3, or 5 if every
    /// neighbor is also interior, and its neighbors become 4 or 6.
    /// </summary>
    public void Recompute_Mountains7Hexa(List<int2> hexes)
    {
        // Border with _mountains
        for (int i = 0; i < hexes.Count; i++)
        {
            var coords = hexes[i];
            if (GHexes.IsMountain(coords))
            {
                // Starts as interior and drops to border at the first neighbor that is not a
                // mountain.
                int borders = 2;
                int neisNb = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, neis);
                for (int j = 0; j < neisNb; j++)
                {
                    if (!GHexes.IsMountain(neis[j]))
                    {
                        borders = 1;
                        break;
                    }
                }
                GHexes.groundData[coords.x, coords.y] = (ushort)borders;
            }
        }
        // Full _mountain
        for (int i = 0; i < hexes.Count; i++)
        {
            var coords = hexes[i];
            if (GHexes.IsMountain(coords) && GHexes.groundData[coords.x, coords.y] == 2)
            {
                bool grounddata2 = true;
                bool plateau = true;
                float alt = GHexes.altitude[coords.x, coords.y];
                int neisNb = SSingleton<SWorld>.Inst.GetNeighborsCoords(coords, neis);
                for (int j = 0; j < neisNb; j++)
                {
                    var neicoords = neis[j];
                    float neiheight = GHexes.altitude[neicoords.x, neicoords.y];
                    ushort neiDataA = GHexes.groundData[neicoords.x, neicoords.y];
                    if (neiDataA != 2)
                    {
                        grounddata2 = false;
                    }
                    // Above 2 means the neighbor already belongs to a plateau written earlier in
                    // this pass, so plateaus never overlap and list order decides which hex wins.
                    if (neiDataA > 2 || Mathf.Abs(alt - neiheight) > 3f)
                    {
                        plateau = false;
                        break;
                    }
                }
                if (plateau)
                {
                    GHexes.groundData[coords.x, coords.y] = (ushort)(grounddata2 ? 5 : 3);
                    for (int j = 0; j < neisNb; j++)
                        GHexes.groundData[neis[j].x, neis[j].y] = (ushort)(grounddata2 ? 6 : 4);
                }
            }
        }
    }


    /// <summary>
    /// Gives every hex a mountain type by a multi-source breadth-first fill. Each mountain hex not
    /// using the generator item seeds its own type, then types spread to neighbors not yet claimed
    /// in this run.
    /// </summary>
    public void FixMountainType()
    {
        // Transform mountId (groundId of _mountain) to its index in world.gMountainsList
        int[] mountIdToMountIndex = new int[GItems.items.Count];
        for (int i = 1; i < GItems.items.Count; i++) // ignore first item null
        {
            int j = Array.IndexOf(GItems.itemsMountain, GItems.items[i]);
            mountIdToMountIndex[i] = Mathf.Max(0, j);
        }

        // First mountain ground item not listed in itemsMountain; its hexes are not seeded and
        // take their type from the fill.
        CItem criterMountainGenerator = GItems.items.Find(x => x is CItem_GroundMountain && Array.IndexOf(GItems.itemsMountain, x as CItem_Ground) < 0); // main _mountain generator

        queue.Clear();

        // quick fill and init first hexes
        int version = (GWorld.hexesVersionCounter += 1);
        for (int x = 0; x < GWorld.size.x; x++)
        {
            for (int y = GWorld.rowsMin[x]; y <= GWorld.rowsMax[x]; y++)
            {
                var coords = new int2(x, y);
                if (GHexes.IsMountain(coords) && SSingleton<SWorld>.Inst.GetGround(coords) != criterMountainGenerator) // hex criterMountainGenerator will compute itself hex or volcano, filling remaining others volcanoes
                {
                    int mountIndex = mountIdToMountIndex[GHexes.groundId[x, y]];
                    GHexes.SetMountainType(coords, mountIndex);
                    queue.Enqueue(coords);
                    GHexes.version[x, y] = version;
                    if (mountIndex == GItems.mountainVolcanoIndex) // but volcano must have a bigger version
                    {
                        // A volcano seed starts one above the run's version, which the fill below
                        // uses to limit its spread.
                        GHexes.version[x, y] = version + 1;
                    }
                }
            }
        }

        // compute portion of mountains by type using lake filling algorithm
        while (queue.Count > 0)
        {
            var currentCoords = queue.Dequeue();
            int currentVersion = GHexes.version[currentCoords.x, currentCoords.y];
            int neisNb = SSingleton<SWorld>.Inst.GetNeighborsCoords(currentCoords, neis);

            int mountainType = GHexes.GetMountainType(currentCoords);
            for (var j = 0; j < neisNb; j++)
            {
                var neiCoords = neis[j];
                // Only real hexes not yet claimed in this run; the first front to reach a hex sets
                // its type, so seeding order breaks ties.
                if (GHexes.IsHex(neiCoords) && GHexes.version[neiCoords.x, neiCoords.y] < version)
                {
                    // Ordinary fronts stay at version and spread without limit. Volcano fronts add
                    // 1 per ring and stop at version + 3: a seed at v+1 claims ring 1 at v+2, that
                    // ring claims ring 2 at v+3, and v+3 claims nothing, so a volcano reaches at
                    // most two rings past its hexes.
                    if (currentVersion < version + 3)
                    {
                        if (currentVersion > version) //  volcanoes are smaller because they are buildings areas, so computing is not finised after the 2nd pass like other _mountains 1,2, 3
                            GHexes.version[neiCoords.x, neiCoords.y] = currentVersion + 1;
                        else
                            GHexes.version[neiCoords.x, neiCoords.y] = version;
                        GHexes.SetMountainType(neiCoords, mountainType);
                        queue.Enqueue(neiCoords);
                    }
                }
            }
        }

        // Debug colors by mountain type
        SSingleton<SWorld>.Inst.ApplyOnHexes((i,j) =>
        {
            int mountaintype = GHexes.GetMountainType(new int2(i, j));
            GHexes.debug[i, j] = SMisc.ColorProgressive(mountaintype, 5f);
        });
        GWorld.hexesVersionCounter += 10; // 3 to increments for volcanoes -> 10 to be sure that no overlap occurs
        Debug.Log("- Fixed mountain types at map load");
    }

    /// <summary>
    /// Counts hexes and sums groundData per mineral item over every hex in the row ranges, and runs
    /// CheckMountainFlag on each hex. Minerals totalling below 5000 get GenerateOre_Depleted with
    /// 20000; minerals with no hexes at all are neither listed nor topped up.
    /// </summary>
    public void CheckMineralsDepleted()
    {
        int[] mineralsCounter = new int[GItems.items.Count];
        int[] mineralsSum = new int[GItems.items.Count];
        for (int i = 0; i < GWorld.size.x; i++)
        {
            for (int j = GWorld.rowsMin[i]; j <= GWorld.rowsMax[i]; j++)
            {
                int2 coords = new int2(i, j);

                if (SSingleton<SWorld>.Inst.GetGround(coords) is CItem_GroundMineral groundM)
                {
                    mineralsCounter[groundM.id]++;
                    mineralsSum[groundM.id] += GHexes.groundData[i, j];
                }
                SSingleton<SWorld_Generation>.Inst.CheckMountainFlag(coords);
            }
        }
        string outPut = "\t- " + SDebug.Tabs + "Minerals found on planet " + GPlanet.name + ":";
        foreach (var item in GItems.items)
        {
            if (item != null && mineralsCounter[item.id] != 0)
            {
                // nbPerHex uses integer division, e.g. 12000 over 7 hexes prints 1714; the check
                // above keeps the divisor non-zero.
                outPut += "\n- nbHex=" + mineralsCounter[item.id] + "\t nbMinerals=" + mineralsSum[item.id] + "\t nbPerHex=" + (mineralsSum[item.id] / mineralsCounter[item.id]) + "\t item=" + item.codeName;
                if (mineralsSum[item.id] < 5000)
                {
                    SWorld_GenerationLua.GenerateOre_Depleted(item as CItem_GroundMineral, 20000);
                }
            }
        }
        Debug.Log(outPut);
    }
    #endregion
}
