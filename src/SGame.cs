/*
 * Runs game-wide progression over the GGame globals: level lookup and advancing, landmark
 * shortcuts tied to a city or to tower coords, population totals, achievements, autosave timing
 * and HUD visibility. Update runs once per frame; it advances the autosave timer while the game is
 * not paused, recomputes population from the cities, repairs level 12 saves that lack a placed
 * spacelift, levels up when the dialog scene allows it and a next level exists, prunes landmarks
 * whose tower is gone and moves the camera on shortcut keys. Save and Load handle level,
 * population, stats, cities, completed dialogs, characters and landmarks in one fixed order, with
 * file tag checks guarding fields that some files lack.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SGame : SSingleton<SGame>
{
    /// <summary>
    /// Seconds of unscaled time counted outside pause; Update autosaves and resets it at 300, so
    /// one autosave per five unpaused minutes.
    /// </summary>
    float _autoSaveTimer = 0;
    int2[] _neis = new int2[7];

    /// <summary>
    /// Raised by LevelUp after GGame.level has already moved to the next level.
    /// </summary>
    public event Action EventLevelUp;

    // ==================================================================================================================

    public CLevel GetLevel(int levelNumber)
    {
        // Linear search by levelNumber, returning null when no level matches; callers use that
        // null to mean there is no next level.
        for (int i = 0; i < GGame.levels.Count; i++)
            if (GGame.levels[i].levelNumber == levelNumber)
                return GGame.levels[i];

        return null;
    }
    public CLandmark AddLandmarkIFN(CCity city = null, int2 towerCoords = default)
    {
        // With a city it matches by city; without one it matches by tower coords, so a city
        // landmark never matches a tower lookup. A landmark is added only when none is found, so
        // repeated calls create no duplicates.
        CLandmark landmark = GGame.landmarks.Find(x => (city != null && x.city == city) || (city == null && x.coordsTower == towerCoords));
        if (landmark == null)
            GGame.landmarks.Add(landmark = new CLandmark(city, towerCoords));
        return landmark;
    }
    public CLandmark GetLandmark(int2 coords)
    {
        return GGame.landmarks.Find(x => x.coordsTower == coords);
    }
    public CLandmark GetLandmark(CCity city)
    {
        return GGame.landmarks.Find(x => x.city == city);
    }
    public void RemoveLandmark(CCity city)
    {
        // Removes every landmark bound to this city.
        GGame.landmarks.RemoveAll(x => x.city == city);
    }
    public void StartNewGame()
    {
        GGame.level = GetLevel(1);
    }
    public void Reset()
    {
        // Zeroes both population stats, marks every dialog incomplete and drops all landmarks;
        // levels and cities are not touched here.
        GGame.statFloodedPop = 0;
        GGame.statBombedPop = 0;

        for (int i = 0; i < GGame.dialogs.Count; i++)
            GGame.dialogs[i].isComplete = false;

        GGame.landmarks.Clear();
    }
    public void GenerateFinalization()
    {
        // Level texts are regenerated before the scenes refresh, so the refresh shows the new
        // texts.
        foreach (CLevel level in GGame.levels)
            level.GenerateTexts();
        SSingleton<SScenesManager>.Inst.RefreshTexts();

        // Every city gets a landmark, then every dynamic item that is a landmark structure gets a
        // tower landmark; AddLandmarkIFN keeps a second run from duplicating them.
        foreach (CCity city in GGame.cities)
            AddLandmarkIFN(city);

        foreach (var itemCoords in GItems.itemsDynamicCoords)
            if (SSingleton<SWorld>.Inst.GetContent(itemCoords) is CItem_ContentLandmark)
                AddLandmarkIFN(null, itemCoords);
    }

    /// <summary>
    /// The write order here is exactly the read order in Load; a new or moved field needs the same
    /// change there, behind a file tag so files without it still read correctly.
    /// </summary>
    public void Save(CBinaryWriter w)
    {
        // level
        w.Write(GGame.level.levelNumber);
        w.Write(GGame.population);

        // cities
        w.Write(GGame.statFloodedPop);
        w.Write(GGame.statBombedPop);
        w.Write(GGame.cities.Count);
        for (int i = 0; i < GGame.cities.Count; i++)
            GGame.cities[i].Save(w, i);

        // dialogs
        w.Write(GGame.dialogs.Count(x => x.isComplete));
        // Only completed dialogs are stored: first their count, then a name and face id for each.
        for (int i = 0; i < GGame.dialogs.Count; i++)
        {
            if (GGame.dialogs[i].isComplete)
            {
                w.Write(GGame.dialogs[i].codeName);
                w.Write(GGame.dialogs[i].characterFaceId);
            }
        }

        // characters
        w.Write(GGame.characters.Count);
        // Each character is stored as its name, face type and first year, read back in that order
        // when the CHARACTERS_AGING tag is present.
        for (int i = 0; i < GGame.characters.Count; i++)
        {
            var character = GGame.characters[i];
            w.Write(character.codeName);
            w.Write(character.currentFaceType);
            w.Write(character.yearOfFirstApparition);
        }

        // shortcuts
        w.Write(GGame.landmarks.Count);
        // Each landmark serializes itself and is rebuilt in Load through the CLandmark reader
        // constructor.
        foreach (var landmark in GGame.landmarks)
            landmark.Save(w);
    }
    public void Load(CBinaryReader r)
    {
        // Restarting the timer keeps an autosave from firing soon after loading.
        _autoSaveTimer = 0;

        GGame.level = GetLevel(r.Readint());
        GGame.population = r.Readlong();
        GGame.statFloodedPop = r.Readlong();
        // Without the tag nothing is read and statBombedPop keeps its value from before this call.
        if (SSingleton<SLoad>.Inst.HasLoadedFileTag(SSaveUtils.Tags.STAT_BOMBED_POP)) // don't increment version record, might break local record
            GGame.statBombedPop = r.Readlong();

        int count = r.Readint();
        // Cities are cleared before reading, and each new city receives its index, matching the
        // index passed to Save.
        GGame.cities.Clear();
        for (int i = 0; i < count; i++)
            GGame.cities.Add(new CCity(r, i));

        // The face id is read whenever the tag is present, even for a name that matches no dialog,
        // so the stream stays aligned; unknown names are skipped. Dialogs absent from the file
        // keep their current isComplete.
        int dialogCount = r.Readint();
        for (int i = 0; i < dialogCount; i++)
        {
            string name = r.ReadString();
            CDialog dial = GGame.dialogs.Find(dial => dial.codeName == name);
            bool hasFaceId = SSingleton<SLoad>.Inst.HasLoadedFileTag(SSaveUtils.Tags.CHARACTERS_AGING);
            int faceId = hasFaceId ? r.ReadInt32() : 0;
            if (dial != null)
            {
                dial.isComplete = true;
                if (hasFaceId)
                    dial.characterFaceId = faceId;
            }
        }

        // characters
        if (SSingleton<SLoad>.Inst.HasLoadedFileTag(SSaveUtils.Tags.CHARACTERS_AGING))
        {
            // Both ints are read before the null check, so a record with an unknown name still
            // consumes its full size.
            int characterCount = r.Readint();
            for (int i = 0; i < characterCount; i++)
            {
                string name = r.ReadString();
                var chara = GGame.characters.Find(chara => chara.codeName == name);
                int faceType = r.Readint();
                int yearOfFirstApparition = r.Readint();
                if (chara != null)
                {
                    chara.currentFaceType = faceType;
                    chara.yearOfFirstApparition = yearOfFirstApparition;
                }
            }
        }

        // shortcuts
        int shortcutsCount = r.Readint();
        // Landmarks are appended to the existing list.
        for (int i = 0; i < shortcutsCount; i++)
            GGame.landmarks.Add(new CLandmark(r));

        // update level if current one is a level added on last beta
        if (!SSingleton<SLoad>.Inst.HasLoadedFileTag(SSaveUtils.Tags.LEVEL_14_ADDED) && GGame.level.levelNumber >= 14 && GGame.level.levelNumber <= 18)
        {
            // E.g. a file without the tag saved at level 15 resumes at level 16; levels below 14
            // or above 18 are kept.
            Debug.LogWarning("Level up because of level 14 (trees) addition. Level: " + GGame.level.levelNumber + " => " + (GGame.level.levelNumber + 1));
            GGame.level = GetLevel(GGame.level.levelNumber + 1);
        }
    }

    public void Update()
    {
        SDebug.FPS_Start("- SGame.Update()", 1);

        // time
        if (!SSceneSingleton<SScenePause>.Inst.Active)
            _autoSaveTimer += Time.unscaledDeltaTime;
        // Because the timer uses unscaled time, game speed does not change the autosave interval.
        if (_autoSaveTimer >= 300f)
        {
            _autoSaveTimer = 0;
            SSingleton<SSave>.Inst.Save(SSave.SaveType.AutoSave);
        }
        SSingleton<SMusics>.Inst.SetAmbiance(SMusics.Ambiance.Game);

        // dev mode speed game
        if (GGame.debugDevMode)
            GMain.simuPlanetTime_Scale = GInputs.debugPlanetSpeed.IsKey() ? 10 : 1;

        // compute new
        GGame.population = 0;
        // Rebuilt from zero each frame as the sum of city populations cast to long, so
        // CheckAchievements always sees the current total.
        for (int i = 0; i < GGame.cities.Count; i++)
            GGame.population += (long)GGame.cities[i].population;
        CheckAchievements();

        // repair level 12 saves without spacelift
        if (SSingleton<SSpaceLift>.Inst.coordsOnPlanet.Negative && GGame.level.levelNumber == 12)
        {
            // Runs when the level is 12 but no spacelift position is set: the first dynamic item
            // that is a spacelift base is destroyed, the level drops to 11, and the dialogs opened
            // by finishing level 11 are reset so they can play again. With the level at 11 the
            // condition no longer holds on the next frame.
            int spaceliftBase = GItems.itemsDynamicCoords.FindIndex(x => SSingleton<SWorld>.Inst.GetContent(x) == GItems.spaceliftBase);
            if (spaceliftBase >= 0)
            {
                int2 coords = GItems.itemsDynamicCoords[spaceliftBase];
                Debug.Log($"- Detected a spacelift base at level 12 {coords} without coordsOnPlanet set. Destroy it.");
                GItems.spaceliftBase.Destroy(coords, true, false);
            }

            Debug.Log($"- Hack triggered to level down level 12 beta players without spacelift.");
            GGame.level = SSingleton<SGame>.Inst.GetLevel(11);
            // Only dialogs whose open condition is finishing level 11 are reset; all others keep
            // their state.
            foreach (var dialog in GGame.dialogs)
                if (dialog.openCondition is CCondition_LevelFinished level && level.level.levelNumber == 11)
                {
                    dialog.isComplete = false;
                    Debug.Log("- Reset dialog " + dialog.codeName);
                }
        }

        // check level up
        if (!SSceneSingleton<SSceneLevels>.Inst.Active && SSceneSingleton<SSceneDialogV2>.Inst.IsReadyToLevelUP() && GetLevel(GGame.level.levelNumber + 1) != null)
            LevelUp();

        // hide UI
        if (GInputs.hideUI.IsKeyDown())
        {
            // The flag is flipped first, then applied to every HUD canvas at once by
            // RefreshHideUI.
            GGame.hideUI = !GGame.hideUI;
            RefreshHideUI();
        }

        // dead landmark shortcuts
        if (GScene3D.actionMode != GScene3D.ActionModes.Drag)
            GGame.landmarks.RemoveAll(x => x.city == null && !(SSingleton<SWorld>.Inst.GetContent(x.coordsTower) is CItem_ContentLandmark) && !(SSingleton<SWorld>.Inst.GetContent(x.coordsTower) is CItem_ContentSpaceLift) && !(SSingleton<SWorld>.Inst.GetContent(x.coordsTower) is CItem_ContentConstructionSite));

        // KEY SHORTCUTS: request going to landmark
        for (int g = 0; g < GInputs.landmarks.Length; g++)
            if (GInputs.landmarks[g].IsKeyDown() && !GGame.isAnimalMode)
            {
                // Key index g maps to shortcut number g + 1, e.g. the first key looks for
                // shortcutNumber 1; the current camera focus is pushed into the camera history
                // before the move.
                int shortcut = g + 1;
                CLandmark city = GGame.landmarks.Find(x => x.shortcutNumber == shortcut);
                if (city != null)
                {
                    SSingleton<SHistory>.Inst.historyCamera.Add(GCamera.focusCoords);
                    SSingleton<SCamera>.Inst.MoveCameraTo(city.Coords, -1);
                }
            }

        SDebug.FPS_End();
    }
    public void LevelUp()
    {
        // A next level must exist: GetLevel returns null otherwise, and GGame.level would become
        // null. Update checks this before calling; stats upload and sound happen before the level
        // changes, and the event fires last.
        SStore.Inst.UploadStats();

        GAudio.levelup.Play(int2.negative);
        GGame.level = GetLevel(GGame.level.levelNumber + 1);
        Debug.Log($"- Game : new level number={GGame.level.levelNumber}");

        // raise event
        EventLevelUp?.Invoke();
    }
    public void RefreshHideUI()
    {
        // Every HUD canvas follows the same flag, shown when hideUI is false.
        SSceneSingleton<SSceneHud>.Inst.ShowCanvas(!GGame.hideUI);
        SSceneSingleton<SSceneHud_Infos>.Inst.ShowCanvas(!GGame.hideUI);
        SSceneSingleton<SSceneHud_Minimap>.Inst.ShowCanvas(!GGame.hideUI);
        SSceneSingleton<SSceneHud_Selection>.Inst.ShowCanvas(!GGame.hideUI);
        SSceneSingleton<SSceneHud_ItemsBars>.Inst.ShowCanvas(!GGame.hideUI);
        SSceneSingleton<SSceneTooltip>.Inst.ShowCanvas(!GGame.hideUI);
        SSceneSingleton<SSceneCharts>.Inst.ShowCanvas(!GGame.hideUI);
        SSceneSingleton<SSceneDialogV2>.Inst.ShowCanvas(!GGame.hideUI);
    }

    void CheckAchievements()
    {
        // The first threshold scales with city count, e.g. 4 cities need a population of at least
        // 13.
        if (GGame.population >= GGame.cities.Count * 3 + 1)
            GAchievements.ach_pop_10.SetAchievement();
        if (GGame.population >= 1_000_000)
            GAchievements.ach_pop_1M.SetAchievement();
        if (GGame.population >= 10_000_000)
            GAchievements.ach_pop_10M.SetAchievement();

        // End-game achievements are checked every frame while the current objective is the
        // end-game condition.
        if (GGame.level.objective is CCondition_EndGame)
        {
            if (SSingleton<SPlanetOptions>.Inst.IsHardMode())
                GAchievements.ach_end_very_difficult.SetAchievement();
            if (SSingleton<SPlanet>.Inst.GetYear() < 100)
                GAchievements.ach_end_under_100.SetAchievement();
        }
    }

    public CCity GetCity(int2 coords)
    {
        // The city index comes from per-tile data on the city item; a tile without a city returns
        // null.
        if (SSingleton<SWorld>.Inst.GetContent(coords) is CItem_ContentCity cityItem)
            return GGame.cities[cityItem.dataCityID.GetValue(coords)];
        return null;
    }
    public CCity GetBiggestCity(CCity citySkipped = null)
    {
        // Keeps the most populous city other than citySkipped; the strict comparison keeps the
        // earlier city on ties, and the result is null when no other city exists.
        CCity city = null;
        for (int i = 0; i < GGame.cities.Count; i++)
            if (GGame.cities[i] != citySkipped)
                if (city == null || GGame.cities[i].population > city.population)
                    city = GGame.cities[i];

        return city;
    }
}
