public class CModStoreInfos
{
    public ulong id;    // workshop item id
}
