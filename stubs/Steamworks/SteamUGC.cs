// Stand-in for Steamworks.NET SteamUGC (workshop): no subscribed item unless a test adds one.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUGC
    {
        public static readonly Dictionary<ulong, string> testInstalledItems = new Dictionary<ulong, string>(); // id -> install folder

        public static uint GetNumSubscribedItems() => SteamAPI.testOnline ? (uint)testInstalledItems.Count : 0;

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            uint n = 0;
            foreach (var id in testInstalledItems.Keys)
                if (n < cMaxEntries && n < GetNumSubscribedItems()) pvecPublishedFileID[n++] = new PublishedFileId_t(id);
            return n;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            punTimeStamp = 0;
            pchFolder = null;
            return SteamAPI.testOnline && testInstalledItems.TryGetValue(nPublishedFileID.m_PublishedFileId, out pchFolder);
        }
    }
}
