/*
 * A store backend for running without any store. The app is always owned, and demo or full game
 * follows the build. Achievements and stats live in PlayerPrefs under "store_" plus their name:
 * Init loads them into the GAchievements fields and SetStat writes them back. Listing reuses
 * SSteam.StatsOf, so both backends report the same format.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class SStore_Offline : SStore
{
    const string prefsPrefix = "store_";
    const string storeUrl = "https://store.steampowered.com/app/STEAM_APP_ID";

    public override void Init()
    {
        if (_initiliazed)
            return;

        _initiliazed = true;
        _ownsApp = true;
        _ownsDemo = GGame.isDemo;
        _ownsFullGame = !GGame.isDemo;

        // restore local achievements & stats
        foreach (FieldInfo field in typeof(GAchievements).GetFields())
        {
            object stat = field.GetValue(null);
            // Missing keys read as 0, so a first run starts with no achievements and zero stats.
            if (stat is CAchievement a) a.value = PlayerPrefs.GetInt(prefsPrefix + a.name, 0) == 1;
            else if (stat is CStat<int> si) si.value = PlayerPrefs.GetInt(prefsPrefix + si.name, 0);
            else if (stat is CStat<float> sf) sf.value = PlayerPrefs.GetFloat(prefsPrefix + sf.name, 0);
        }
        Debug.Log("- Store: offline (no store), demo=" + _ownsDemo);
    }

    public override void OpenDemoWeb()
    {
        Application.OpenURL(storeUrl);
    }

    public override GLoc.LanguageName GetLanguage() => SystemLanguage();

    public static GLoc.LanguageName SystemLanguage()
    {
        string system = Application.systemLanguage.ToString();
        // Unity language names are mapped to Steam API codes so the same GLoc.langages lookup as
        // SSteam applies. Unlisted languages are just lowercased, for example French becomes
        // french.
        string steamApi = system switch
        {
            "Chinese" or "ChineseSimplified" => "schinese",
            "ChineseTraditional" => "tchinese",
            "Portuguese" => "brazilian",
            "Korean" => "koreana",
            _ => system.ToLowerInvariant(),
        };
        return GLoc.langages.Find(x => x.steamAPI == steamApi);
    }

    public override void SetAchievement(string name, bool store = true)
    {
        // Only the PlayerPrefs key is written, set to 1. The store flag has no effect in this
        // backend.
        PlayerPrefs.SetInt(prefsPrefix + name, 1);
    }

    public override void SetStat<T>(CStat<T> stat)
    {
        base.SetStat(stat);
        SaveStat(stat.name, stat.value);
    }

    public override Dictionary<string, string> GetAllStats(bool achievementsToo) => SSteam.StatsOf(achievementsToo);

    public override void ResetAllStats(bool achievementsToo)
    {
        base.ResetAllStats(achievementsToo);
        // Stats are saved with whatever values they hold after base.ResetAllStats. Achievement
        // keys are zeroed only when achievementsToo is set.
        foreach (FieldInfo field in typeof(GAchievements).GetFields())
        {
            object stat = field.GetValue(null);
            if (stat is CAchievement a) { if (achievementsToo) PlayerPrefs.SetInt(prefsPrefix + a.name, 0); }
            else if (stat is CStat<int> si) SaveStat(si.name, si.value);
            else if (stat is CStat<float> sf) SaveStat(sf.name, sf.value);
        }
    }

    public override void FindSubscribedMods(Action<List<CMod>> callback)
    {
        callback(new List<CMod>());    // no workshop: local mods only
    }

    void SaveStat(string name, object value)
    {
        // Values that are neither int nor float are not saved.
        if (value is int i) PlayerPrefs.SetInt(prefsPrefix + name, i);
        else if (value is float f) PlayerPrefs.SetFloat(prefsPrefix + name, f);
    }
}
