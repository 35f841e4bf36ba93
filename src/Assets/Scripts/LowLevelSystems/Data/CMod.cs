public class CMod
{
    public string path;                 // mod folder
    public string title;
    public bool active = true;          // loaded at next game start; saved in PlayerPrefs[path]
    public CModStoreInfos storeInfos;   // null when the mod is only local

    public bool IsInStore() => storeInfos != null;

    // Local mods are the user's own work (they can be uploaded); workshop subscriptions are not.
    public bool IsOwnedByUser() => storeInfos == null;
}
