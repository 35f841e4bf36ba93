// Stand-in for Steamworks.NET SteamUser (logged-in Steam user): the user id a test gives, 0 otherwise.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID testSteamID;

        public static CSteamID GetSteamID() => testSteamID;
    }
}
