/*
 * Keeps the world's data as static references to the arrays handed over by the Dll_Init* calls.
 * World generation, the per-frame water simulation, texture and mesh filling, and way search all
 * work directly on those arrays, so the caller sees the results in its own arrays. The generation
 * steps depend on each other's scratch data: Dll_InitGenData allocates it, and the plate centre
 * and border steps fill plates and frontiers. Dll_ComputeFrontiersAlt then classifies the frontier
 * pairs and distances that rivers, plains, mountains and volcanoes read, and Dll_DeleteTempData
 * drops it all, so it comes last. The version grid and the ver counter mark visited hexes for each
 * search.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Flag = GHexes.Flag;

// The game's "native" plug-in written in C#: world generation (tectonic plates, plains, mountains, rivers, craters, volcanoes),
// hexes standards/positions/normals, water simulation and waterflow, world textures, terrain blocks meshes and A* for ways.
// Works on the arrays handed over by the Dll_Init* calls (GetPtr hands over the array itself, At maps it back).
public static class SDll
{
    // GWorld
    static float altMaxMountain, altMaxAbsolute, angleMountain, radius, triBeta;
    /// <summary>
    /// ver is the last stamp taken for the version grid: Disk, river tracing, volcano smoothing and
    /// A* each take fresh values, so stamps left by earlier searches never match and the grid needs
    /// no clearing.
    /// </summary>
    static int nbSlices, sliceWidth, seed, ver;
    static bool debugColors;
    static int2 size;
    /// <summary>
    /// rowsMin/rowsMax are indexed by column and bound the valid rows for Dll_GenerateBlock;
    /// sliceLeft/sliceRight are indexed by distance from the middle row and bound the columns
    /// inside a slice.
    /// </summary>
    static int[] rowsMin, rowsMax, sliceLeft, sliceRight;

    // GHexes
    static Flag[,] flags;
    static Vector3[,] pos, upVector, normal;
    /// <summary>
    /// temp is scratch shared by Smooth and the plate growth in Dll_CreatePlatesBorders; pf_G and
    /// pf_ParentDir are written by Dll_FindWayAStar.
    /// </summary>
    static float[,] altitude, slopeMax, water, pf_G, temp, waterflow;
    static byte[,] groundId, contentId, pf_ParentDir;
    static ushort[,] groundData;
    static uint[,] contentData;
    static int[,] version;
    static Color[,] debug;
    /// <summary>
    /// Filled by Dll_Compute_HexesStandards with coordinates packed by SMisc.CoordToInt, in a
    /// seeded shuffled order.
    /// </summary>
    static uint[] indexesRandom;
    /// <summary>
    /// Null until Dll_Compute_HexesStandards runs, and reset by Dll_InitGHexes; the methods looping
    /// over it need that call first, and Dll_UpdateWaterSimu returns 0 while it is null.
    /// </summary>
    static int2[] hexes; // all hexes, column by column

    // GView, GWater, items, options
    static float rockRandomness, colorVariation;
    static int nbColorsGround;
    static float[] colorsAltitudes;
    static CColor[] colorsGround;
    static CColor colorSand;
    static float waterInGroundInitial, waterStartTemp, waterEndTemp, rainSpeedMin, rainSpeedMountains, rainSpeedCloudMult, groundWaterEvaporationSpeed, waterEvaporationSpeed;
    static float[,] clouds;
    static CItemDll[] items;
    /// <summary>
    /// Both stay 1 until Dll_ApplyOptions; mountainsModifier divides the mountain ratio in
    /// Dll_ComputeFrontiersAlt.
    /// </summary>
    static float waterMult = 1, mountainsModifier = 1;
    /// <summary>
    /// Set by Dll_GenerateTextures_V2 and used for the world UVs in Dll_GenerateBlock.
    /// </summary>
    static int textureSize = 1;

    static readonly SWorld _world = new SWorld();
    /// <summary>
    /// Neis writes up to seven neighbours into these buffers; _neis2 lets DirOfParent list
    /// neighbours while Dll_FindWayAStar is still reading _neis.
    /// </summary>
    static readonly int2[] _neis = new int2[7], _neis2 = new int2[7];
    /// <summary>
    /// Last water amount reported per hex through the WaterChanged flag; cloned from water on the
    /// first simulation step after Dll_InitGHexes drops it.
    /// </summary>
    static float[,] _waterShown;

    // ========================================================================
    // Pointers and init
    // ========================================================================
    public static IntPtr GetPtr(object data) => GCHandle.ToIntPtr(GCHandle.Alloc(data));

    /// <summary>
    /// Frees the GCHandle made by GetPtr after reading its target, so each pointer serves one At
    /// call; arrays come back as the caller's own arrays, so writes into them reach the caller.
    /// </summary>
    static T At<T>(IntPtr ptr)
    {
        GCHandle handle = GCHandle.FromIntPtr(ptr);
        T data = (T)handle.Target;
        handle.Free();
        return data;
    }

    /// <summary>
    /// debugColors_ is an int flag: any non-zero value turns on the plate colours written in
    /// Dll_CreatePlatesBorders.
    /// </summary>
    public static void Dll_InitGWorld(float altitudeMaxMountain, float altitudeMaxAbsolute, int nbSlices_, float angleMountain_, float worldRadius, int2 size_, IntPtr rowsMin_, IntPtr rowsMax_, float triBeta_, int sliceWidth_, IntPtr sliceRight_, IntPtr sliceLeft_, int seed_, int debugColors_, IntPtr hexesVersionCounter)
    {
        altMaxMountain = altitudeMaxMountain; altMaxAbsolute = altitudeMaxAbsolute; nbSlices = nbSlices_; angleMountain = angleMountain_;
        radius = worldRadius; size = size_; rowsMin = At<int[]>(rowsMin_); rowsMax = At<int[]>(rowsMax_); triBeta = triBeta_;
        sliceWidth = sliceWidth_; sliceRight = At<int[]>(sliceRight_); sliceLeft = At<int[]>(sliceLeft_);
        seed = seed_; debugColors = debugColors_ != 0; ver = At<int>(hexesVersionCounter);
    }

    public static void Dll_InitGHexes(IntPtr flags_, IntPtr pos_, IntPtr altitude_, IntPtr upVector_, IntPtr normal_, IntPtr slopeMax_, IntPtr groundId_, IntPtr groundData_, IntPtr contentId_, IntPtr contentData_, IntPtr water_, IntPtr version_, IntPtr pf_G_, IntPtr pf_ParentDir_, IntPtr temp_, IntPtr debug_, IntPtr indexesRandom_, IntPtr waterflow_)
    {
        flags = At<Flag[,]>(flags_); pos = At<Vector3[,]>(pos_); altitude = At<float[,]>(altitude_); upVector = At<Vector3[,]>(upVector_);
        normal = At<Vector3[,]>(normal_); slopeMax = At<float[,]>(slopeMax_); groundId = At<byte[,]>(groundId_); groundData = At<ushort[,]>(groundData_);
        contentId = At<byte[,]>(contentId_); contentData = At<uint[,]>(contentData_); water = At<float[,]>(water_); version = At<int[,]>(version_);
        pf_G = At<float[,]>(pf_G_); pf_ParentDir = At<byte[,]>(pf_ParentDir_); temp = At<float[,]>(temp_); debug = At<Color[,]>(debug_);
        indexesRandom = At<uint[]>(indexesRandom_); waterflow = At<float[,]>(waterflow_);
        // A new set of hex arrays invalidates the hex list and the shown-water copy;
        // Dll_Compute_HexesStandards and the next water step rebuild them.
        hexes = null; _waterShown = null;
    }

    public static void Dll_InitGView(float rockRandomness_, int nbColors, IntPtr colorsGroundAltitudes, IntPtr colorsGround_, IntPtr colorSand_, float colorGroundVariation)
    {
        rockRandomness = rockRandomness_; colorVariation = colorGroundVariation;
        nbColorsGround = nbColors; colorsAltitudes = At<float[]>(colorsGroundAltitudes); colorsGround = At<CColor[]>(colorsGround_); colorSand = At<CColor>(colorSand_);
    }

    public static void Dll_InitGWater(float waterInGroundInitial_, IntPtr cloudsGrid, int2 cloudsGridSize, float waterStartTemp_, float waterEndTemp_, float rainSpeedMin_, float rainSpeedMountains_, float rainSpeedCloudMult_, float groundWaterEvaporationSpeed_, float waterEvaporationSpeed_)
    {
        waterInGroundInitial = waterInGroundInitial_; clouds = At<float[,]>(cloudsGrid); waterStartTemp = waterStartTemp_; waterEndTemp = waterEndTemp_;
        rainSpeedMin = rainSpeedMin_; rainSpeedMountains = rainSpeedMountains_; rainSpeedCloudMult = rainSpeedCloudMult_;
        groundWaterEvaporationSpeed = groundWaterEvaporationSpeed_; waterEvaporationSpeed = waterEvaporationSpeed_;
    }

    public static void Dll_InitGItemsCPP(IntPtr itemsDll) => items = At<CItemDll[]>(itemsDll);

    public static void Dll_ApplyOptions(float waterInGroundInitialMult, float mountainsModifier_)
    {
        waterMult = waterInGroundInitialMult;
        mountainsModifier = mountainsModifier_;
    }

    // ========================================================================
    // Helpers
    // ========================================================================
    static int Neis(int2 c, int2[] buffer) => _world.GetNeighborsCoords(c, buffer, true);
    /// <summary>
    /// Flag tests and edits on the hex's bit set; Set clears the bits when value is false.
    /// </summary>
    static bool Has(int2 c, Flag f) => (flags[c.x, c.y] & f) != 0;
    static void Set(int2 c, Flag f, bool value) { if (value) flags[c.x, c.y] |= f; else flags[c.x, c.y] &= ~f; }
    /// <summary>
    /// The two MountainModel flags hold a type from 0 to 3, Model0 as the value 2 and Model1 as 1;
    /// SetMountainType keeps only the two low bits of the type it gets.
    /// </summary>
    static int MountainType(int2 c) => (Has(c, Flag.MountainModel0) ? 2 : 0) + (Has(c, Flag.MountainModel1) ? 1 : 0);
    static void SetMountainType(int2 c, int type) { Set(c, Flag.MountainModel0, (type & 2) != 0); Set(c, Flag.MountainModel1, (type & 1) != 0); }
    /// <summary>
    /// Returns by ref, so the item struct is read in place inside items.
    /// </summary>
    static ref CItemDll Item(int id) => ref items[id];
    static float Ground(int2 c) => altitude[c.x, c.y] + (contentId[c.x, c.y] > 0 ? Item(contentId[c.x, c.y]).damHeight : 0); // dams raise the ground seen by the water

    static float Hash(int x, int y, int z)
    {
        // Multiplications wrap around in 32 bits, the xor-shift steps mix high bits into low ones,
        // and dividing by 2^32 maps the result into [0, 1); the seed changes the pattern per
        // world.
        uint h = (uint)(x * 374761393 + y * 668265263 + z * 1274126177 + seed * 144665);
        h = (h ^ (h >> 13)) * 1274126177;
        return (h ^ (h >> 16)) / 4294967296f;
    }

    // Value noise in [-1, 1], smooth at scale 1
    static float Noise(Vector3 p)
    {
        // Hashes at the eight lattice corners around p are blended with smoothstep weights S(t) =
        // t²(3 - 2t); for p.x = 0.5 the weight along x is 0.5.
        int x0 = (int)Math.Floor(p.x), y0 = (int)Math.Floor(p.y), z0 = (int)Math.Floor(p.z);
        float S(float t) => t * t * (3 - 2 * t);
        float fx = S(p.x - x0), fy = S(p.y - y0), fz = S(p.z - z0);
        float L(float a, float b, float t) => a + (b - a) * t;
        float Y(int j, int k) => L(Hash(x0, y0 + j, z0 + k), Hash(x0 + 1, y0 + j, z0 + k), fx);
        return 2 * L(L(Y(0, 0), Y(1, 0), fy), L(Y(0, 1), Y(1, 1), fy), fz) - 1;
    }
    /// <summary>
    /// Scaling the unit up vector by radius/wavelength makes one noise cell about wavelength hexes
    /// wide; the octave offset moves each layer to other lattice cells.
    /// </summary>
    static float NoiseAt(int2 c, float wavelength, int octave) => Noise(upVector[c.x, c.y] * (radius / wavelength) + new Vector3(octave * 17.3f, 0, 0));

    static Vector3 ComputeUpVector(int x, int y)
    {
        // Latitude grows by triBeta per row from the middle row and is clamped at the poles; with
        // size.y = 100, row 50 has latitude 0.
        double lat = Math.Clamp((y - size.y / 2) * (double)triBeta, -Math.PI / 2, Math.PI / 2);
        int slice = x / sliceWidth;
        double hexAngle = 2 * Math.Asin(0.5 / (radius * Math.Cos(lat))); // width of one hex on this row (same as SWorld.GetCoordsOnSphere_FromPos)
        // Near the poles 0.5/(radius·cos lat) exceeds 1 and Asin gives NaN; the hex width is then
        // 0, placing the hex at the slice centre angle.
        if (double.IsNaN(hexAngle)) hexAngle = 0;
        // Longitude is the slice centre angle plus the column's offset from the slice centre in
        // hex widths; odd rows shift by half a hex to sit between even rows.
        double alpha = (slice + 0.5) * 2 * Math.PI / nbSlices + (x - (int)((slice + 0.5) * sliceWidth) + (y % 2 != 0 ? 0.5 : 0)) * hexAngle;
        return new Vector3((float)(Math.Cos(lat) * Math.Cos(alpha)), (float)Math.Sin(lat), (float)(Math.Cos(lat) * Math.Sin(alpha)));
    }

    // Hexes around center within a distance (in hexes, measured on the sphere)
    static List<int2> Disk(int2 center, float range)
    {
        // Breadth-first growth from the centre: each hex is stamped when first seen, so hexes out
        // of range are tested once and never expanded, giving the connected part of the disk
        // around the centre.
        var list = new List<int2> { center };
        int v = ++ver;
        version[center.x, center.y] = v;
        for (int i = 0; i < list.Count; i++)
        {
            int n = Neis(list[i], _neis);
            for (int j = 0; j < n; j++)
            {
                int2 c = _neis[j];
                // Neighbour entries with a negative x stand for no hex and are skipped.
                if (c.x < 0 || version[c.x, c.y] == v) continue;
                version[c.x, c.y] = v;
                if (Dist(center, c) <= range) list.Add(c);
            }
        }
        return list;
    }
    /// <summary>
    /// Chord length between the unit up vectors, scaled by the radius.
    /// </summary>
    static float Dist(int2 a, int2 b) => (upVector[a.x, a.y] - upVector[b.x, b.y]).magnitude * radius;

    static void Smooth(Func<int2, bool> filter, int passes)
    {
        // Each pass writes new altitudes into temp and copies them back after, so every hex
        // averages its neighbours' old values; a hex moves halfway to the neighbours' mean, e.g.
        // 10 with a mean of 4 becomes 7.
        for (int p = 0; p < passes; p++)
        {
            foreach (int2 c in hexes)
            {
                if (!filter(c)) continue;
                int n = Neis(c, _neis);
                float sum = 0;
                for (int j = 0; j < n; j++) sum += altitude[_neis[j].x, _neis[j].y];
                temp[c.x, c.y] = 0.5f * altitude[c.x, c.y] + 0.5f * sum / n;
            }
            foreach (int2 c in hexes)
                if (filter(c)) altitude[c.x, c.y] = temp[c.x, c.y];
        }
    }

    // ========================================================================
    // Hexes standards, positions, normals
    // ========================================================================
    // Flags IsHex / IsHexStandard (6 neighbours at the plain offsets) / IsHex6Neighbors, up vectors, and the hexes in random order (indexesRandom)
    public static int Dll_Compute_HexesStandards()
    {
        // Columns are the outer loop, so hexes ends up column by column.
        var list = new List<int2>(indexesRandom.Length);
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                var c = new int2(x, y);
                // The three flags are cleared first so every cell is reclassified, including those
                // outside any slice.
                flags[x, y] &= ~(Flag.IsHex | Flag.IsHexStandard | Flag.IsHex6Neighbors);
                // Rows are mirrored about the middle row, so both hemispheres use the slice bounds
                // at the same distance from it.
                int row = Math.Abs(y - size.y / 2), xInSlice = x % sliceWidth;
                if (xInSlice < sliceLeft[row] || xInSlice > sliceRight[row]) continue; // outside the hexes of this row in the slice

                flags[x, y] |= Flag.IsHex;
                upVector[x, y] = ComputeUpVector(x, y);
                list.Add(c);

                int n = Neis(c, _neis); // full computation, as the standard flag is cleared
                // am0 is 1 on odd rows: the standard order is east, the two hexes of row y+1,
                // west, then the two of row y-1, with odd rows shifted half a hex right; any other
                // layout is not standard.
                int am0 = y % 2, am1 = 1 - am0;
                bool standard = n == 6 && _neis[0] == new int2(x + 1, y) && _neis[1] == new int2(x + am0, y + 1) && _neis[2] == new int2(x - am1, y + 1)
                    && _neis[3] == new int2(x - 1, y) && _neis[4] == new int2(x - am1, y - 1) && _neis[5] == new int2(x + am0, y - 1);
                Set(c, Flag.IsHex6Neighbors, n == 6);
                Set(c, Flag.IsHexStandard, standard);
            }
        }

        // Copied before the shuffle, so hexes keeps column order while list is shuffled.
        hexes = list.ToArray();
        // Fisher–Yates shuffle seeded with the world seed, so one seed gives one order.
        var rnd = new System.Random(seed);
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = rnd.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
        // Only as many hexes as indexesRandom holds are written.
        for (int i = 0; i < list.Count && i < indexesRandom.Length; i++)
            indexesRandom[i] = (uint)SMisc.CoordToInt(list[i]);
        return hexes.Length;
    }

    /// <summary>
    /// Needs up vectors and altitudes; each position is the up vector scaled to radius plus
    /// altitude.
    /// </summary>
    public static void Dll_Compute_HexesPos()
    {
        foreach (int2 c in hexes)
            pos[c.x, c.y] = upVector[c.x, c.y] * (radius + altitude[c.x, c.y]);
    }

    // Normal = mean of the triangles with the neighbours, slopeMax = steepest angle to a neighbour (degrees)
    public static void Dll_Compute_HexesNormal()
    {
        foreach (int2 c in hexes)
        {
            Vector3 p = pos[c.x, c.y], norm = Vector3.zero;
            float slope = 0;
            int n = Neis(c, _neis);
            for (int i = 0; i < n; i++)
            {
                Vector3 p1 = pos[_neis[i].x, _neis[i].y], p2 = pos[_neis[(i + 1) % n].x, _neis[(i + 1) % n].y];
                // The cross product of the edges to two consecutive neighbours gives a unit face
                // normal; the stored normal is their mean.
                norm += Vector3.Cross(p - p2, p - p1).normalized;
                // The angle between up (p) and an edge is 90 on flat ground, so its distance from
                // 90 is the slope: 80 or 100 both give 10 degrees.
                slope = Math.Max(slope, Math.Abs(Vector3.Angle(p, p1 - p) - 90));
            }
            normal[c.x, c.y] = norm / n;
            slopeMax[c.x, c.y] = slope;
        }
    }

    // Mountains are the steep hexes: flag + ground item of their mountain type (or, from a save, the flag from the ground item)
    public static void Dll_Compute_MoutainAreas_FromContentData(float angleMountain_, int nbMountains, IntPtr mountainsId, bool isLoadingFromSave)
    {
        int[] ids = At<int[]>(mountainsId);
        foreach (int2 c in hexes)
        {
            int content = contentId[c.x, c.y];
            // Content keeps a hex from being a mountain unless it is empty or auto-destructible;
            // nbMountains > 0 also keeps the modulo below away from zero.
            bool mountain = nbMountains > 0 && slopeMax[c.x, c.y] >= angleMountain_ && (content == 0 || Item(content).isDestructibleAuto != 0);
            Set(c, Flag.IsMountain, mountain);
            if (!mountain) continue;
            // The mountain type picks a mountain ground id, wrapping when there are fewer ids:
            // type 3 with 2 ids takes ids[1].
            groundId[c.x, c.y] = (byte)ids[MountainType(c) % nbMountains];
            // 1 marks a fresh mountain hex; Dll_Compute_MountainsHexa7 refines it.
            groundData[c.x, c.y] = 1;
        }
    }

    // Mountain ground data: 1 border, 2 inside, 3/5 plateau centre, 4/6 its neighbours (as SWorld_Generation.Recompute_Mountains7Hexa)
    public static void Dll_Compute_MountainsHexa7()
    {
        foreach (int2 c in hexes)
        {
            // First pass: 1 for mountains touching a non-mountain neighbour, 2 for mountains
            // surrounded by mountains.
            if (!Has(c, Flag.IsMountain)) continue;
            int n = Neis(c, _neis);
            ushort borders = 2;
            for (int j = 0; j < n; j++)
                if (!Has(_neis[j], Flag.IsMountain)) borders = 1;
            groundData[c.x, c.y] = borders;
        }
        foreach (int2 c in hexes)
        {
            // A hex still at 2 has only mountain neighbours, holding 1 or 2 unless an earlier
            // plateau in this loop set them to 3–6; those are skipped and block nearby plateaus.
            if (!Has(c, Flag.IsMountain) || groundData[c.x, c.y] != 2) continue;
            bool allInside = true, plateau = true;
            int n = Neis(c, _neis);
            // The loop stops at the first failing neighbour; allInside is only used when every
            // neighbour was checked.
            for (int j = 0; j < n && plateau; j++)
            {
                int2 nc = _neis[j];
                if (groundData[nc.x, nc.y] != 2) allInside = false;
                // A plateau needs every neighbour within 3 of the hex's altitude and none already
                // part of a plateau.
                if (groundData[nc.x, nc.y] > 2 || Math.Abs(altitude[c.x, c.y] - altitude[nc.x, nc.y]) > 3f) plateau = false;
            }
            if (!plateau) continue;
            // 5 and 6 when all neighbours are inside the mountain, 3 and 4 when a border hex
            // touches it.
            groundData[c.x, c.y] = (ushort)(allInside ? 5 : 3);
            for (int j = 0; j < n; j++) groundData[_neis[j].x, _neis[j].y] = (ushort)(allInside ? 6 : 4);
        }
    }

    // ========================================================================
    // Altitude generation: tectonic plates
    // ========================================================================
    class Pair { public int a, b, kind, type; public float conv, height, width, meanHeight; } // kind: 0 flat/rift, 1 hills, 2 mountains

    /// <summary>
    /// Seeded in Dll_InitGenData, so the same seed and call order give the same world.
    /// </summary>
    static System.Random _rnd;
    static int2[] _platesCenter;
    static float[] _platesHeight;
    static Vector3[] _platesMove;
    /// <summary>
    /// _plate is the plate index per hex; _near is the index in _pairs of the nearest frontier
    /// pair, -1 before it is set.
    /// </summary>
    static int[,] _plate, _near;
    /// <summary>
    /// _frontierDist counts steps to the nearest frontier hex; _riverCarve is the depth cut for
    /// river beds.
    /// </summary>
    static float[,] _frontierDist, _riverCarve;
    static List<Pair> _pairs;
    static List<int2> _frontier;
    static List<List<int2>> _rivers;
    static List<int2> _volcanoesHexes;

    /// <summary>
    /// Allocates generation scratch sized to the grid and resets altitude and mountain flags of
    /// every hex; needs hexes.
    /// </summary>
    public static void Dll_InitGenData()
    {
        _rnd = new System.Random(seed);
        _plate = new int[size.x, size.y];
        _near = new int[size.x, size.y];
        _frontierDist = new float[size.x, size.y];
        _riverCarve = new float[size.x, size.y];
        _pairs = new List<Pair>();
        _frontier = new List<int2>();
        _rivers = new List<List<int2>>();
        _volcanoesHexes = new List<int2>();
        foreach (int2 c in hexes)
        {
            altitude[c.x, c.y] = 0;
            SetMountainType(c, 0);
            Set(c, Flag.IsMountain, false);
        }
    }

    // Random plate centres, each with a base height and a drift direction. Returns the number of plates.
    public static int Dll_CreatePlatesCenters_v2(int hexesVersionCounter)
    {
        if (!SStore.Inst.OwnsApp()) return 0; // the plug-in generates only for an owned copy: the caller reports STEAM_ERROR
        // ver is raised to the caller's counter so new stamps stay above any already used.
        ver = Math.Max(ver, hexesVersionCounter);
        // One plate per 40000 hexes, kept between 8 and 40: 1,000,000 hexes give 25 plates,
        // 100,000 give 8.
        int nb = Math.Clamp(hexes.Length / 40000, 8, 40);
        _platesCenter = new int2[nb];
        _platesHeight = new float[nb];
        _platesMove = new Vector3[nb];
        for (int i = 0; i < nb; i++)
        {
            int2 c = _platesCenter[i] = hexes[_rnd.Next(hexes.Length)];
            // Base heights range from 0.5 to 4.5.
            _platesHeight[i] = 0.5f + 4f * (float)_rnd.NextDouble();
            Vector3 up = upVector[c.x, c.y], random = new Vector3((float)_rnd.NextDouble() - 0.5f, (float)_rnd.NextDouble() - 0.5f, (float)_rnd.NextDouble() - 0.5f);
            // Crossing the up vector with a random vector gives a unit drift tangent to the sphere
            // at the centre.
            _platesMove[i] = Vector3.Cross(up, random).normalized;
        }
        return nb;
    }

    // Plates grow from their centres (shortest paths with random costs per hex, for irregular borders). Frontier hexes are kept with the plates pair.
    public static void Dll_CreatePlatesBorders()
    {
        var open = new PriorityQueue<int2, float>();
        // temp holds the best growth distance per hex; each hex starts unreached with plate -1.
        foreach (int2 c in hexes) { _plate[c.x, c.y] = -1; temp[c.x, c.y] = float.MaxValue; }
        for (int i = 0; i < _platesCenter.Length; i++)
        {
            int2 c = _platesCenter[i];
            _plate[c.x, c.y] = i;
            temp[c.x, c.y] = 0;
            open.Enqueue(c, 0);
        }
        while (open.TryDequeue(out int2 c, out float d))
        {
            // Queue entries superseded by a shorter distance are skipped when dequeued.
            if (d > temp[c.x, c.y]) continue;
            int n = Neis(c, _neis);
            for (int j = 0; j < n; j++)
            {
                int2 nc = _neis[j];
                // Step cost is 1, plus a hash term in [0, 1.5), plus noise in [-1, 1], so between
                // 0 and 3.5 and never negative; a hex's first dequeue is therefore final, and the
                // noise bends the borders.
                float nd = d + 1 + 1.5f * Hash(nc.x, nc.y, 1) + NoiseAt(nc, 60, 1);
                if (nd >= temp[nc.x, nc.y]) continue;
                temp[nc.x, nc.y] = nd;
                _plate[nc.x, nc.y] = _plate[c.x, c.y];
                open.Enqueue(nc, nd);
            }
        }

        // Maps each unordered plate pair to its index in _pairs, so both sides of a border share
        // one Pair.
        var pairsIndex = new Dictionary<(int, int), int>();
        foreach (int2 c in hexes)
        {
            int p = _plate[c.x, c.y], n = Neis(c, _neis);
            _near[c.x, c.y] = -1;
            for (int j = 0; j < n; j++)
            {
                int q = _plate[_neis[j].x, _neis[j].y];
                if (q == p) continue;
                // The lower plate comes first: plates 5 and 2 give (2, 5) from either side.
                var key = (Math.Min(p, q), Math.Max(p, q));
                if (!pairsIndex.TryGetValue(key, out int pi))
                {
                    pairsIndex[key] = pi = _pairs.Count;
                    _pairs.Add(new Pair { a = key.Item1, b = key.Item2 });
                }
                // Only the first neighbour of another plate counts, so a hex joins the frontier
                // once, with that pair.
                _near[c.x, c.y] = pi;
                _frontier.Add(c);
                break;
            }
            // Each plate gets a colour hashed from its index.
            if (debugColors)
                debug[c.x, c.y] = new Color(Hash(p, 0, 2), Hash(p, 0, 3), Hash(p, 0, 4), 1);
        }
    }

    // Converging plates raise mountain ranges (mountainRatio of the frontiers, more with the mountains option), then hills (transitionRatio), others are flat or rifts.
    // Computes for every hex the distance to its nearest frontier.
    public static void Dll_ComputeFrontiersAlt(float mountainRatio, float transitionRatio, int normalMountainCount)
    {
        foreach (Pair pair in _pairs)
        {
            Vector3 dir = (upVector[_platesCenter[pair.b].x, _platesCenter[pair.b].y] - upVector[_platesCenter[pair.a].x, _platesCenter[pair.a].y]).normalized;
            // conv is positive when a drifts towards b faster than b drifts towards a; a random
            // 0–0.3 is added.
            pair.conv = Vector3.Dot(_platesMove[pair.a] - _platesMove[pair.b], dir) + 0.3f * (float)_rnd.NextDouble();
            pair.meanHeight = 0.5f * (_platesHeight[pair.a] + _platesHeight[pair.b]);
        }
        var sorted = new List<Pair>(_pairs);
        // Sorted by decreasing convergence: the most converging pairs become mountains, the next
        // hills, the rest flat.
        sorted.Sort((p, q) => q.conv.CompareTo(p.conv));
        // With 30 pairs, a ratio of 0.2 and a modifier of 1, 6 pairs become ranges; a modifier of
        // 0.5 doubles the ratio to 0.4, giving 12; the ratio is clamped to 1.
        int nbMountains = (int)(Mathf.Clamp01(mountainRatio / mountainsModifier) * sorted.Count);
        int nbHills = (int)(transitionRatio * sorted.Count);
        for (int i = 0; i < sorted.Count; i++)
        {
            Pair pair = sorted[i];
            pair.kind = i < nbMountains ? 2 : i < nbMountains + nbHills ? 1 : 0;
            // A count of 0 or less gives type 0.
            pair.type = _rnd.Next(Math.Max(1, normalMountainCount));
            // Mountains rise to 40–100% of altMaxMountain, hills to 1.5–4, flat pairs to 0.
            pair.height = pair.kind == 2 ? altMaxMountain * (0.4f + 0.6f * (float)_rnd.NextDouble()) : pair.kind == 1 ? 1.5f + 2.5f * (float)_rnd.NextDouble() : 0;
            // Mountain width grows with height: a height of 40 gives 20 hexes; other pairs use 25.
            pair.width = pair.kind == 2 ? 6 + 0.35f * pair.height : 25;
        }

        // Breadth-first search from all frontier hexes at once: each hex gets its step count to
        // the nearest frontier and copies _near from the hex that reached it.
        var queue = new Queue<int2>();
        foreach (int2 c in hexes) _frontierDist[c.x, c.y] = -1;
        foreach (int2 c in _frontier) { _frontierDist[c.x, c.y] = 0; queue.Enqueue(c); }
        while (queue.Count > 0)
        {
            int2 c = queue.Dequeue();
            int n = Neis(c, _neis);
            for (int j = 0; j < n; j++)
            {
                int2 nc = _neis[j];
                if (_frontierDist[nc.x, nc.y] >= 0) continue;
                _frontierDist[nc.x, nc.y] = _frontierDist[c.x, c.y] + 1;
                _near[nc.x, nc.y] = _near[c.x, c.y];
                queue.Enqueue(nc);
            }
        }
    }

    // Rivers start on hills/mountains frontiers and wander away from them, into the plates
    public static void Dll_CreateRiverLines_v2()
    {
        // Up to four rivers per plate, with ten attempts per wanted river.
        int nbRivers = _platesCenter.Length * 4;
        // One stamp for the whole call, so a hex used by one river is not taken by another.
        int v = ++ver;
        for (int r = 0; r < nbRivers * 10 && _rivers.Count < nbRivers && _frontier.Count > 0; r++)
        {
            int2 c = _frontier[_rnd.Next(_frontier.Count)];
            // Starts only on hill or mountain frontiers not yet used.
            if (_pairs[_near[c.x, c.y]].kind == 0 || version[c.x, c.y] == v) continue;
            var line = new List<int2> { c };
            version[c.x, c.y] = v;
            // At most 300 steps per river.
            for (int step = 0; step < 300; step++)
            {
                int n = Neis(c, _neis), best = -1;
                float bestScore = float.MinValue;
                for (int j = 0; j < n; j++)
                {
                    int2 nc = _neis[j];
                    // Favours the neighbour farthest from the frontier, with up to 1.5 of
                    // randomness so lines wander; only unused hexes of the same plate qualify.
                    float score = _frontierDist[nc.x, nc.y] - _frontierDist[c.x, c.y] + 1.5f * (float)_rnd.NextDouble();
                    if (version[nc.x, nc.y] != v && _plate[nc.x, nc.y] == _plate[c.x, c.y] && score > bestScore) { bestScore = score; best = j; }
                }
                if (best < 0 || _frontierDist[_neis[best].x, _neis[best].y] < _frontierDist[c.x, c.y]) break; // reached the plate heart
                c = _neis[best];
                version[c.x, c.y] = v;
                line.Add(c);
            }
            _rivers.Add(line);
        }
    }

    // The river flow grows along its line: the bed is carved deeper downstream
    public static void Dll_ComputeRiverFlow()
    {
        foreach (List<int2> line in _rivers)
            for (int i = 0; i < line.Count; i++)
                _riverCarve[line[i].x, line[i].y] = Math.Max(_riverCarve[line[i].x, line[i].y], Math.Min(0.8f, 0.3f + 0.005f * i));
    }

    /// <summary>
    /// Falloff (1 - x²)²: 1 at x = 0, 0.5625 at x = 0.5, 0 from x = 1 on.
    /// </summary>
    static float Bump(float x) => x >= 1 ? 0 : (1 - x * x) * (1 - x * x);

    // Plains: plate height (blended with the neighbour plate near frontiers) + noise + hills, rifts, river beds
    public static void Dll_ComputeHeights_Plains()
    {
        foreach (int2 c in hexes)
        {
            Pair pair = _pairs[_near[c.x, c.y]];
            // s goes from 0 on the frontier to 1 at 30 hexes: near the border the height is the
            // two plates' mean, deep inside it is the plate's own height, so plates meet without a
            // step.
            float fd = _frontierDist[c.x, c.y], s = Mathf.SmoothStep(0, 1, fd / 30);
            // Two noise octaves, 90 and 30 hexes wide, add up to ±3.3.
            float h = Mathf.Lerp(pair.meanHeight, _platesHeight[_plate[c.x, c.y]], s) + 2.5f * NoiseAt(c, 90, 2) + 0.8f * NoiseAt(c, 30, 3);
            // Hill pairs add a bump of their height over 25 hexes; diverging pairs that are not
            // hills sink by up to 1.2 within 10 hexes; mountain pairs add nothing here.
            if (pair.kind == 1) h += pair.height * Bump(fd / pair.width);
            else if (pair.conv < 0) h -= 1.2f * Bump(fd / 10);
            // River beds are cut before clamping, so the result stays within [0, altMaxAbsolute].
            altitude[c.x, c.y] = Mathf.Clamp(h - _riverCarve[c.x, c.y], 0, altMaxAbsolute);
        }
    }

    /// <summary>
    /// True for hexes nearer to a mountain frontier than its range width; it splits plains from
    /// ranges for smoothing and mountain heights.
    /// </summary>
    static bool IsMountainZone(int2 c)
    {
        Pair pair = _pairs[_near[c.x, c.y]];
        return pair.kind == 2 && _frontierDist[c.x, c.y] < pair.width;
    }

    public static void Dll_SmoothPlains_v2() => Smooth(c => !IsMountainZone(c), 2);

    // Mountain ranges along converging frontiers: ridge profile with peaks and passes
    public static void Dll_ComputeHeights_Mountains()
    {
        foreach (int2 c in hexes)
        {
            if (!IsMountainZone(c)) continue;
            Pair pair = _pairs[_near[c.x, c.y]];
            // Ridge profile: 1 on the frontier, about 0.35 halfway out, 0 at the zone edge.
            float ridge = (float)Math.Pow(1 - _frontierDist[c.x, c.y] / pair.width, 1.5);
            // Noise at or below -0.625 gives 0, at or above 0.625 gives 1.
            float peaks = Mathf.Clamp01(0.5f + 0.8f * NoiseAt(c, 20, 4)); // 0 at the passes
            // The range is added on top of the plains height, capped at altMaxAbsolute.
            altitude[c.x, c.y] = Math.Min(altMaxAbsolute, altitude[c.x, c.y] + pair.height * ridge * peaks);
        }
    }

    public static void Dll_SmoothMountains_v2() => Smooth(IsMountainZone, 1);

    // Each hex takes the mountain type of its nearest frontier (kept in the MountainModel flags)
    public static void Dll_ExpandMountainsId()
    {
        // Every hex, plains included, gets a type; volcanoes later overwrite it on their disks.
        foreach (int2 c in hexes)
            SetMountainType(c, _pairs[_near[c.x, c.y]].type);
    }

    // Impact craters: bowls with a raised rim
    public static void Dll_GenerateCraters_v2()
    {
        // One crater per 150000 hexes, at least 3: 600,000 hexes give 4.
        int nb = Math.Max(3, hexes.Length / 150000);
        for (int i = 0; i < nb; i++)
        {
            int2 center = hexes[_rnd.Next(hexes.Length)];
            // Radius 3–12 hexes; with r = 8 the bowl is 2 deep and the rim 0.96 high.
            float r = 3 + 9 * (float)_rnd.NextDouble(), depth = 0.25f * r, rim = 0.12f * r;
            foreach (int2 c in Disk(center, 1.6f * r))
            {
                float d = Dist(center, c) / r;
                // Inside the radius the change runs along d² from -depth at the centre to +rim at
                // the edge; outside it, the rim decays as exp(-4(d - 1)), to about 9% of rim at
                // the disk edge of 1.6 r.
                float delta = d < 1 ? Mathf.Lerp(-depth, rim, d * d) : rim * (float)Math.Exp(-4 * (d - 1));
                altitude[c.x, c.y] = Mathf.Clamp(altitude[c.x, c.y] + delta, 0, altMaxAbsolute);
            }
        }
    }

    // Volcanoes: cones with a crater, away from mountain ranges, of the volcano mountain type
    public static void Dll_GenerateVolcanos_v2(int volcanoIndex)
    {
        // One volcano per 400000 hexes, at least 2; at most 1000 draws, so fewer may be placed.
        int nb = Math.Max(2, hexes.Length / 400000);
        for (int i = 0, tries = 0; i < nb && tries < 1000; tries++)
        {
            int2 center = hexes[_rnd.Next(hexes.Length)];
            // Centres within twice the width of a mountain frontier are rejected.
            if (_pairs[_near[center.x, center.y]].kind == 2 && _frontierDist[center.x, center.y] < 2 * _pairs[_near[center.x, center.y]].width) continue;
            i++;
            // Radius 5–9 hexes, height 50–80% of altMaxMountain, measured from the centre's
            // current altitude.
            float r = 5 + 4 * (float)_rnd.NextDouble(), height = altMaxMountain * (0.5f + 0.3f * (float)_rnd.NextDouble()), baseAlt = altitude[center.x, center.y];
            foreach (int2 c in Disk(center, r))
            {
                float d = Dist(center, c) / r;
                // The cone is h(1 - d) beyond d = 0.2; inside, the top dips from 0.8 h at d = 0.2
                // to 0.4 h at the centre, forming the crater.
                float cone = d < 0.2f ? height * (0.8f - 2 * (0.2f - d)) : height * (1 - d);
                // Taking the max keeps any higher existing ground.
                altitude[c.x, c.y] = Math.Min(altMaxAbsolute, Math.Max(altitude[c.x, c.y], baseAlt + cone));
                SetMountainType(c, volcanoIndex);
                // Hexes of overlapping volcanoes are listed twice, but Smooth loops over hexes and
                // only tests the stamp, so each is smoothed once.
                _volcanoesHexes.Add(c);
            }
        }
    }

    public static void Dll_SmoothVolcanoes()
    {
        // A fresh stamp marks volcano hexes, so the filter is one comparison.
        int v = ++ver;
        foreach (int2 c in _volcanoesHexes) version[c.x, c.y] = v;
        Smooth(c => version[c.x, c.y] == v, 1);
    }

    public static void Dll_DeleteTempData()
    {
        for (int x = 0; x < size.x; x++) altitude[x, 0] = altitude[x, size.y - 1] = 0; // poles rows stay flat
        // Drops all generation scratch; the generation steps need Dll_InitGenData again after
        // this.
        _rnd = null; _platesCenter = null; _platesHeight = null; _platesMove = null; _plate = _near = null;
        _frontierDist = _riverCarve = null; _pairs = null; _frontier = null; _rivers = null; _volcanoesHexes = null;
    }

    // ========================================================================
    // Water
    // ========================================================================
    // Simulates the hexes whose turn came since last frame (all hexes once per planet second). Returns the loop index (lower than before when a loop ended).
    public static int Dll_UpdateWaterSimu(double timeLastFrame, double time, float temperatureAverage, int2 mouseCoords, ref double waterInGroundEvaporated) // mouseCoords: not needed by the simulation
    {
        if (hexes == null) return 0;
        int n = hexes.Length;
        // Time is in planet seconds with one loop over all hexes per second, so k counts hex
        // turns: with 1000 hexes, from 2.3 to 2.5 s hexes 300 to 499 are simulated and 500 is
        // returned.
        long from = (long)(timeLastFrame * n), to = (long)(time * n);
        // After a long pause at most one full loop runs.
        from = Math.Max(from, to - n);
        // t01 is 0 at or below waterStartTemp and 1 at or above waterEndTemp.
        float t01 = Mathf.Clamp01((temperatureAverage - waterStartTemp) / (waterEndTemp - waterStartTemp));
        // Releasable ground water grows with warmth: t01 = 0.5 gives 0.125 + 0.09375 = 0.21875 of
        // the initial amount times its multiplier.
        double available = waterInGroundInitial * waterMult * (0.25f * t01 + 0.75f * t01 * t01 * t01); // as SRain.GetGroundWaterAvailable
        // The copy starts equal to the water, so only changes from now on raise WaterChanged.
        if (_waterShown == null) _waterShown = (float[,])water.Clone();
        for (long k = from; k < to; k++)
            SimuHex(hexes[(int)(k % n)], t01, available, ref waterInGroundEvaporated);
        return (int)(Math.Max(to, 0) % n);
    }

    static void SimuHex(int2 c, float t01, double available, ref double evaporated)
    {
        int x = c.x, y = c.y;
        // One cloud cell covers 10 × 10 hexes; the ref writes rain and evaporation straight into
        // the grid.
        ref float cloud = ref clouds[x / 10, y / 10];

        // Ground water released to the clouds as the planet warms, rain, evaporation
        if (evaporated < available)
        {
            // evaporated is carried by ref across every hex and call, so the total released never
            // exceeds available; each hex releases at most groundWaterEvaporationSpeed.
            double d = Math.Min(groundWaterEvaporationSpeed, available - evaporated);
            cloud += (float)d;
            evaporated += d;
        }
        if (water[x, y] > 0 && t01 > 0)
        {
            // Evaporation grows with t01 and never takes more than the hex holds.
            float e = Math.Min(water[x, y], waterEvaporationSpeed * t01);
            water[x, y] -= e;
            cloud += e;
        }
        if (cloud > 0)
        {
            // Rain has a minimum rate, grows with cloud density, is stronger on mountains and
            // never exceeds the cloud.
            float r = Math.Min(cloud, rainSpeedMin + rainSpeedCloudMult * cloud + (Has(c, Flag.IsMountain) ? rainSpeedMountains : 0));
            water[x, y] += r;
            cloud -= r;
        }

        int n = Neis(c, _neis);

        // Dam pumps move water from their inlet to their outlet
        int content = contentId[x, y];
        // Only content whose game item is a CItem_ContentDamPump with a non-negative pump speed
        // pumps.
        if (content > 0 && Item(content).damPumpSpeed >= 0 && GItems.items[content] is CItem_ContentDamPump pump)
        {
            int dir = pump.dataDirection.GetValue(contentData[x, y]) % n;
            // The outlet is the neighbour in the stored direction and the inlet the opposite one,
            // three steps round: direction 1 draws from neighbour 4.
            int2 inlet = _neis[(dir + 3) % n], outlet = _neis[dir];
            // Moves at most the pump speed, and no more than the inlet holds.
            float m = Math.Min(water[inlet.x, inlet.y], Item(content).damPumpSpeed);
            water[inlet.x, inlet.y] -= m;
            water[outlet.x, outlet.y] += m;
        }

        // Flow to the lower neighbours (surface = ground + dam + water), shared by height difference. Water proximity from the neighbours.
        float w = water[x, y], surface = Ground(c) + w, total = 0;
        Span<float> diff = stackalloc float[7];
        int nbLower = 0, proximity = w >= GWater.waterDepthMin ? 12 : 0;
        for (int j = 0; j < n; j++)
        {
            int2 nc = _neis[j];
            // How far this hex's surface stands above each neighbour's ground plus water; 0 for
            // higher neighbours.
            diff[j] = Math.Max(0, surface - Ground(nc) - water[nc.x, nc.y]);
            total += diff[j];
            if (diff[j] > 0) nbLower++;
            int p = Proximity(flags[nc.x, nc.y]);
            // A water neighbour (12) gives 4, others pass their level minus one, so levels fall 4,
            // 3, 2, 1 away from water and 0 beyond; a hex deep enough in water is 12 itself.
            proximity = Math.Max(proximity, p == 12 ? 4 : p - 1);
        }
        if (total > 0 && w > 1e-6f)
        {
            // At most half the mean drop over this hex and its lower neighbours leaves per step:
            // with 1 of water and drops of 1 and 2 to two neighbours, min(1, 0.5·3/3) = 0.5
            // leaves, split 1/3 and 2/3.
            float moved = Math.Min(w, 0.5f * total / (nbLower + 1));
            water[x, y] -= moved;
            for (int j = 0; j < n; j++)
            {
                if (diff[j] <= 0) continue;
                water[_neis[j].x, _neis[j].y] += moved * diff[j] / total;
            }
        }
        Touch(c); // every hex is simulated once per loop, so its changes from any source are seen here

        // Water proximity: 12 = water, then 4..1 with the distance (WaterProximity1..4 flags = bits 8, 4, 2, 1); containerships path
        Flag f = flags[x, y] & ~(Flag.WaterProximity1 | Flag.WaterProximity2 | Flag.WaterProximity3 | Flag.WaterProximity4 | Flag.IsContainershipPathClear);
        if ((proximity & 8) != 0) f |= Flag.WaterProximity1;
        if ((proximity & 4) != 0) f |= Flag.WaterProximity2;
        if ((proximity & 2) != 0) f |= Flag.WaterProximity3;
        if ((proximity & 1) != 0) f |= Flag.WaterProximity4;
        // Containerships need at least 0.02 of water on a non-mountain hex below the mountain
        // slope that is empty or holds a way item.
        if (water[x, y] >= 0.02f && (f & Flag.IsMountain) == 0 && slopeMax[x, y] < angleMountain && (content == 0 || Item(content).wayTypes != 0)) f |= Flag.IsContainershipPathClear;
        flags[x, y] = f;
    }

    /// <summary>
    /// Reads the four proximity flags back as a number; water hexes read 12.
    /// </summary>
    static int Proximity(Flag f) => ((f & Flag.WaterProximity1) != 0 ? 8 : 0) + ((f & Flag.WaterProximity2) != 0 ? 4 : 0) + ((f & Flag.WaterProximity3) != 0 ? 2 : 0) + ((f & Flag.WaterProximity4) != 0 ? 1 : 0);

    // Flags the hex for the views when its water changed visibly
    static void Touch(int2 c)
    {
        float w = water[c.x, c.y], shown = _waterShown[c.x, c.y];
        // Changes under 0.005 that stay on the same side of waterDepthMin are ignored; others
        // update the shown value and flag the hex.
        if (Math.Abs(w - shown) < 0.005f && (w >= GWater.waterDepthMin) == (shown >= GWater.waterDepthMin)) return;
        _waterShown[c.x, c.y] = w;
        flags[c.x, c.y] |= Flag.WaterChanged;
    }

    // Waterflow = number of hexes draining through each hex, following the steepest descent
    public static void Dll_ComputeWaterflow_AtLoad(IntPtr waterflow_)
    {
        // Reads its own waterflow pointer, replacing the one from Dll_InitGHexes.
        waterflow = At<float[,]>(waterflow_);
        var order = (int2[])hexes.Clone();
        // Sorting by negated altitude orders hexes from highest to lowest, so each hex has
        // received all its upstream flow before passing it on.
        var keys = Array.ConvertAll(order, c => -altitude[c.x, c.y]);
        Array.Sort(keys, order);
        foreach (int2 c in order) waterflow[c.x, c.y] = 0;
        foreach (int2 c in order)
        {
            // Each hex counts itself and passes its whole total to its lowest strictly lower
            // neighbour: a chain of three descending hexes ends with 1, 2 and 3; hexes without a
            // lower neighbour keep theirs.
            waterflow[c.x, c.y] += 1;
            int n = Neis(c, _neis), lowest = -1;
            float alt = altitude[c.x, c.y];
            for (int j = 0; j < n; j++)
                if (altitude[_neis[j].x, _neis[j].y] < alt) { alt = altitude[_neis[j].x, _neis[j].y]; lowest = j; }
            if (lowest >= 0) waterflow[_neis[lowest].x, _neis[lowest].y] += waterflow[c.x, c.y];
        }
    }

    // ========================================================================
    // Views: world textures, terrain blocks
    // ========================================================================
    static int2 HexOfPixel(int x, int y)
    {
        // Rows outside the grid give no hex.
        if (x > size.x || y >= size.y) return int2.negative;
        // Tries the pixel's column, then the next, the previous and the one before, wrapping
        // around, so a pixel on a column without a hex in that row takes a close one.
        foreach (int dx in new[] { 0, 1, -1, -2 })
        {
            int xx = ((x + dx) % size.x + size.x) % size.x;
            if ((flags[xx, y] & Flag.IsHex) != 0) return new int2(xx, y);
        }
        return int2.negative;
    }

    // Fills the normals, altitude/minerals and water (g, b) textures for every pixel (as SViewWorld's per-hex updates)
    public static void Dll_GenerateTextures_V2(int textureSize_, IntPtr normals_, IntPtr altitudeMinerals_, IntPtr waterHumidityCities_)
    {
        textureSize = textureSize_;
        Color32[] normals = At<Color32[]>(normals_), altMinerals = At<Color32[]>(altitudeMinerals_), waterCities = At<Color32[]>(waterHumidityCities_);
        for (int k = 0; k < altMinerals.Length; k++)
        {
            // Pixels are row-major with textureSize per row; pixels without a hex are left
            // unchanged.
            int2 c = HexOfPixel(k % textureSize, k / textureSize);
            if (c.Negative) continue;

            // Local frame at the hex: left runs along the parallel and forward along the meridian;
            // blue is rebuilt assuming a unit normal.
            Vector3 up = upVector[c.x, c.y], left = Vector3.Cross(up, Vector3.up).normalized, forward = Vector3.Cross(up, -left);
            float nx = Vector3.Dot(normal[c.x, c.y], left), ny = Vector3.Dot(normal[c.x, c.y], forward), nz = (float)Math.Sqrt(Math.Max(0, 1 - nx * nx - ny * ny));
            // Each component in [-1, 1] is stored as 127 + 127·v, so 0 gives 127.
            if (k < normals.Length) normals[k] = new Color32((byte)(127f + 127f * nx), (byte)(127f + 127f * ny), (byte)(127f + 127f * nz), 255);

            ref CItemDll ground = ref Item(groundId[c.x, c.y]);
            // Mineral grounds write their colour to rgb; others write altitude to alpha as 1 -
            // exp(-0.2·alt): altitude 5 gives about 0.63, stored as 161.
            if (ground.isItemMineral != 0)
            {
                altMinerals[k].r = (byte)(ground.colorItem_gamma.r * 255);
                altMinerals[k].g = (byte)(ground.colorItem_gamma.g * 255);
                altMinerals[k].b = (byte)(ground.colorItem_gamma.b * 255);
            }
            else
                altMinerals[k].a = (byte)(Mathf.Clamp01(1 - (float)Math.Exp(-0.2f * altitude[c.x, c.y])) * 255);

            // Shallow water clears blue and puts a log scale in green, water 0 giving log10 of
            // minus infinity, clamped to 0; deep water sets blue from 128, reaching 255 one unit
            // above waterDepthMin as Mathf.Lerp clamps.
            float w = water[c.x, c.y];
            if (w < GWater.waterDepthMin)
            {
                waterCities[k].b = 0;
                waterCities[k].g = (byte)(255f * Mathf.Clamp01(((float)Math.Log10(w) + 5) / 3)); // log10(w) from -5 to -2
            }
            else
                waterCities[k].b = (byte)Mathf.Lerp(128, 255, w - GWater.waterDepthMin);
        }
    }

    static Color ColorLerpMultiple(float alt)
    {
        // Finds the altitude band holding alt, stopping at the last band; Color.Lerp clamps, so
        // altitudes outside the table take the end colours; with altitudes 0, 10, 20, alt 15 lands
        // halfway between colours 1 and 2.
        int i = 0;
        while (i < nbColorsGround - 2 && alt > colorsAltitudes[i + 1]) i++;
        return Color.Lerp(colorsGround[i].ColorGamma, colorsGround[i + 1].ColorGamma, (alt - colorsAltitudes[i]) / (colorsAltitudes[i + 1] - colorsAltitudes[i]));
    }

    // Ground colour of a hex for the terrain mesh (as CItem*.GetColorGroundMesh, from the items data)
    static Color GroundColor(int2 c)
    {
        Color plain = ColorLerpMultiple(altitude[c.x, c.y]);
        // Sand blends in near water: proximity 12 over 5 clamps to 1, level 2 gives 0.4, scaled by
        // the sand colour's alpha.
        Color natural = Color.Lerp(plain, colorSand.ColorGamma, colorSand.ColorGamma.a * Mathf.Clamp01(Proximity(flags[c.x, c.y]) / 5f));
        ref CItemDll g = ref Item(groundId[c.x, c.y]);
        int data = groundData[c.x, c.y];
        // Minerals tint by remaining quantity over the maximum; mountains by how far the slope
        // exceeds angleMountain over the item's delta slope, except with data 7; other grounds
        // blend by their ratio, a ratio of 1 replacing the colour.
        Color col;
        if (g.isItemGrass != 0)
        {
            // Grass data holds two values: data % 128 mixes its two colours, and data / 128 fades
            // in from the plain colour up to 7; data 300 gives a 44/128 mix, then 2/7 of it over
            // plain.
            col = Color.Lerp(g.colorGroundSpecific2_gamma, g.colorGroundSpecific_gamma, data % 128 / 128f);
            if (data / 128 < 7) col = Color.Lerp(plain, col, data / 128 / 7f);
        }
        else if (g.isItemMineral != 0)
            col = Color.Lerp(natural, g.colorGroundSpecific_gamma, g.colorGroundSpecific_ratio * Mathf.Clamp01(data / (float)Math.Max(1, g.mineral_QuantityMax)));
        else if (g.isItemMountain != 0)
            col = Color.Lerp(natural, g.colorGroundSpecific_gamma, g.colorGroundSpecific_ratio * (data == 7 ? 0 : Mathf.Clamp01((slopeMax[c.x, c.y] - angleMountain) / g.mountain_colorGroundSpecific_deltaSlope)));
        else
            col = g.colorGroundSpecific_ratio == 1 ? g.colorGroundSpecific_gamma : Color.Lerp(natural, g.colorGroundSpecific_gamma, g.colorGroundSpecific_ratio);

        ref CItemDll content = ref Item(contentId[c.x, c.y]);
        // Content with a ground colour ratio tints the result; id 0 is skipped.
        if (contentId[c.x, c.y] > 0 && content.colorGroundSpecific_ratio > 0)
            col = Color.Lerp(col, content.colorGroundSpecific_gamma, content.colorGroundSpecific_ratio);

        // Half the hexes, chosen by hash, are brighter and half darker by colorVariation;
        // mountains also vary by up to ±rockRandomness.
        col *= 1 + colorVariation * (Hash(c.x, c.y, 5) > 0.5f ? 1 : -1);
        if (Has(c, Flag.IsMountain)) col *= 1 + rockRandomness * (2 * Hash(c.x, c.y, 6) - 1);
        // Alpha is reset because the multiplications scaled it too.
        col.a = 1;
        return col;
    }

    // Terrain mesh of the hexes of a block: a fan per hex whose corners are the centres of the triangles with its neighbours
    public static int Dll_GenerateBlock(int2 coordsLB, int2 coordsRT, IntPtr vertices_, IntPtr normals_, IntPtr uvs_, IntPtr colors_, IntPtr triangles_, out int nbVertices, out int nbTriangles, bool updateVertices, bool updateColors, bool updateAll)
    {
        Vector3[] vertices = At<Vector3[]>(vertices_), normals = At<Vector3[]>(normals_);
        Vector2[] uvs = At<Vector2[]>(uvs_);
        Color[] colors = At<Color[]>(colors_);
        int[] triangles = At<int[]>(triangles_);
        nbVertices = nbTriangles = 0;
        int nbHexes = 0;
        for (int x = coordsLB.x; x < coordsRT.x; x++)
        {
            // Columns from coordsLB.x up to coordsRT.x excluded; rows are clipped to the column's
            // valid rows and to the block.
            for (int y = Math.Max(coordsLB.y, rowsMin[x]); y <= Math.Min(coordsRT.y - 1, rowsMax[x]); y++)
            {
                var c = new int2(x, y);
                // Each hex uses n + 1 vertices from v0: its centre, then one corner per pair of
                // consecutive neighbours.
                int n = Neis(c, _neis), v0 = nbVertices;
                if (updateVertices)
                {
                    vertices[v0] = pos[x, y];
                    for (int k = 0; k < n; k++)
                        vertices[v0 + 1 + k] = (pos[x, y] + pos[_neis[k].x, _neis[k].y] + pos[_neis[(k + 1) % n].x, _neis[(k + 1) % n].y]) / 3f;
                    for (int k = 0; k <= n; k++) normals[v0 + k] = normal[x, y];
                }
                if (updateColors)
                {
                    // The ground colour is converted to linear through CColor for the mesh.
                    Color color = new CColor(GroundColor(c)).ColorLinear;
                    bool hexCrop = Item(contentId[x, y]).UVsSpecial == 1 || Item(groundId[x, y]).UVsSpecial == 1;
                    var uvWorld = new Vector2((x + 0.5f) / textureSize, (y + 0.5f) / textureSize);
                    for (int k = 0; k <= n; k++)
                    {
                        colors[v0 + k] = color;
                        float a = 2 * Mathf.PI * (k - 0.5f) / n;
                        // Special UVs put the centre at (0.5, 0.5) and corner k on a circle of
                        // radius 0.5 at angle 2π(k - 0.5)/n; otherwise all vertices sample the
                        // hex's pixel centre in the world textures.
                        uvs[v0 + k] = !hexCrop ? uvWorld : k == 0 ? new Vector2(0.5f, 0.5f) : new Vector2(0.5f + 0.5f * Mathf.Cos(a), 0.5f + 0.5f * Mathf.Sin(a));
                    }
                }
                // Counters advance even when nothing is written, so partial updates keep the
                // vertex and triangle indexes of a full build.
                for (int k = 0; k < n; k++, nbTriangles += 3)
                {
                    if (!updateAll) continue;
                    // Triangles (centre, next corner, corner) fan round the hex.
                    triangles[nbTriangles] = v0;
                    triangles[nbTriangles + 1] = v0 + 1 + (k + 1) % n;
                    triangles[nbTriangles + 2] = v0 + 1 + k;
                }
                nbVertices += n + 1;
                nbHexes++;
            }
        }
        return nbHexes;
    }

    // ========================================================================
    // A* way search
    // ========================================================================
    static readonly PriorityQueue<int2, float> _open = new();

    /// <summary>
    /// Rules in order: a real non-mountain hex; water for ship ways; empty hexes pass; hexes of a
    /// 7-hex item never; buildings without way types only with Shift or when auto-destructible; way
    /// items when they are not stops or share a way type.
    /// </summary>
    static bool IsWayHexValid(int2 c, ref CItemDll way, bool shift)
    {
        if (!Has(c, Flag.IsHex) || Has(c, Flag.IsMountain)) return false;
        if ((way.wayTypes & 4) != 0 && water[c.x, c.y] < GWater.waterDepthMin) return false; // ship ways need water
        int content = contentId[c.x, c.y];
        if (content == 0) return true;
        ref CItemDll item = ref Item(content);
        if (item.isNei7Hex != 0) return false;
        if (item.wayTypes == 0) return shift || item.isDestructibleAuto != 0; // other buildings are overwritten with Shift only
        return item.wayIsStop == 0 || (item.wayTypes & way.wayTypes) != 0;
    }

    static int DirOfParent(int2 child, int2 parent)
    {
        // Uses _neis2 because the caller is iterating _neis; returns 0 when the parent is not a
        // neighbour.
        int n = Neis(child, _neis2);
        for (int k = 0; k < n; k++)
            if (_neis2[k] == parent) return k;
        return 0;
    }

    // Cheapest way from start to end for the way item: fills GHexes.pf_G (cost) and pf_ParentDir (index of the parent in the hex's neighbours).
    // Costs: slopes, bridges over water, turns (rails can't turn sharply); reusing a way of the same type is cheaper. Returns the cost, or -1 if no way.
    public static int Dll_FindWayAStar(int2 startCoords, int2 endCoords, byte itemId, ref int hexesVersionCounter, bool shift, bool isRail)
    {
        ref CItemDll way = ref Item(itemId);
        // The caller's counter and ver are synced both ways, and two fresh stamps mark this
        // search's open and closed hexes; older stamps count as unvisited, so pf_G needs no reset.
        hexesVersionCounter = Math.Max(hexesVersionCounter, ver);
        int opened = ++hexesVersionCounter, closed = ++hexesVersionCounter;
        ver = hexesVersionCounter;
        Vector3 endPos = pos[endCoords.x, endCoords.y];
        _open.Clear();
        pf_G[startCoords.x, startCoords.y] = 0;
        version[startCoords.x, startCoords.y] = opened;
        _open.Enqueue(startCoords, 0);

        // Stops after 500000 dequeues; entries for already closed hexes are stale and skipped.
        for (int it = 0; it < 500000 && _open.TryDequeue(out int2 c, out _); it++)
        {
            if (version[c.x, c.y] == closed) continue;
            version[c.x, c.y] = closed;
            // The end counts as reached once closed; its cost is truncated to int.
            if (c == endCoords) return (int)pf_G[c.x, c.y];

            int n = Neis(c, _neis);
            // Direction back to the parent; the start has none, so no turn cost applies from it.
            int parentDir = c == startCoords ? -1 : pf_ParentDir[c.x, c.y];
            for (int j = 0; j < n; j++)
            {
                int2 nc = _neis[j];
                // Negative x means no neighbour; closed and invalid hexes are skipped.
                if (nc.x < 0 || version[nc.x, nc.y] == closed || !IsWayHexValid(nc, ref way, shift)) continue;

                float cost = 10, dAlt = Math.Abs(altitude[nc.x, nc.y] - altitude[c.x, c.y]);
                if (isRail && dAlt > 1.5f) continue;
                // Base cost 10 plus slope: a road climbing 0.5 pays 25 more, 35 in all; rails pay
                // 100 per unit and refuse climbs over 1.5; slope cost caps at 80.
                cost += Math.Min(dAlt * (isRail ? 100 : 50), 80);
                if ((way.wayTypes & 4) == 0 && water[nc.x, nc.y] >= GWater.waterDepthMin) cost += 20; // bridge
                if (parentDir >= 0)
                {
                    // Going straight leaves opposite the parent, n/2 away, giving 0; one direction
                    // off gives 1, two off gives 2.
                    float turn = Math.Abs((j - parentDir + n) % n - n / 2f); // 0 straight, 1 turn, 2 sharp turn
                    if (isRail && turn >= 1.5f) continue;
                    // Sharp turns cost 8 on roads and are refused for rails; slight turns cost 2
                    // on roads, 6 on rails.
                    cost += turn >= 1.5f ? 8 : turn >= 0.5f ? (isRail ? 6 : 2) : 0;
                }
                int content = contentId[nc.x, nc.y];
                // Following an existing way of a shared type halves the step cost.
                if (content > 0 && (Item(content).wayTypes & way.wayTypes) != 0) cost *= 0.5f;

                float g = pf_G[c.x, c.y] + cost;
                // Open hexes are only updated through a cheaper path.
                if (version[nc.x, nc.y] == opened && g >= pf_G[nc.x, nc.y]) continue;
                pf_G[nc.x, nc.y] = g;
                pf_ParentDir[nc.x, nc.y] = (byte)DirOfParent(nc, c);
                version[nc.x, nc.y] = opened;
                // Priority is the cost plus five times the straight distance to the end.
                _open.Enqueue(nc, g + 5 * Vector3.Distance(pos[nc.x, nc.y], endPos));
            }
        }
        // No way found within the limits.
        return -1;
    }
}
