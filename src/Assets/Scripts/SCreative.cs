/*
 * Saves and restores creative mode. The record is the on flag, an option count, and then one
 * (locId, value) pair per option. Load first resets every option to its default, then applies only
 * pairs whose locId matches a known option. Options missing from the save therefore keep their
 * defaults, and unknown ids are skipped.
 */
using UnityEngine;

public class SCreative : SSingleton<SCreative>
{
    public void Save(CBinaryWriter w)
    {
        w.Write(GCreativeMode.creativeOn);
        w.Write(GCreativeMode.listOptions.Length);
        for (int i = 0; i < GCreativeMode.listOptions.Length; i++)
        {
            GCreativeMode.Option option = GCreativeMode.listOptions[i];
            w.Write(option.locId);
            w.Write(option.value);
        }
    }
    public void Load(CBinaryReader r)
    {
        GCreativeMode.creativeOn = r.ReadBoolean();
        int count = r.Readint();
        foreach (GCreativeMode.Option option in GCreativeMode.listOptions)
        {
            option.value = option.defaultValue;
        }
        // All count pairs are read even when no option matches, so the reader stays aligned for
        // whatever data follows.
        for (int i = 0; i < count; i++)
        {
            string id = r.ReadString();
            float value = r.Readfloat();
            GCreativeMode.Option option = System.Array.Find(GCreativeMode.listOptions, x => x.locId == id);
            if (option != null)
            {
                option.value = value;
            }
        }

        string log = string.Format("{0}\t- Load creative mode options: on={1}", SDebug.Tabs, GCreativeMode.creativeOn);
        foreach (GCreativeMode.Option option in GCreativeMode.listOptions)
        {
            log += string.Format(" {0}={1}", option.locId, option.value);
        }
        Debug.Log(log);
    }
    public void Reset()
    {
        GCreativeMode.creativeOn = false;
        foreach (var option in GCreativeMode.listOptions)
        {
            option.value = option.defaultValue;
        }
    }
}
