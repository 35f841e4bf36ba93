// Stand-in for Steamworks.NET SteamUGC (workshop): no subscribed item.
namespace Steamworks
{
    public static class SteamUGC
    {
        /// <summary>
        /// This is fixed at 0, unlike Steamworks.NET, which counts the subscribed workshop items.
        /// </summary>
        public static uint GetNumSubscribedItems() => 0;

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries) => 0;

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            punSizeOnDisk = 0;
            punTimeStamp = 0;
            pchFolder = null;
            return false;
        }
    }
}
