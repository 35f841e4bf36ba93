/*
 * Runs the game's loading sequence, either generating a new planet or restoring one from a save
 * file, as a chain of Unity coroutines started on SMain. Load_Coroutine clears the UI and starts
 * Load_SubCoroutine, which calls each subsystem through LoadingStep so that progress, on-screen
 * text and timing are updated before every call. When loading from a file, LoadGameFromFile reads
 * the header, decompresses the body, copies the fixed-size hex arrays and then reads labelled
 * sections in a fixed order. Any failure sets _loadError, and EndCoroutine reads it to show either
 * the error and the home scene or the game scenes.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using static SCompressor_CLZF2;

public class SLoad : SSingleton<SLoad>
{
    /// <summary>
    /// Percentage shown on the loading bar; zero means no load is running, and LoadNewPlanet and
    /// LoadFromFile refuse to start while it is non-zero.
    /// </summary>
    float _progress = 0f;
    string _loadText = null;
    string _loadError = null;
    /// <summary>
    /// Realtime timestamps used to log the total elapsed time and the duration of the previous
    /// step.
    /// </summary>
    float _loadingStart = 0f;
    float _lastTime = 0f;
    string _lastStepText = null;
    /// <summary>
    /// Accumulates one "seconds&lt;tab&gt;step" line per finished step; it is printed when loading
    /// ends.
    /// </summary>
    string _durationsText = "";

    /// <summary>
    /// Saves whose header build is below this value are rejected by GetHeaderBuildVersionStatus.
    /// </summary>
    const int buildValidMin = 923;
    /// <summary>
    /// Header of the last file read by LoadGameFromFile; the build and tag queries below read it.
    /// </summary>
    SSaveUtils.Header _loadedHeader;
    string _filename;
    Coroutine _loadCoroutine;
    Coroutine _subCoroutine;


    public int GetLoadedFileBuild()
    {
        return _loadedHeader.build;
    }

    /// <summary>
    /// Tags are stored as strings, so the enum is matched by its name; a header without a tag list
    /// counts as having no tags.
    /// </summary>
    public bool HasLoadedFileTag(SSaveUtils.Tags tag)
    {
        return _loadedHeader.tags != null && _loadedHeader.tags.Contains(tag.ToString());
    }

    public (float progress, string loadingTxt) GetLoadProgress()
    {
        return (_progress, _loadText);
    }

    public void LoadNewPlanet()
    {
        // Only one load may run at a time; the value is reset to zero by EndCoroutine and
        // CancelLoading.
        if (_progress != 0)
        {
            return;
        }
        if (GPlanet.name == null)
        {
            GPlanet.name = SSceneSingleton<SSceneNewPlanet>.Inst.GenerateRandomName_BestGeneratorEver();
        }
        Debug.Log("- Loading new world...");
        _loadCoroutine = SMain.Inst.StartCoroutine(Load_Coroutine());
    }

    /// <summary>
    /// Checks only the first file, in GetFilesByDate order, whose header can be read; unreadable
    /// files are skipped, and if none is readable the result is false.
    /// </summary>
    public bool CanContinue()
    {
        foreach (FileInfo fileInfo in SSingleton<SSaveUtils>.Inst.GetFilesByDate("*.save"))
        {
            SSaveUtils.Header header = SSingleton<SSaveUtils>.Inst.GetHeaderFromFile(fileInfo);
            if (header != null)
            {
                return GetHeaderBuildVersionStatus(header) == null;
            }
        }
        return false;
    }
    /// <summary>
    /// With no filename given, picks the first file in GetFilesByDate order that has a readable
    /// header; if none is found, nothing is started.
    /// </summary>
    public void LoadFromFile(string filename = null)
    {
        Debug.Log("- Loading... filename=" + filename + " _progress=" + _progress);
        if (_progress != 0)
        {
            return;
        }
        if (filename == null)
        {
            foreach (FileInfo fileInfo in SSingleton<SSaveUtils>.Inst.GetFilesByDate("*.save"))
            {
                if (SSingleton<SSaveUtils>.Inst.GetHeaderFromFile(fileInfo) != null)
                {
                    filename = fileInfo.FullName;
                    break;
                }
            }
        }
        if (filename != null)
        {
            _loadCoroutine = SMain.Inst.StartCoroutine(Load_Coroutine(filename));
        }
    }

    /// <summary>
    /// Stops gameplay and hides the play, HUD, 3D and menu scenes so that loading starts from an
    /// empty screen.
    /// </summary>
    public void QuitGameAndUI()
    {
        GGame.isPlaying = false;
        SSceneSingleton<SSceneHome>.Inst.Deactivate();
        SSceneSingleton<SScenePlay>.Inst.Deactivate();
        SSceneSingleton<SSceneNewPlanet>.Inst.Deactivate();
        SSceneSingleton<SSceneChooseLoad>.Inst.Deactivate();
        SSceneSingleton<SScene3D>.Inst.Deactivate();
        SSceneSingleton<SScene3D_Overlay>.Inst.Deactivate();
        SSceneSingleton<SSceneHud>.Inst.Deactivate();
        SSceneSingleton<SSceneHud_Minimap>.Inst.Deactivate();
        SSceneSingleton<SSceneHud_Selection>.Inst.Deactivate();
        SSceneSingleton<SSceneHud_ItemsBars>.Inst.Deactivate();
        SSceneSingleton<SSceneDialogV2>.Inst.Deactivate();
    }

    /// <summary>
    /// Setting progress back to zero lets LoadNewPlanet or LoadFromFile start again.
    /// </summary>
    public void CancelLoading()
    {
        _progress = 0;
        QuitGameAndUI();
        SSceneSingleton<SSceneUIOverlay>.Inst.HideLoading();
        SSceneSingleton<SSceneHome>.Inst.Activate();
    }

    public IEnumerator LoadingStep(float progress, string nextStepDetail = null, int additionalTabs = 0)
    {
        yield return LoadingStep_detail(progress, null, nextStepDetail, additionalTabs);
    }

    /// <summary>
    /// The step label comes from the delegate, e.g. a Reset declared on SPlanet is shown as
    /// "SPlanet.Reset".
    /// </summary>
    public IEnumerator LoadingStep(float progress, System.Action method = null, int additionalTabs = 0)
    {
        string nextStepDetail = method.Method.DeclaringType.Name + "." + method.Method.Name;
        yield return LoadingStep_detail(progress, method, nextStepDetail, additionalTabs);
    }

    /// <summary>
    /// The flags argument is accepted but dropped; both overloads forward to the plain versions.
    /// </summary>
    public enum ProgressBarFlags { None, IsDll }
    public IEnumerator LoadingStep(float progress, string nextStepDetail, ProgressBarFlags flags) => LoadingStep(progress, nextStepDetail);
    public IEnumerator LoadingStep(float progress, System.Action method, ProgressBarFlags flags) => LoadingStep(progress, method);

    /// <summary>
    /// The section label expected in the stream is the target object's ToString in upper case; if
    /// CheckLabel fails, this step is skipped and the reader callback is not invoked.
    /// </summary>
    public IEnumerator LoadingStep_FromFileWithLabel(float progress, System.Action<CBinaryReader> method, CBinaryReader r, int additionalTabs = 0)
    {
        if (!r.CheckLabel(method.Target.ToString().ToUpper(), true))
        {
            yield break;
        }
        string nextStepDetail = method.Method.DeclaringType.Name + "." + method.Method.Name;
        yield return LoadingStep_detail(progress, () => { method.Invoke(r); }, nextStepDetail, additionalTabs);
    }

    public string LoadError
    {
        set { _loadError = value; }
    }

    /// <summary>
    /// Lets callers write "if (!Check(...)) yield break": the error is recorded only when the
    /// condition is false, and the condition is returned unchanged.
    /// </summary>
    public bool Check(bool condition, string error)
    {
        if (!condition)
        {
            _loadError = error;
        }
        return condition;
    }

    /// <summary>
    /// Waits for the whole sub-coroutine before running EndCoroutine; a step that throws stops this
    /// coroutine instead and starts EndCoroutine itself.
    /// </summary>
    IEnumerator Load_Coroutine(string filename = null)
    {
        _filename = filename;
        _lastTime = _loadingStart = Time.realtimeSinceStartup;
        _loadError = null;
        SDebug.TimeStart("SLoad: Loading... (file=" + filename + ")");

        QuitGameAndUI();

        _subCoroutine = SMain.Inst.StartCoroutine(Load_SubCoroutine(filename));
        yield return _subCoroutine;

        yield return SMain.Inst.StartCoroutine(EndCoroutine());
    }

    /// <summary>
    /// Runs on both success and failure; which branch is taken depends only on whether _loadError
    /// was set during loading.
    /// </summary>
    IEnumerator EndCoroutine()
    {
        bool isLoadingFromSave = _filename != null;

        if (_loadError != null)
        {
            SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_LoadingKO", _loadError), SSceneUIOverlay.MessageType.Error, 10f);
            Debug.LogError("Error loading game: " + _loadError + " file=" + _filename + "\n");
            SSceneSingleton<SSceneHome>.Inst.Activate();
        }
        else
        {
            yield return LoadingStep(100, "Loading complete");
            // The dialog scene and the "loading ok" message appear only for saved games, while the
            // intro text below plays only for a new planet.
            if (isLoadingFromSave)
            {
                SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_LoadingOk"), SSceneUIOverlay.MessageType.Normal, 5);
                SSceneSingleton<SSceneDialogV2>.Inst.Activate();
            }
            SSceneSingleton<SSceneCharts>.Inst.Deactivate();
            SSceneSingleton<SScene3D>.Inst.Activate();
            SSceneSingleton<SScene3D_Overlay>.Inst.Activate();
            SSceneSingleton<SSceneHud>.Inst.Activate();
            SSceneSingleton<SSceneHud_Infos>.Inst.Activate();
            SSceneSingleton<SSceneHud_Selection>.Inst.Activate();
            SSceneSingleton<SSceneHud_ItemsBars>.Inst.Activate();

            if (!isLoadingFromSave)
            {
                SSceneSingleton<SSceneCinematic>.Inst.introText.Play();
            }
            GGame.isPlaying = true;
        }
        SSceneSingleton<SSceneUIOverlay>.Inst.HideLoading();

        SDebug.TimeEnd();
        Debug.Log("- All loading times:" + _durationsText);
        // Clearing progress last marks the loader as idle again.
        _progress = 0;

        yield return null;
    }

    /// <summary>
    /// Steps share one progress scale: setup runs from 0 to about 20, terrain generation or file
    /// reading up to 69, and mesh generation and finalization up to 90. Several steps share a value
    /// (9, 89), which leaves the bar still during those steps.
    /// </summary>
    IEnumerator Load_SubCoroutine(string filename = null)
    {
        bool isLoadingFromSave = filename != null;
        SSceneSingleton<SSceneUIOverlay>.Inst.ShowLoading();
        SSceneSingleton<SSceneLauncher>.Inst.Deactivate();

        yield return LoadingStep(0, SLoc.Inst.Load);
        yield return LoadingStep(1, "Loading initialization");

        yield return LoadingStep(2, SWorld_Generation.Inst.InitGlobalData);
        yield return LoadingStep(3, SPlanet.Inst.Reset);
        yield return LoadingStep(4, SWarnings.Inst.Reset);
        yield return LoadingStep(4.5f, SHistory.Inst.Reset);
        yield return LoadingStep(5, SGame.Inst.Reset);
        yield return LoadingStep(6, SMain.Inst.Reset);
        yield return LoadingStep(7, SDrones.Inst.Reset);
        yield return LoadingStep(8, SWays.Inst.Reset);
        yield return LoadingStep(9, SSpaceLift.Inst.Reset);
        yield return LoadingStep(9, SFarms.Inst.Reset);
        yield return LoadingStep(9, SCreative.Inst.Reset);
        yield return LoadingStep(9, SSounds.Inst.Reset);
        yield return LoadingStep(10, SAssets.Inst.Reset);
        yield return LoadingStep(11, SLua.Inst.Reset);

        yield return LoadingStep(12, SMods.Inst.LoadLuaMods);
        yield return LoadingStep(13, SScenesManager.Inst.ResetAllScenes);
        yield return LoadingStep(14, SAssets.Inst.Load);
        // Item reset and the later steps run only after the assets started by SAssets.Load have
        // finished loading.
        yield return SAssets.Inst.WaitForLoadingAssets();
        yield return LoadingStep(15, SItems.Inst.Reset);
        yield return LoadingStep(16, SPlanetOptions.Inst.ApplyOptions);

        yield return LoadingStep(17, SViewWater.Inst.Reset);
        yield return LoadingStep(18, SWorld_Generation.Inst.Compute_HexesStandards);

        yield return LoadingStep(19, SRain.Inst.Reset);
        yield return LoadingStep(19.2f, SEnvironmentFX.Inst.Reset);
        yield return LoadingStep(19.4f, SEnvironmentFXVehicles.Inst.Reset);
        yield return LoadingStep(19.6f, SEnvironmentFXTractors.Inst.Reset);
        yield return LoadingStep(19.7f, SEnvironmentFXAnimals.Inst.Reset);
        yield return LoadingStep(19.8f, SBomb.Inst.Reset);

        // A new planet builds its terrain procedurally, while a save restores it from the file;
        // both paths then share the steps from 69 on.
        if (!isLoadingFromSave)
        {
            yield return SWorld_GenerationAltitude.Inst.GenerateAltitudes();
            // Altitude generation can report failure through _loadError; leaving here lets
            // Load_Coroutine move on to EndCoroutine, which shows the error.
            if (_loadError != null)
            {
                yield break;
            }

            yield return LoadingStep(38, SWorld_GenerationAltitude.Inst.DebugDraw);
            yield return LoadingStep(39, SWorld_GenerationAltitude.Inst.Clean);
            yield return SWorld_Generation.Inst.Compute_HexesAltitudeData();

            yield return LoadingStep(58, SLua.Inst.CallLuaFile_GenerateGround);
            yield return LoadingStep(59, SItems.Inst.SetInitialItems);
        }
        else
        {
            yield return LoadGameFromFile(filename);
            if (_loadError != null)
            {
                yield break;
            }
        }

        yield return LoadingStep(69, SViewGlobal.Inst.Reset);
        yield return LoadingStep(70, SBlocks.Inst.GenerateData);

        yield return LoadingStep(72, SPlanet.Inst.ComputeTemperaturesInitial);
        yield return LoadingStep(75, SWater.Inst.GenerateWaterFlow);

        yield return LoadingStep(76, "SCamera Reset");
        // Called directly rather than through LoadingStep because it takes an argument, so an
        // exception here is not caught by the step error handler.
        SCamera.Inst.Reset(isLoadingFromSave);

        yield return LoadingStep(82f, SViewWorld.Inst.GenerateMeshes);
        yield return LoadingStep(83f, SViewBlocks.Inst.GenerateMeshes);
        yield return LoadingStep(84f, SViewArea.Inst.GenerateData);
        yield return LoadingStep(85f, SScene3D_Overlay.Inst.GenerateMeshes);
        yield return LoadingStep(86f, SViewWater.Inst.GenerateMesh);
        yield return LoadingStep(87f, SViewWaterflow.Inst.GenerateMesh);
        yield return LoadingStep(88f, SViewClouds.Inst.GenerateMesh);

        yield return LoadingStep(89f, SGame.Inst.GenerateFinalization);
        if (!isLoadingFromSave)
        {
            yield return LoadingStep(89f, SGame.Inst.StartNewGame);
        }

        yield return LoadingStep(90, "Loading finalization");
    }

    /// <summary>
    /// Returns null when the save is usable, otherwise a localized message. Example: a header build
    /// of 900 is below 923 and gets the "old version" message; a build above the running one gets
    /// the "newer version" message unless its tags match this build.
    /// </summary>
    public string GetHeaderBuildVersionStatus(SSaveUtils.Header header)
    {
        if (header.build < buildValidMin)
        {
            return SLoc.Get("Message_LoadingKO_version", SBuildInfos.GetVersionPointBuild(), header.GetVersionPointBuild());
        }
        if (header.build > SBuildInfos.GetBuild() && !header.HasSameTagsAsBuild())
        {
            return SLoc.Get("Message_LoadingKO_newversion", SBuildInfos.GetVersionPointBuild(), header.GetVersionPointBuild());
        }
        return null;
    }

    /// <summary>
    /// The world size must already be set before this runs, because the hex block layout read below
    /// is derived from it.
    /// </summary>
    IEnumerator LoadGameFromFile(string filename)
    {
        var size = GWorld.size;

        yield return LoadingStep(40, "Read file \"" + filename + "\"");

        byte[] fileData = null;
        try
        {
            FileStream fs = File.OpenRead(filename);
            BinaryReader binaryReader = new BinaryReader(fs);
            // The entire file is read into memory; on an IOException fileData stays null and the
            // method exits after the lock check below.
            fileData = binaryReader.ReadBytes((int)fs.Length);
            binaryReader.Close();
            binaryReader.Dispose();
        }
        catch (IOException e)
        {
            SLoad.Inst.LoadError = "Save file locked (" + e.Message + ")";
            Debug.LogError("- Saved file locked! (" + filename + ") " + e.Message + "\n" + e.Source + "\n" + e.StackTrace);
        }
        yield return null;

        SSingleton<SSaveUtils>.Inst.CheckFileUnlocked(filename);

        if (fileData == null)
        {
            yield break;
        }

        yield return LoadingStep(41, "Load header data. file.len=" + fileData.Length);
        MemoryStream stream = new MemoryStream(fileData);
        CBinaryReader r = new CBinaryReader(stream);
        try
        {
            // The header is parsed from the start of the stream; the stream position afterwards
            // marks where the compressed body begins.
            _loadedHeader = new SSaveUtils.Header(r, true);
        }
        catch (System.Exception ex)
        {
            _loadError = "Corrupted file - " + ex.Message;
            yield break;
        }
        int headerSize = (int)stream.Position;

        Debug.Log(SDebug.Tabs + "\t<color=lightblue>- Saved game version=" + _loadedHeader.version + " build: " + GetLoadedFileBuild() + " tags: " + _loadedHeader.GetTagsDebug() + "</color>");

        // A rejected version is reported with the same message the load menu would show.
        string headerBuildStatus = GetHeaderBuildVersionStatus(_loadedHeader);
        if (!string.IsNullOrEmpty(headerBuildStatus))
        {
            _loadError = headerBuildStatus;
            yield break;
        }

        int compressedDataSize = fileData.Length - headerSize;
        yield return LoadingStep(42, "Decompress file. [[ CompressedData.len=" + compressedDataSize + " header.len=" + headerSize + " ]]");
        byte[] compressedData = new byte[compressedDataSize];
        System.Buffer.BlockCopy(fileData, headerSize, compressedData, 0, compressedDataSize);
        // Decompress comes from the statically imported compressor class; a null result is
        // reported as LOADING_ERROR.
        byte[] unCompressedData = Decompress(compressedData);
        if (!Check(unCompressedData != null, "LOADING_ERROR"))
        {
            yield break;
        }

        yield return LoadingStep(43, "Load hexes data. [[ UncompressedData.len=" + unCompressedData.Length + "]]");
        // The uncompressed data starts with fixed-size hex arrays, with offsets in bytes: flags at
        // 0, altitude at 4xy, water at 8xy, contentId at 12xy (1 byte each), contentData at 13xy,
        // groundId at 17xy (1 byte), groundData at 18xy (2 bytes), ending at 20xy. For a 100 by
        // 100 world, xy is 10000 and the dynamic part starts at byte 200000.
        int xy = size.x * size.y;
        int sizeHex = xy * 4 * 5;

        // Flags are copied as raw uints first and then cast element by element into the flag enum
        // array.
        uint[,] tempFlags = new uint[size.x, size.y];
        System.Buffer.BlockCopy(unCompressedData, 0, tempFlags, 0, xy * 4);
        for (int y = 0; y < size.x; y++)
        {
            for (int x = 0; x < size.y; x++)
            {
                GHexes.flags[y, x] = (GHexes.Flag)tempFlags[y, x];
            }
        }
        System.Buffer.BlockCopy(unCompressedData, xy * 4, GHexes.altitude, 0, xy * 4);
        System.Buffer.BlockCopy(unCompressedData, xy * 8, GHexes.water, 0, xy * 4);

        System.Buffer.BlockCopy(unCompressedData, xy * 12, GHexes.contentId, 0, xy);
        System.Buffer.BlockCopy(unCompressedData, xy * 13, GHexes.contentData, 0, xy * 4);
        System.Buffer.BlockCopy(unCompressedData, xy * 17, GHexes.groundId, 0, xy);
        System.Buffer.BlockCopy(unCompressedData, xy * 18, GHexes.groundData, 0, xy * 2);

        // compute altitudes
        yield return SWorld_Generation.Inst.Compute_HexesAltitudeData(true);
        yield return SDll.Dll_Compute_HexesStandards();

        // dynamic part
        stream = new MemoryStream(unCompressedData);
        r = new CBinaryReader(stream);
        stream.Position = sizeHex;
        yield return LoadingStep(50, "Load dynamic data");
        // Sections are read one after another from the same stream, so this order and these tag
        // conditions fix the layout the file must have. A section is read only when its tag is
        // present in the header.
        yield return LoadingStep_FromFileWithLabel(59f, SPlanetOptions.Inst.Load, r);
        if (SLoad.Inst.HasLoadedFileTag(SSaveUtils.Tags.CREATIVE))
        {
            yield return LoadingStep_FromFileWithLabel(59.5f, SCreative.Inst.Load, r);
        }
        yield return LoadingStep_FromFileWithLabel(60f, SMain.Inst.Load, r);
        yield return LoadingStep_FromFileWithLabel(61f, SGame.Inst.Load, r);
        yield return LoadingStep_FromFileWithLabel(63f, SPlanet.Inst.Load, r);
        yield return LoadingStep_FromFileWithLabel(64f, SItems.Inst.Load, r);
        if (SLoad.Inst.HasLoadedFileTag(SSaveUtils.Tags.SPACELIFT_CABLE))
        {
            yield return LoadingStep_FromFileWithLabel(64.5f, SSpaceLift.Inst.Load, r);
        }
        if (SLoad.Inst.HasLoadedFileTag(SSaveUtils.Tags.FARMS))
        {
            yield return LoadingStep_FromFileWithLabel(64.75f, SFarms.Inst.Load, r);
        }
        yield return LoadingStep_FromFileWithLabel(65f, SWater.Inst.Load, r);
        yield return LoadingStep_FromFileWithLabel(66f, SDrones.Inst.Load, r);
        yield return LoadingStep_FromFileWithLabel(67f, SWays.Inst.Load, r);
        yield return LoadingStep_FromFileWithLabel(68f, SCamera.Inst.Load, r);
        if (SLoad.Inst.HasLoadedFileTag(SSaveUtils.Tags.ANIMALS_ACHIEVEMENTS))
        {
            yield return LoadingStep_FromFileWithLabel(68.5f, SEnvironmentFX.Inst.Load, r);
        }
        yield return LoadingStep_FromFileWithLabel(69f, SScenesManager.Inst.LoadAllScenes, r);
        // Files saved without MOUNTAIN_TYPE_FIX get the mountain type correction applied after
        // loading.
        if (!SLoad.Inst.HasLoadedFileTag(SSaveUtils.Tags.MOUNTAIN_TYPE_FIX))
        {
            yield return LoadingStep(69.5f, SWorld_Generation.Inst.FixMountainType);
        }
        yield return LoadingStep(69.8f, SWorld_Generation.Inst.CheckMineralsDepleted);
        // The closing label confirms that the reader ended exactly at the end of the dynamic part.
        if (!r.CheckLabel("DYNAMIC PART END", true))
        {
            yield break;
        }
        r.Close();
    }

    /// <summary>
    /// Updates the bar and text, logs the total and per-step time, and records the previous step's
    /// duration, since each step's length is known only when the next one starts. It then waits
    /// four frames so the UI can redraw before the step runs.
    /// </summary>
    IEnumerator LoadingStep_detail(float progress, System.Action method, string stepText, int additionalTabs)
    {
        _progress = progress;
        _loadText = stepText + "...";
        Debug.Log(SDebug.Tabs + "<color=lightblue>- Loading completed at " + progress + "% in " + SMisc.Round(Time.realtimeSinceStartup - _loadingStart, 2) + "s. (" + SMisc.Round(Time.realtimeSinceStartup - _lastTime, 2) + "s) \t" + stepText + "...</color>");
        if (_lastStepText != null)
        {
            _durationsText += SMisc.Round(Time.realtimeSinceStartup - _lastTime, 2) + "\t" + _lastStepText + "\n";
        }
        _lastStepText = stepText;
        _lastTime = Time.realtimeSinceStartup;
        yield return null;
        yield return null;
        yield return null;
        yield return null;
        try
        {
            method?.Invoke();
        }
        catch
        {
            _loadError = stepText + " - " + progress + "%";
            if (_subCoroutine != null)
            {
                SMain.Inst.StopCoroutine(_subCoroutine);
            }
            if (_loadCoroutine != null)
            {
                SMain.Inst.StopCoroutine(_loadCoroutine);
            }
            SMain.Inst.StartCoroutine(EndCoroutine());
            yield break;
        }
    }
}
