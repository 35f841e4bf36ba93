/*
 * Map landmark for a city or a tower. Its coordinates and colour come from the city when one is
 * set, otherwise from the tower coordinates and white. RefreshText rebuilds the display strings
 * after each field change, and Save writes the fields in the order the reader constructor reads
 * them.
 */
using UnityEngine;

public class CLandmark
{
    public CCity city;                      // null for a tower
    public int2 coordsTower;
    public string text = "";                // tower label (cities show their name)
    public bool visibleInMinimap = true;
    public int shortcutNumber = -1;         // -1 = none

    public string textWithShortcut;
    public string textShortcutOnly;

    public int2 Coords => city != null ? city.center : coordsTower;
    public Color Color => city != null ? city.GetStatusColors(city.GetStatus()).ColorGamma : Color.white;

    public CLandmark(CCity city_, int2 coordsTower_)
    {
        city = city_;
        coordsTower = coordsTower_;
        // Only city landmarks get a shortcut: the lowest of 1 to 3 that no landmark in
        // GGame.landmarks holds. For example, 2 when 1 and 3 are taken; if all three are taken it
        // stays -1.
        if (city != null)
            for (int s = 1; s <= 3 && shortcutNumber < 0; s++)
                if (!GGame.landmarks.Exists(x => x.shortcutNumber == s))
                    shortcutNumber = s;
        RefreshText();
    }
    public CLandmark(CBinaryReader r)
    {
        int cityId = r.Readint();
        // An id of -1, or one out of range of GGame.cities, loads as a tower.
        city = cityId >= 0 && cityId < GGame.cities.Count ? GGame.cities[cityId] : null;
        coordsTower = r.Readint2();
        text = r.ReadString();
        visibleInMinimap = r.ReadBoolean();
        shortcutNumber = r.Readint();
        RefreshText();
    }
    public void Save(CBinaryWriter w)
    {
        w.Write(city != null ? city.cityId : -1);
        w.Write(coordsTower);
        w.Write(text);
        w.Write(visibleInMinimap);
        w.Write(shortcutNumber);
    }

    // moveShortcut: the landmark is moved (drag), so it takes the shortcut away from the source; a copy gets none.
    public void CopyFrom(CLandmark source, bool moveShortcut)
    {
        text = source.text;
        visibleInMinimap = source.visibleInMinimap;
        if (moveShortcut)
        {
            shortcutNumber = source.shortcutNumber;
            source.shortcutNumber = -1;
            source.RefreshText();
        }
        RefreshText();
    }

    public void RefreshText()
    {
        string name = city != null ? city.name : text;
        textShortcutOnly = shortcutNumber > 0 ? "[" + shortcutNumber + "]" : "";
        // For example, shortcut 2 with the name Paris gives "[2] Paris"; with no shortcut the text
        // is the plain name.
        textWithShortcut = shortcutNumber > 0 ? textShortcutOnly + " " + name : name;
    }
}
