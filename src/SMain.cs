/*
 * Boots the game's systems and drives them each frame. Awake and Start initialise subsystems and
 * scenes and apply the options. Each Update then advances real time and updates input, scenes,
 * camera and audio. While a game is playing, it also advances the simulation clocks by the game
 * speed and updates the simulation and view systems in a fixed order.
 */
using System;
using System.Collections;
using UnityEngine;

public class SMain : MonoBehaviour
{
    public static SMain Inst { get; private set; }

    public event Action OnToggleDebug;

    bool _booted;

    // ==================================================================================================================

    void Awake()
    {
        Inst = this;

        SModding.Inst.CreateSingletons();
        SBuildInfos.LoadFromBuildFile();
        SStore.Inst.Init();
        SOptions.Inst.Init();
        SLoc.Inst.Load();
        SLua.Inst.Init();
        SMods.Inst.Init();
        SMouse.Inst.Init();
        SViewArea.Inst.Init();
        SViewBlocks.Inst.Init();
        SViewClouds.Inst.Init();
        SViewWaterflow.Inst.Init();
        // After each level-up, PlaceSpaceLiftIFP is called if the current level's objective is to
        // finish a space lift recipe.
        SGame.Inst.EventLevelUp += () => { if (GGame.level.objective is CCondition_FinishSpaceLiftRecipe) SSpaceLift.Inst.PlaceSpaceLiftIFP(); };
    }

    void Start()
    {
        SScenesManager.Inst.LoadScenes_Scene3D();
        SScenesManager.Inst.LoadScenes_OtherScenes();
        SScenesManager.Inst.LoadScenes_Finalize();
        SBomb.Inst.Init();
        SScenesManager.Inst.InitAllScenes();
        // The options are applied only once every scene has been initialised above.
        foreach (COption[] options in GOptions.listOptions)
            foreach (COption option in options)
                if (!(option is COptionList_Resolution))    // Unity restores the window's resolution itself
                    option.Apply();
        // Update and LateUpdate do nothing until this is set, so no frame runs before Start has
        // finished.
        _booted = true;
    }

    public bool IsPausedInMenu() => GGame.isPlaying && SSceneSingleton<SScenePause>.Inst.Active;

    public bool IsPauseInput() => GInputs.IsWaitingForInputBinding || SSceneSingleton<SSceneUIOverlay>.Inst.IsLoading();

    // ==================================================================================================================

    void Update()
    {
        if (!_booted)
            return;

        // Unscaled time keeps the real-time clocks moving while Time.timeScale is 0 in the pause
        // menu.
        float dt = Time.unscaledDeltaTime;
        // The previous value lets SMisc.CheckRealTime and GetAnimIndex_realtime detect a period
        // crossed during this frame.
        GMain.frameRealTime_LastFrame = GMain.frameRealTime;
        GMain.frameRealTime += dt;
        GMain.frameRealTime_DeltaTime = dt;

        if (GInputs.debug_v2.IsKeyDown())
        {
            GGame.debugInfos = !GGame.debugInfos;
            OnToggleDebug?.Invoke();
        }

        SInputs.Inst.Update();
        if (GGame.isPlaying)
        {
            SMouse.Inst.Update();
            SCursor.Inst.Update();
        }
        SScenesManager.Inst.UpdateAllScenes();
        if (GGame.isPlaying)
        {
            SSceneCinematic.Inst.UpdateJustBeforeCamera();
            SCamera.Inst.Update();
        }
        SStore.Inst.Update();
        SSounds.Inst.Update();
        SMusics.Inst.Update();

        if (!GGame.isPlaying)
            return;

        // The pause menu freezes both the simulation clocks and Unity's time scale. For example,
        // at speed 2 with a 0.016 s frame, the units clock grows by 0.032 times
        // simuUnitsTime_Scale.
        float speed = IsPausedInMenu() ? 0 : GMain.userGameSpeed;
        Time.timeScale = speed;
        // The last-frame copies let SMisc.CheckSimuUnitsTime spot a crossed period. timePlayed
        // counts real time, including time spent paused in the menu.
        GMain.simuUnitsTime_LastFrame = GMain.simuUnitsTime;
        GMain.simuUnitsDeltaTime = dt * speed * GMain.simuUnitsTime_Scale;
        GMain.simuUnitsTime += GMain.simuUnitsDeltaTime;
        GMain.simuPlanetTime_LastFrame = GMain.simuPlanetTime;
        GMain.simuPlanetTime += dt * speed * GMain.simuPlanetTime_Scale;
        GMain.timePlayed += dt;

        SGame.Inst.Update();
        SPlanet.Inst.Update();
        SItems.Inst.Update();
        SItems.Inst.Update01s_DynamicItems();
        SItems.Inst.Update10s_Planet();
        SItems.Inst.Update30s_Planet();
        SCities.Inst.Update();
        SBomb.Inst.Update();
        SWater.Inst.Update();
        SRain.Inst.Update();
        SFarms.Inst.Update();
        SWarnings.Inst.Update();
        SWays.Inst.Update();
        SDrones.Inst.Update();
        SWays_PF.Inst.Update();
        SEnvironmentFX.Inst.Update();
        SViewWorld.Inst.Update();
        SViewBlocks.Inst.Update();
        SViewClouds.Inst.Update();
        SViewWater.Inst.Update();
        SViewWaterflow.Inst.Update();
        SViewGlobal.Inst.Update();
        SViewArea.Inst.Update();
    }

    void LateUpdate()
    {
        if (_booted)
            SScenesManager.Inst.LateUpdateAllScenes();
    }

    void OnApplicationQuit()
    {
        SCamera.Inst.OnQuit();
        SViewWorld.Inst.OnApplicationQuit();
    }

    // ==================================================================================================================

    public void Reset()
    {
        GMain.userGameSpeed = 1;
        // The last-frame copies are reset too, so no period appears crossed on the first frame.
        GMain.simuUnitsTime = GMain.simuUnitsTime_LastFrame = 0;
        GMain.simuPlanetTime = GMain.simuPlanetTime_LastFrame = 0;
        GMain.simuUnitsDeltaTime = 0;
        GMain.timePlayed = 0;
    }

    public void Save(CBinaryWriter w)
    {
        w.Write(GMain.simuUnitsTime);
        w.Write(GMain.simuPlanetTime);
        w.Write(GMain.userGameSpeed);
        w.Write(GMain.timePlayed);
    }

    public void Load(CBinaryReader r)
    {
        // Setting the last-frame copies to the loaded time keeps a period from appearing crossed
        // on the first frame after loading.
        GMain.simuUnitsTime = GMain.simuUnitsTime_LastFrame = r.ReadDouble();
        GMain.simuPlanetTime = GMain.simuPlanetTime_LastFrame = r.ReadDouble();
        GMain.userGameSpeed = r.ReadSingle();
        GMain.timePlayed = r.ReadSingle();
    }
}
