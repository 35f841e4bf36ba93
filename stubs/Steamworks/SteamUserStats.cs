// Stand-in for Steamworks.NET SteamUserStats (achievements and stats): kept in memory, nothing is sent anywhere.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Stats and achievements stay in memory and StoreStats uploads nothing; unlike Steam,
    /// undefined names are accepted and read as unset or zero instead of failing.
    /// </summary>
    public static class SteamUserStats
    {
        static readonly Dictionary<string, bool> _achievements = new Dictionary<string, bool>();
        static readonly Dictionary<string, int> _statsInt = new Dictionary<string, int>();
        static readonly Dictionary<string, float> _statsFloat = new Dictionary<string, float>();

        public static bool SetAchievement(string name) { if (!SteamAPI.testOnline) return false; _achievements[name] = true; return true; }
        public static bool GetAchievement(string name, out bool achieved) { achieved = _achievements.TryGetValue(name, out bool a) && a; return SteamAPI.testOnline; }
        public static bool SetStat(string name, int data) { if (!SteamAPI.testOnline) return false; _statsInt[name] = data; return true; }
        public static bool SetStat(string name, float data) { if (!SteamAPI.testOnline) return false; _statsFloat[name] = data; return true; }
        public static bool GetStat(string name, out int data) { _statsInt.TryGetValue(name, out data); return SteamAPI.testOnline; }
        public static bool GetStat(string name, out float data) { _statsFloat.TryGetValue(name, out data); return SteamAPI.testOnline; }
        public static bool StoreStats() => SteamAPI.testOnline;

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamAPI.testOnline) return false;
            _statsInt.Clear();
            _statsFloat.Clear();
            if (bAchievementsToo) _achievements.Clear();
            return true;
        }
    }
}
