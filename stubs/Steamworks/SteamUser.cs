// Stand-in for Steamworks.NET SteamUser (logged-in Steam user): user id 0.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID() => default;
    }
}
