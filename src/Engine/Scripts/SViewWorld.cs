/*
 * Renders the planet as one textured sphere mesh and keeps four world-sized textures in step with
 * the simulation. GenerateMeshes must run first: it builds the mesh and renderer, creates the
 * textures, fills them from world data and a native generator, then binds them to the world and
 * minimap materials. After that, event handlers and the per-frame Update write single pixels
 * through TextureInfos.SetPixelsFast, which marks a texture dirty. TextureInfos.Update uploads
 * each dirty texture at most once per its refresh interval. Texture pixels map one-to-one onto hex
 * coordinates, with non-hex padding pixels taking a neighbouring hex's colour.
 */
using UnityEngine;
using static CMesh;
using static CViewBlock;

public class SViewWorld : SSingleton<SViewWorld>
{
    /// <summary>
    /// Common surface over the generic textures, so that GenerateMeshes and Update can loop over
    /// _texturesInfos without knowing each pixel type.
    /// </summary>
    public interface ITextureInfos
    {
        void             SetPixels();
        void             Update();
        void             SetTexture(Material material);
        int              GetPixelIdx(int xLeft, int y);
    }

    /// <summary>
    /// Pairs a square Texture2D with two CPU-side views. pixels is filled in bulk and pushed with
    /// SetPixels; data is the texture's raw buffer, where single-pixel writes land directly. The
    /// pixel struct must match the texture format: Color32 for RGBA32, and a 3-byte struct for
    /// RGB24.
    /// </summary>
    public class TextureInfos<T> : ITextureInfos where T : struct
    {
        public TextureInfos(string name, int size, float refreshTime, Texture normalMap = null)
        {
            if (normalMap != null)
            {
                // The normal map is copied, so pixel writes change the copy and leave the source
                // texture untouched.
                tx = GameObject.Instantiate(normalMap as Texture2D);
            }
            else
            {
                // Only Color32 gets a 4-byte RGBA format; every other T gets 3-byte RGB24. Point
                // filtering keeps each hex pixel a flat colour instead of blending it with its
                // neighbours.
                tx = new Texture2D(size, size, typeof(T) == typeof(Color32) ? TextureFormat.RGBA32 : TextureFormat.RGB24, false);
                tx.filterMode = FilterMode.Point;
            }
            // Unity returns a view onto the texture's own memory here, so writes to data change
            // the texture and only need Apply() to reach the GPU.
            data = tx.GetRawTextureData<T>();
            needUpdate = true;
            lastUpdateTime = 0f;
            // Seeds the bulk array from the current texture. For a copied normal map, the pixels
            // GenerateMeshes doesn't overwrite keep the map's original values.
            pixels = tx.GetPixels32();

            this.refreshTime = refreshTime;
            this.size        = size;
            this.name        = name;
        }

        public Texture2D                  tx;
        public Unity.Collections.NativeArray<T> data;
        public Color32[]                  pixels;
        /// <summary>
        /// Dirty flag and time of the last upload, both read by Update() to throttle tx.Apply().
        /// </summary>
        public bool                       needUpdate;
        public float                      lastUpdateTime;

        /// <summary>
        /// Minimum real-time seconds between two uploads of this texture.
        /// </summary>
        public readonly float             refreshTime;
        public readonly int               size;
        /// <summary>
        /// Material property name that the texture is bound to, also used to copy it to the
        /// minimap.
        /// </summary>
        public string                     name;

        /// <summary>
        /// Pushes the whole pixels array and uploads it. This is used once, after the initial fill.
        /// </summary>
        public void SetPixels()
        {
            tx.SetPixels32(pixels);
            tx.Apply();
        }

        public void SetTexture(Material material) { material.SetTexture(name, tx); }

        /// <summary>
        /// Uploads only when something changed and refreshTime has passed. For example, with 1.05
        /// s, any number of pixel edits within that window are sent in one Apply().
        /// </summary>
        public void Update()
        {
            if (needUpdate && Time.realtimeSinceStartup > lastUpdateTime + refreshTime)
            {
                tx.Apply();
                needUpdate     = false;
                lastUpdateTime = Time.realtimeSinceStartup;
            }
        }

        /// <summary>
        /// Writes one hex's colour and fills the adjacent padding pixels in the same row. When the
        /// pixel isn't a standard hex, neighbours at x+1, x+2 and x-1 that are not hexes get the
        /// same colour. X wraps over GWorld.sizeX and indices wrap over the buffer, so x = 0
        /// reaches x-1 = sizeX-1.
        /// </summary>
        public void SetPixelsFast(int x, int y, T color)
        {
            int idx = GetPixelIdx(x, y);

            if (!GHexes.IsHexStandard(new int2(x, y)))
            {
                if (!GHexes.IsHex(new int2((x + 1) % GWorld.sizeX, y))) data[(idx + 1) % data.Length] = color;
                if (!GHexes.IsHex(new int2((x + 2) % GWorld.sizeX, y))) data[(idx + 2) % data.Length] = color;
                if (!GHexes.IsHex(new int2((x - 1 + GWorld.sizeX) % GWorld.sizeX, y))) data[(idx - 1 + data.Length) % data.Length] = color;
            }

            data[idx] = color;
            needUpdate = true;
        }
        
        public T GetPixelsFast(int x, int y)
        {
            int idx = GetPixelIdx(x, y);
            return data[idx];
        }
        
        /// <summary>
        /// Row-major index. X is wrapped into [0, size), so with size 512, x = -1 maps to column
        /// 511.
        /// </summary>
        public int GetPixelIdx(int x, int y) {return y * tx.width + (x + size) % size;}
    }

    public GameObject _gameObject;
    /// <summary>
    /// Channel layout as filled below: _TI_Base holds ground colour. _TI_AltitudeMinerals holds
    /// mineral colour in rgb and altitude in alpha. _TI_WaterHumidityCities holds city district or
    /// stock in r, shallow-water ratio in g and deep-water depth in b.
    /// </summary>
    public TextureInfos<Color24>    _TI_Base;
    public TextureInfos<Color32>    _TI_Normals;
    public TextureInfos<Color32>    _TI_AltitudeMinerals;
    public TextureInfos<Color24>    _TI_WaterHumidityCities;

    public ITextureInfos[]       _texturesInfos;

    private Renderer            _renderer;
    public  bool                IsViewEnhanced { get; private set; } = false;



    /// <summary>
    /// Plays a sound only on a real change of state, then mirrors the shader flag onto the minimap
    /// material and flags the minimap for refresh.
    /// </summary>
    public void OnToggleViewEnhanced(bool value)
    {
        if (!IsViewEnhanced && value) GAudio.uiEnhancedViewOn.Play();
        if ( IsViewEnhanced && !value) GAudio.uiEnhancedViewOff.Play();
        IsViewEnhanced = value;
        _renderer.material.SetFloat ("_IsEnhancedView", IsViewEnhanced ? 1f : 0f);
        SetMinimapMaterialProperty("_IsEnhancedView", MaterialPropertyType.Float);
        SSceneSingleton<SSceneHud_Minimap>.Inst.minimap.SetMaterialDirty();
    }

    public bool IsPosInCamera(Vector3 pos)
    {
        Vector2 posScreen = GCamera.camera.WorldToViewportPoint(pos);
        // The viewport bounds alone would accept points along the view ray on either side. The dot
        // test also requires the position, taken as a vector from the world origin, to point
        // against the camera's forward axis.
        return posScreen.x >= 0f && posScreen.x <= 1f && posScreen.y >= 0f && posScreen.y <= 1f && Vector3.Dot(pos, GCamera.camera.transform.forward) < 0f;
    }

    public void SetSunDirection()
    {
        _renderer.material.SetVector("SunDirection", SSingleton<SCamera>.Inst.GetSunVector3());
        RenderSettings.skybox.SetVector("SunDirection",  SSingleton<SCamera>.Inst.GetSunVector3());
        if (SSingleton<SCamera>.Inst.GetZoom() >= GCamera.Zoom.FarWithClouds)
            RenderSettings.skybox.SetFloat ("_rotation",   -SSingleton<SCamera>.Inst.sunTransform.eulerAngles.y * Mathf.Deg2Rad);

        // The sun texture offset follows the sun's Euler angles. Yaw 90° gives (0.25 + 1) % 1 =
        // 0.25, so Lerp(50, -50) = 25. Pitch 0° gives 0.45, so Lerp(25, -25) = 2.5.
        RenderSettings.skybox.SetVector   ("_OffsetTexture_sun", 
            new Vector4(Mathf.Lerp( 50f,     -50f,      (SSingleton<SCamera>.Inst.sunTransform.eulerAngles.y / 360f + 1f) % 1f), 
                        Mathf.Lerp( 25f,     -25f,      (SSingleton<SCamera>.Inst.sunTransform.eulerAngles.x / 360f + 0.45f) % 1f))); 
    }

    public CMesh_List _mesh = new CMesh_List();
    public void GenerateMeshes()
    {
        var size               = GWorld.size;
        // Rounds the world width up to a power of two. For size.x = 300, log2 is about 8.23, ceil
        // gives 9, and textureSize is 512. Both texture sides use this value.
        GViewWorld.textureSize = (int)Mathf.Pow(2, Mathf.Ceil(Mathf.Log(size.x) / Mathf.Log(2)));

        // Game object creation and generate meshes
        var worldMeshPrefab    = Resources.Load<GameObject>("Engine/Prefabs/WorldMesh");
        var worldMeshParent    = GameObject.Find("World");
        SMisc.DestroyChildren(worldMeshParent.transform);
        // The renderer must exist before the textures are built, because the normal map is read
        // from its material.
        _gameObject           = GameObject.Instantiate(worldMeshPrefab, worldMeshParent.transform);
        _gameObject.GetComponent<MeshFilter>().mesh = _mesh.mesh;
        _renderer                = _gameObject.GetComponent<MeshRenderer>();
        GenerateMesh();

        // Texture infos
        // Don't use Color, use Color24 to compact the structure
        _TI_Base                = new TextureInfos<Color24>("_Base",  GViewWorld.textureSize, 1.05f);
        _TI_Normals             = new TextureInfos<Color32>("NormalMap", GViewWorld.textureSize, 5.1f, _renderer.material.GetTexture("NormalMap"));
        _TI_AltitudeMinerals    = new TextureInfos<Color32>("_AltitudeMinerals", GViewWorld.textureSize, 10.0f);
        _TI_WaterHumidityCities = new TextureInfos<Color24>("_WaterHumidityCities", GViewWorld.textureSize, 1.05f);
        _texturesInfos          = new ITextureInfos[] { _TI_Base, _TI_Normals, _TI_AltitudeMinerals, _TI_WaterHumidityCities};

        // Initialize textures
        for (int k = 0; k < _TI_Base.pixels.Length; k++)
        {
            // Pixels that map to no hex are painted magenta. _TI_Normals is not filled here; it
            // keeps the copied map until the native call below.
            int2 coords = GetCoordsFromPixel(k);
            if (coords.Negative)
            {
                _TI_Base                 .pixels[k] = Color.magenta;
                _TI_WaterHumidityCities  .pixels[k] = Color.magenta;
                _TI_AltitudeMinerals     .pixels[k] = Color.magenta;
            }
            else
            {
                _TI_Base                 .pixels[k] = SSingleton<SWorld>.Inst.GetColorWorld(coords, false);
                // Water starts at zero with opaque alpha, and altitude starts at zero including
                // alpha. Cities and stocks then set the red channel.
                _TI_WaterHumidityCities  .pixels[k] = new Color32(0, 0, 0, 255);
                _TI_AltitudeMinerals     .pixels[k] = new Color32(0, 0, 0, 0);
                if (SSingleton<SWorld>.Inst.GetContent(coords) is CItem_ContentCity)
                { 
                    var city                                    = SSingleton<SGame>.Inst.GetCity(coords);
                    // Integer division first. With 4 city items, 255 / 4 = 63, so district 2 gives
                    // 126.
                    _TI_WaterHumidityCities.pixels[k].r         = (byte)(255 / GItems.itemsCities.Length * city.GetDistrict(coords));
                }
                if (SSingleton<SWorld>.Inst.GetContent(coords) is CItem_ContentStock)
                    _TI_WaterHumidityCities  .pixels[k].r         = 255;
            }
        }

        // First update
        SDll.Dll_GenerateTextures_V2(GViewWorld.textureSize, SDll.GetPtr(_TI_Normals.pixels), SDll.GetPtr(_TI_AltitudeMinerals.pixels), SDll.GetPtr(_TI_WaterHumidityCities.pixels));
        // Uploads every texture once and binds it to the world material, before any throttled
        // Update() runs.
        for (int i = 0; i < _texturesInfos.Length; i++)
        {
            _texturesInfos[i].SetPixels();
            _texturesInfos[i].SetTexture(_renderer.material);
        }
        // The minimap reads the same textures and tuning values, copied from the world material.
        SetMinimapMaterialProperty(_TI_Base.name,                  MaterialPropertyType.Texture);
        SetMinimapMaterialProperty(_TI_AltitudeMinerals.name,      MaterialPropertyType.Texture);
        SetMinimapMaterialProperty(_TI_WaterHumidityCities.name,   MaterialPropertyType.Texture);
        SetMinimapMaterialProperty("_Altitude_Power",              MaterialPropertyType.Float);
        SetMinimapMaterialProperty("_Altitude_Low",                MaterialPropertyType.Vector);
        SetMinimapMaterialProperty("_Altitude_High",               MaterialPropertyType.Vector);
        SetMinimapMaterialProperty("_Humidity_Low",                MaterialPropertyType.Vector);
        SetMinimapMaterialProperty("_Humidity_High",               MaterialPropertyType.Vector);
        SetMinimapMaterialProperty("_Water_Low",                   MaterialPropertyType.Vector);
        SetMinimapMaterialProperty("_Water_High",                  MaterialPropertyType.Vector);
        // Starts with the enhanced view off and syncs that flag to the minimap.
        OnToggleViewEnhanced(false);
    }

    public void Update()
    {
        SDebug.FPS_Start("- SViewWorld.Update()");
        // The world mesh is shown only when the zoom is above the fifth zoom level.
        _gameObject.SetActive(GCamera.zoomLog > GCamera.zoomLogs[4]);
        
        var size                            = GWorld.size;
        // The returned window gives a start column (Item1) and a count (Item2) for this frame,
        // walked with wraparound. For example, start 298 and count 4 on a 300-wide world give
        // columns 298, 299, 0 and 1. Only cells flagged for water change within each column's
        // valid rows are redrawn.
        var slices                          = SMisc.GetSimuLoopIndexes(GMain.frameRealTime_LastFrame, GMain.frameRealTime, 5.1f, size.x);
        for (int j = 0; j < slices.Item2; j ++)
        {
            int x0                          = (slices.Item1 + j) % size.x;
            for (int y = GWorld.rowsMin[x0]; y <= GWorld.rowsMax[x0]; y++)
            {
                int2 coords                 = new (x0, y);
                if (GHexes.HasFlag(coords, GHexes.Flag.WaterChanged) || GHexes.HasFlag(coords, GHexes.Flag.WaterUnderChanged))
                    UpdateTxWater(coords);
            }
        }

        // Each texture decides on its own whether its refresh interval has passed.
        for (int i = 0; i < _texturesInfos.Length; i++)
           _texturesInfos[i].Update();

        _renderer.material.SetFloat("_IsFarWithClouds", (SSingleton<SCamera>.Inst.GetZoom() == GCamera.Zoom.FarWithClouds) ? 1f : 0f);
        SDebug.FPS_End();
    }

    public void OnApplicationQuit()
    {
        // Resets the enhanced-view flag on both materials on exit.
        if (_renderer != null && _renderer.material != null)
        {
            _renderer.material.SetFloat("_IsEnhancedView", 0f);
            SetMinimapMaterialProperty("_IsEnhancedView", MaterialPropertyType.Float);
        }
    }

    //------------//
    // Updates    //
    //------------//
    public void OnAltitudeTxChange(int2 coords)
    {
        int textureSize = GViewWorld.textureSize;
        GetTxIFromCoords(coords, textureSize);
        var color = _TI_AltitudeMinerals.GetPixelsFast(coords.x, coords.y);

        CItem_GroundMineral g = SSingleton<SWorld>.Inst.GetGround(coords) as CItem_GroundMineral;
        // Mineral ground replaces the rgb channels and keeps alpha. Other ground encodes altitude
        // in alpha instead.
        if (g != null)
        {
            color.r = (byte)(g.colorItem.r * 255);
            color.g = (byte)(g.colorItem.g * 255);
            color.b = (byte)(g.colorItem.b * 255);
        }
        else
        {
            var altitudeVal = GHexes.altitude[coords.x, coords.y];
            // Saturating curve. Altitude 5 gives 1 - e^-1 ≈ 0.63, stored as 161. Negative
            // altitudes give negative values, which clamp to 0.
            var altitude    = 1 - Mathf.Exp(-0.2f * altitudeVal);  // scale between 0 and 1
            color.a = (byte)(Mathf.Clamp01(altitude) * 255);
        }

        _TI_AltitudeMinerals.SetPixelsFast(coords.x, coords.y, color);
        // An altitude change also changes the surface normal, so the normal texture is refreshed
        // at the same cell.
        UpdateTxNormal(coords);
    }

    public void OnBuildItem_UpdateTxBuildings(int2 coords)
    {
        int textureSize = GViewWorld.textureSize;
        int iXLeft      = GetTxIFromCoords(coords, textureSize);
        var item        = SSingleton<SWorld>.Inst.GetContent(coords);
        var colorNew    = _TI_WaterHumidityCities.GetPixelsFast(iXLeft, coords.y);
        // Red is cleared first, so a removed city or stock reads as 0. The district and stock
        // encoding matches the initial fill, and the water channels g and b are kept.
        colorNew.r      = 0;
        if (item is CItem_ContentCity)
        { 
            var city    = SSingleton<SGame>.Inst.GetCity(coords);
            colorNew.r  = (byte)(255 / GItems.itemsCities.Length * city.GetDistrict(coords));
        }
        if (item is CItem_ContentStock)
            colorNew.r  = 255;

        _TI_WaterHumidityCities.SetPixelsFast(coords.x, coords.y, colorNew);
    }

    public void OnBuildItem_UpdateTxWorld(int2 coords)
    {
        int textureSize                                    = GViewWorld.textureSize;
        int iXLeft                                         = GetTxIFromCoords(coords, textureSize);
        // The base colour is taken with the second argument true here, unlike the initial fill and
        // water updates, which pass false.
        var colorNew                                       = SSingleton<SWorld>.Inst.GetColorWorld(coords, true);
        _TI_Base.SetPixelsFast(iXLeft, coords.y, colorNew);
    }

    //--------------------//
    // Helper functions   //
    //--------------------//

    private int GetTxIFromCoords(int2 coords, int textureSize) {return (coords.x + textureSize) % textureSize;}
    /// <summary>
    /// Inverse of the row-major pixel index. Pixels past the world's rows, or on padding with no
    /// hex within reach, return int2.negative.
    /// </summary>
    private int2 GetCoordsFromPixel(int k)
    {
        int x                        = k % GViewWorld.textureSize;
        int y                        = k / GViewWorld.textureSize;
        int2 size                    = GWorld.size;
        
        if ((x > size.x) || (y >= size.y))
            return int2.negative;

        // A padding pixel borrows the hex at x+1, then x-1, then x-2. This mirrors SetPixelsFast,
        // which spreads a hex's colour to x-1, x+1 and x+2.
        if (x == -1 || x == size.x || !GHexes.HasFlag(new (x, y), GHexes.Flag.IsHex))
        {
            if      (GHexes.HasFlag(new ((x+1) % size.x, y), GHexes.Flag.IsHex)) x = (x+1) % size.x;
            else if (GHexes.HasFlag(new ((x+size.x-1) % size.x, y), GHexes.Flag.IsHex)) x = (x+size.x-1) % size.x;
            else if (GHexes.HasFlag(new ((x+size.x-2) % size.x, y), GHexes.Flag.IsHex)) x = (x+size.x-2) % size.x;
            else return int2.negative; 
        }
            
        if (x < 0 || y < 0 || x >= GWorld.size.x || y >= GWorld.size.y)
            Debug.Log("x=" + x + " y=" + y);

        return new int2(x, y);
    }

    private void UpdateTxWater(int2 coords)
    {
        int textureSize                                    = GViewWorld.textureSize;
        int xLeft                                          = GetTxIFromCoords(coords, textureSize);

        // Get old color and change water
        float waterDepth                                   = GHexes.water[coords.x, coords.y];
        Color24 colorNew                                   = _TI_WaterHumidityCities.GetPixelsFast(xLeft, coords.y);
        // Shallow water clears b and stores in g the log10 of the depth mapped from -5..-2 onto
        // 0..1. Deeper water leaves g as it was.
        if (waterDepth < GWater.waterDepthMin)
        {      
            colorNew.b                                     = 0;
            float ratio                                    = Mathf.Clamp01(SMisc.Remap(Mathf.Log10(waterDepth), -5, -2, 0, 1));
            colorNew.g                                     = (byte)(255f * ratio);
        }
        else
            colorNew.b                                     = (byte)Mathf.Lerp(128, 255, waterDepth - GWater.waterDepthMin);

        // Set new color
        _TI_WaterHumidityCities.SetPixelsFast(coords.x, coords.y, colorNew);
        // The ground colour is recomputed as well, since it is derived from the same cell.
        _TI_Base.SetPixelsFast(coords.x, coords.y, SSingleton<SWorld>.Inst.GetColorWorld(coords, false));

        // Clearing both flags stops later sweeps from redrawing this cell until the water changes
        // again.
        GHexes.SetFlag(coords, GHexes.Flag.WaterChanged, false);
        GHexes.SetFlag(coords, GHexes.Flag.WaterUnderChanged, false);
    }

    private void UpdateTxNormal(int2 coords)
    {
        // Builds a tangent frame from the hex's up vector and world up, then expresses the hex
        // normal in it. Z is rebuilt from x and y, so the normal is treated as unit length.
        Vector3 left                                       = Vector3.Cross(GHexes.upVector[coords.x, coords.y], Vector3.up).normalized;
        Vector3 forward                                    = Vector3.Cross(GHexes.upVector[coords.x, coords.y], -left);
        Vector3 n                                          = new (Vector3.Dot(GHexes.normal[coords.x, coords.y], left), Vector3.Dot(GHexes.normal[coords.x, coords.y], forward), 0f);
        n.z                                                = Mathf.Sqrt(1f - n.x * n.x - n.y * n.y);

        // Encodes each component as 127 + 127·n. A flat normal (0, 0, 1) becomes (127, 127, 254).
        Color32 colorNew                                   = new ((byte)(127f + 127f * n.x), (byte)(127f + 127f * n.y), (byte)(127f + 127f * n.z), (byte)255);
        _TI_Normals.SetPixelsFast(coords.x, coords.y, colorNew);
    }

    private void GenerateMesh()
    {
        _mesh.BeginGeneration();

        // The sphere is a grid of nbLayersX × nbLayersX quads. i steps a full turn and j steps
        // from -π/2 to +π/2. Each world slice is split into 4 columns of quads.
        int nbSlices = 4;
        int nbLayersX = GWorld.nbSlices * nbSlices;
        for (int i = 0; i < nbLayersX; i++)
        {
            int iHex = i / nbSlices;
            int xLeft0 = GWorld.sliceWidth * iHex;
            int subI = i % nbSlices;
            for (int j = 0; j < nbLayersX; j++)
            {
                float deltaAngle0 = j      * Mathf.PI / nbLayersX - Mathf.PI / 2f;
                float deltaAngle1 =(j + 1) * Mathf.PI / nbLayersX - Mathf.PI / 2f;

                float latitude0 = i     * 2 * Mathf.PI / nbLayersX;
                float latitude1 = (i + 1)* 2 * Mathf.PI / nbLayersX;

                Vector3 p0 = SMisc.SphereCoordToVector3(latitude0, deltaAngle0, GWorld.worldRadius);
                Vector3 p1 = SMisc.SphereCoordToVector3(latitude1, deltaAngle0, GWorld.worldRadius);
                Vector3 p2 = SMisc.SphereCoordToVector3(latitude1, deltaAngle1, GWorld.worldRadius);
                Vector3 p3 = SMisc.SphereCoordToVector3(latitude0, deltaAngle1, GWorld.worldRadius);

                // UVs
                float v0     = (float) j       / nbLayersX * GWorld.size.y / GViewWorld.textureSize;
                float v1     = ((float)j + 1f) / nbLayersX * GWorld.size.y / GViewWorld.textureSize;
                // Rows become distances from the equator, which is how sliceLeft and sliceRight
                // are indexed. jBot is capped at the last row.
                int   jTop = Mathf.Abs(GWorld.size.y * j       / nbLayersX - GWorld.size.y / 2);
                int   jBot = Mathf.Abs(Mathf.Min(GWorld.size.y*(j+1) / nbLayersX, GWorld.size.y-1) - GWorld.size.y / 2);

                int[] left0  = GWorld.sliceLeft;
                int[] right0 = GWorld.sliceRight;
                float texSize = GViewWorld.textureSize;

                // U runs over the slice's hex span at that row, from left to right+1, and picks
                // the subI-th quarter. With subI = 1, the quad spans 1/4 to 2/4 of that width,
                // offset by the slice's start column.
                Vector2 uv0  = new (((float)xLeft0 + left0[jTop] + (right0[jTop] + 1 - left0[jTop]) * subI       / nbSlices) / texSize, v0); 
                Vector2 uv1  = new (((float)xLeft0 + left0[jTop] + (right0[jTop] + 1 - left0[jTop]) * (subI + 1) / nbSlices) / texSize, v0);
                Vector2 uv2  = new (((float)xLeft0 + left0[jBot] + (right0[jBot] + 1 - left0[jBot]) * (subI + 1) / nbSlices) / texSize, v1);
                Vector2 uv3  = new (((float)xLeft0 + left0[jBot] + (right0[jBot] + 1 - left0[jBot]) * subI       / nbSlices) / texSize, v1);
                DrawWorldQuad(_mesh, p0, p1, p2, p3, uv0, uv1, uv2, uv3, i < 3);

            }
        }
        _mesh.EndGeneration();
        Debug.Log(SDebug.Tabs + "\t- <color=lightblue> World mesh : nbVertices=" + _mesh.vertices.Count + ", nbTriangles=" + _mesh.triangles.Count / 3f + "</color>");
    }

    private void SetMinimapMaterialProperty(string property, MaterialPropertyType type)
    {
        var material = SSceneSingleton<SSceneHud_Minimap>.Inst.minimap.material;
        // Copies one property value from the world material to the minimap material. Enum values
        // without a case copy nothing.
        switch (type)
        {
            case MaterialPropertyType.Float:
                material.SetFloat(property, _renderer.material.GetFloat(property));
                break;
            case MaterialPropertyType.Int:
                material.SetInt(property, _renderer.material.GetInt(property));
                break;
            case MaterialPropertyType.Vector:
                material.SetVector(property, _renderer.material.GetVector(property));
                break;
            case MaterialPropertyType.Matrix:
                material.SetMatrix(property, _renderer.material.GetMatrix(property));
                break;
            case MaterialPropertyType.Texture:
                material.SetTexture(property, _renderer.material.GetTexture(property));
                break;
        }
    }

    private void DrawWorldQuad(CMesh_List m, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,
        Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3, bool debugNormals = false)
    {
        m.vertices.Add(p0);
        m.vertices.Add(p1);
        m.vertices.Add(p2);
        m.vertices.Add(p3);

        // Normals are the positions normalized, pointing away from the origin around which
        // GenerateMesh places every vertex.
        m.normals.Add(p0.normalized);
        m.normals.Add(p1.normalized);
        m.normals.Add(p2.normalized);
        m.normals.Add(p3.normalized);

        // Two triangles, (0,2,1) and (0,3,2), use the four vertices just added, counted back from
        // the end of the list.
        m.triangles.Add(m.vertices.Count - 4);
        m.triangles.Add(m.vertices.Count - 2);
        m.triangles.Add(m.vertices.Count - 3);

        m.triangles.Add(m.vertices.Count - 4);
        m.triangles.Add(m.vertices.Count - 1);
        m.triangles.Add(m.vertices.Count - 2);

        m.uvs.Add(uv0);
        m.uvs.Add(uv1);
        m.uvs.Add(uv2);
        m.uvs.Add(uv3);

        // Tangents run along Cross(p, up), the east-west direction. At a pole, p lies on the up
        // axis and the cross product is zero, so those two corners take the average of the
        // opposite edge's tangents.
        Vector4 t0 = Vector3.Cross(p0, Vector3.up).normalized;
        Vector4 t1 = Vector3.Cross(p1, Vector3.up).normalized;
        Vector4 t2 = Vector3.Cross(p2, Vector3.up).normalized;
        Vector4 t3 = Vector3.Cross(p3, Vector3.up).normalized;
        if (t0 == Vector4.zero) t0 = t1 = (t2 + t3)/2f;
        if (t2 == Vector4.zero) t2 = t3 = (t0 + t1)/2f;

        // The w of -1 sets the bitangent sign used for normal mapping.
        m.tangents.Add(new Vector4(t0.x, t0.y, t0.z, -1.0f));
        m.tangents.Add(new Vector4(t1.x, t1.y, t1.z, -1.0f));
        m.tangents.Add(new Vector4(t2.x, t2.y, t2.z, -1.0f));
        m.tangents.Add(new Vector4(t3.x, t3.y, t3.z, -1.0f));
    }
}
