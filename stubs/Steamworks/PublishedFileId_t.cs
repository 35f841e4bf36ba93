// Stand-in for Steamworks.NET PublishedFileId_t (workshop item id): a plain 64-bit id.
namespace Steamworks
{
    public struct PublishedFileId_t
    {
        public ulong m_PublishedFileId;
    }
}
