// Stand-in for Steamworks.NET SteamApps (licences, game language): unpaid, owns nothing unless a test says so.
namespace Steamworks
{
    public static class SteamApps
    {
        public static bool testOwnsApp;             // only tests set it

        public static bool BIsSubscribed() => SteamAPI.testOnline && testOwnsApp;
        public static string GetCurrentGameLanguage() => "english";
    }
}
