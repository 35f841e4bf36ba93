/*
 * Discovers, creates and loads mods kept as folders under the game's data folder, with the shared
 * list in GMods.mods. Init makes sure the Mods folder exists and, if the store is initialized,
 * calls RefreshMods. That clears the list, adds one entry per local subfolder, then appends the
 * store's subscribed mods in a callback that also applies saved order and active flags from
 * PlayerPrefs. OnModListChanged is raised after each change. Active mods then feed save discovery
 * and Lua loading, during which GMods.currentLoadingMod holds the mod whose mod.lua is running.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using static SDebug;

public static class GMods
{
    public static List<CMod> mods = new List<CMod>();
    /// <summary>
    /// Holds a mod only while LoadLuaMods runs and is null again once it returns.
    /// </summary>
    public static CMod currentLoadingMod = null;
}
public class SMods : SSingleton<SMods>
{

    private DirectoryInfo _modsLocalDirectory;


    #region Properties
    /// <summary>
    /// Rebuilt from the data folder of SSaveUtils on every access.
    /// </summary>
    public string ModsDirectory => SSaveUtils.Inst.GetDataFolder() + "/Mods";
    #endregion

    public void Init()
    {

        _modsLocalDirectory = new DirectoryInfo(ModsDirectory);
        if (!_modsLocalDirectory.Exists)
        {
            _modsLocalDirectory.Create();
        }

        // The folder is created even when the store is not ready, but then no mod list is built.
        if (!SStore.Inst.IsInitialized())
        {
            Debug.LogError("Error when trying to initialize workshop, store not initialized.");
            return;
        }
        RefreshMods();
    }

    public void RefreshMods()
    {
        GMods.mods.Clear();
        OnModListChanged?.Invoke();

        FindLocalMods();
        // Local mods are added synchronously; subscribed mods arrive in this callback, so saved
        // order and active flags are applied only when it runs.
        SStore.Inst.FindSubscribedMods((List<CMod> mods) =>
        {
            GMods.mods.AddRange(mods);
            OnModListChanged?.Invoke();

            ApplyPlayerPrefs();
        });
        SStore.Inst.TryDownloadModsInfos();
    }

    public void ApplyOnActiveMods(System.Action<CMod> action)
    {
        foreach (CMod mod in GMods.mods)
        {
            if (!mod.active)
                continue;
            action(mod);
        }
    }

    public List<FileInfo> GetModsSaves()
    {
        List<FileInfo> saves = new List<FileInfo>();
        ApplyOnActiveMods((CMod mod) =>
        {
            // GetFiles without a search option looks only at the top of the Saves folder, not its
            // subfolders.
            DirectoryInfo savesInfo = new DirectoryInfo(mod.path + "/Saves");
            if (!savesInfo.Exists)
                return;
            saves.AddRange(savesInfo.GetFiles("*.save"));
        });
        return saves;
    }

    public bool TryCreateNewMod(string title)
    {
        // The title is used as the folder name as given; an existing folder makes the method
        // return false without changing anything.
        string path = ModsDirectory + "/" + title;
        DirectoryInfo modInfos = new DirectoryInfo(path);
        if (modInfos.Exists)
        {
            Debug.Log(path + " already exists");
            return false;
        }
        modInfos.Create();

        var mod = new CMod
        {
            path = path,
            title = title
        };


        //Init direcrory
        CopyFilesRecursively(Application.streamingAssetsPath + "/Mods", mod.path);

        // init VSCode parameters
        Directory.CreateDirectory(mod.path + "/.vscode");
        // Points the Lua workspace library at the game's streaming Lua folder so the editor can
        // resolve the game's Lua definitions.
        File.WriteAllText(mod.path + "/.vscode/settings.json", "{\t\"Lua.workspace.library\": [\n\t\t\"" + Application.streamingAssetsPath + "/Lua\"\n\t]\n}");
        File.WriteAllText(mod.path + "/.vscode/extensions.json", "{\t\"recommendations\": [\n\t\t\"sumneko.lua\"\n\t]\n}");

        // Added without going through ApplyPlayerPrefs, so its active flag is whatever CMod starts
        // with.
        GMods.mods.Add(mod);
        OnModListChanged?.Invoke();
        return true;
    }

    public void LoadLuaMods()
    {
        ApplyOnActiveMods((CMod mod) =>
        {
            Debug.Log("- Loading mod " + mod.path);
            DirectoryInfo modPath = new DirectoryInfo(mod.path);
            // A missing folder is skipped; a folder without mod.lua still becomes
            // currentLoadingMod but runs nothing.
            if (!modPath.Exists)
                return;
            GMods.currentLoadingMod = mod;
            var main = Path.Combine(mod.path, "mod.lua");
            if (File.Exists(main))
                SLua.Inst.DoFile(main);

        });
        GMods.currentLoadingMod = null;
    }

    public event System.Action OnModListChanged;

    private void ApplyPlayerPrefs()
    {
        // OrderBy is stable and unsaved mods default to -1, so they come first in discovery order;
        // saved {A:1, B:0} plus unsaved C gives C, B, A. The list is replaced, not sorted in
        // place.
        GMods.mods = GMods.mods.OrderBy(mod => PlayerPrefs.GetInt("order" + mod.path, -1)).ToList();
        GMods.mods.ForEach((CMod mod) =>
        {
            // A mod with no saved key defaults to 1, so new mods start active.
            mod.active = PlayerPrefs.GetInt(mod.path, 1) == 1;
        });

    }

    private void FindLocalMods()
    {
        foreach (DirectoryInfo subDirectory in _modsLocalDirectory.EnumerateDirectories())
        {
            CMod modInfo = new CMod { path = subDirectory.FullName, title = subDirectory.Name };
            GMods.mods.Add(modInfo);
            OnModListChanged?.Invoke();
        }
    }

    private void CopyFilesRecursively(string sourcePath, string targetPath)
    {
        //Now Create all of the directories
        foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
        {
            // Target paths are made by replacing the source prefix in each path; directories are
            // created first so File.Copy has somewhere to write, .meta files are skipped and
            // existing files are overwritten.
            Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
        }

        //Copy all the files & Replaces any files with the same name
        foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            if (!newPath.EndsWith(".meta"))
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
    }
}
