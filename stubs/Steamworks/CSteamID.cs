// Stand-in for Steamworks.NET CSteamID (Steam user id): a plain 64-bit id.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public override string ToString() => m_SteamID.ToString();
    }
}
