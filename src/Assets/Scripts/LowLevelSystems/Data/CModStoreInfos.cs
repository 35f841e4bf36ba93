// Store (workshop) side of a mod.
public class CModStoreInfos
{
    public ulong id;    // workshop item id
}
