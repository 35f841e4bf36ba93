/*
 * A store backend over the Steamworks API. Init starts Steam, records ownership, and copies the
 * player's achievements and stats from Steam into the static GAchievements fields. The other
 * methods forward achievements, stats, language and workshop queries to Steam, but every Steam
 * call is guarded by _initiliazed. After a failed Init they only run the base-class part or return
 * early, and GetLanguage falls back to the offline system-language mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Steamworks;
using UnityEngine;

public class SSteam : SStore
{
    const string storeUrl = "steam://openurl/https://store.steampowered.com/app/STEAM_APP_ID";

    public override void Init()
    {
        // A failed SteamAPI.Init leaves the flag false, so a later Init call tries again.
        if (_initiliazed)
            return;

        if (!SteamAPI.Init())
        {
            Debug.LogWarning("- Steam: SteamAPI.Init() failed, Steam is not running: no licence, no achievements, no workshop.");
            return;
        }

        _initiliazed = true;
        _playerId = SteamUser.GetSteamID().ToString();
        _ownsApp = SteamApps.BIsSubscribed();
        // Ownership counts as demo or full game depending on which build is running, never both.
        _ownsDemo = _ownsApp && GGame.isDemo;
        _ownsFullGame = _ownsApp && !GGame.isDemo;

        // current achievements & stats from Steam
        foreach (FieldInfo field in typeof(GAchievements).GetFields())
        {
            // The fields are static, so GetValue takes null. Only CAchievement, CStat<int> and
            // CStat<float> fields are read, and a failed Steam read keeps the field's current
            // value.
            object stat = field.GetValue(null);
            if (stat is CAchievement a) { if (SteamUserStats.GetAchievement(a.name, out bool done)) a.value = done; }
            else if (stat is CStat<int> si) { if (SteamUserStats.GetStat(si.name, out int v)) si.value = v; }
            else if (stat is CStat<float> sf) { if (SteamUserStats.GetStat(sf.name, out float v)) sf.value = v; }
        }
        Debug.Log("- Steam: player=" + _playerId + " ownsApp=" + _ownsApp);
    }

    public override void OpenDemoWeb()
    {
        Application.OpenURL(storeUrl);
    }

    public override GLoc.LanguageName GetLanguage()
    {
        if (!_initiliazed)
            return SStore_Offline.SystemLanguage();
        string steamApi = SteamApps.GetCurrentGameLanguage();
        // List.Find returns the element type's default when no entry matches the Steam language
        // code.
        return GLoc.langages.Find(x => x.steamAPI == steamApi);
    }

    public override void SetAchievement(string name, bool store = true)
    {
        if (!_initiliazed)
            return;
        SteamUserStats.SetAchievement(name);
        // With store false the achievement is set in Steam but not uploaded until a later
        // UploadStats.
        if (store)
            UploadStats();
    }

    public override void SetStat<T>(CStat<T> stat)
    {
        base.SetStat(stat);
        if (!_initiliazed)
            return;
        object value = stat.value;
        // The value is boxed so its type can be checked at run time. Stats that are neither int
        // nor float are not sent to Steam.
        if (value is int i) SteamUserStats.SetStat(stat.name, i);
        else if (value is float f) SteamUserStats.SetStat(stat.name, f);
    }

    public override void UploadStats()
    {
        base.UploadStats();
        if (_initiliazed)
            SteamUserStats.StoreStats();
    }

    public override Dictionary<string, string> GetAllStats(bool achievementsToo) => StatsOf(achievementsToo);

    // Achievements and stats of GAchievements, by name (also the offline store's)
    public static Dictionary<string, string> StatsOf(bool achievementsToo)
    {
        var stats = new Dictionary<string, string>();
        foreach (FieldInfo field in typeof(GAchievements).GetFields())
        {
            object stat = field.GetValue(null);
            // Achievements are included only when asked, while stats always are. Entries are keyed
            // by name, so a later field with the same name overwrites an earlier one.
            if (stat is CAchievement a) { if (achievementsToo) stats[a.name] = a.value.ToString(); }
            else if (stat is CStat<int> si) stats[si.name] = si.value.ToString();
            else if (stat is CStat<float> sf) stats[sf.name] = sf.value.ToString();
        }
        return stats;
    }

    public override void ResetAllStats(bool achievementsToo)
    {
        base.ResetAllStats(achievementsToo);
        if (!_initiliazed)
            return;
        // StoreStats right after the reset makes it persist on Steam's side.
        SteamUserStats.ResetAllStats(achievementsToo);
        SteamUserStats.StoreStats();
    }

    public override void FindSubscribedMods(Action<List<CMod>> callback)
    {
        var mods = new List<CMod>();
        if (_initiliazed)
        {
            uint nb = SteamUGC.GetNumSubscribedItems();
            var ids = new PublishedFileId_t[nb];
            // GetSubscribedItems returns how many ids it actually filled, which bounds the loop.
            // Items without install info are skipped.
            nb = SteamUGC.GetSubscribedItems(ids, nb);
            for (int i = 0; i < nb; i++)
                if (SteamUGC.GetItemInstallInfo(ids[i], out _, out string folder, 1024, out _))
                    mods.Add(new CMod { path = folder, title = Path.GetFileName(folder), storeInfos = new CModStoreInfos { id = ids[i].m_PublishedFileId } });
        }
        // The callback runs synchronously, with an empty list when Steam is not initialised.
        callback(mods);
    }
}
