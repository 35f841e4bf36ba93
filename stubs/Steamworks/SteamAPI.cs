// Stand-in for Steamworks.NET SteamAPI (Steam client API): Steam answers offline, Init fails unless a test sets it online.
namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool testOnline;  // only tests set it: then Steam answers as if the client were running

        public static bool Init() => testOnline;
    }
}
