/// <summary>
/// Landmark towers edit a CLandmark record looked up by hex coords. The selection panel maps to its
/// text, its minimap visibility and its shortcut number. Building creates the record and, in
/// duplicate mode, copies the source landmark's settings, while dragging copies the record at the
/// source hex onto the one at the destination.
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentLandmark : CItem_Content
{
    public override void OnDrag(int2 from, int2 to)
    {
        base.OnDrag(from, to);
        CLandmark lSource = SSingleton<SGame>.Inst.GetLandmark(from);
        CLandmark lDest = SSingleton<SGame>.Inst.GetLandmark(to);
        if (lSource != null && lDest != null)
        {
            lDest.CopyFrom(lSource, true);
        }
    }
    
    public override void RefreshTexts()
    {
        base.RefreshTexts();
        // Dropdown index 0 means no shortcut, and index i stands for key i + 3, so indices 1 to 6
        // map to keys 4 to 9.
        this.shortcutKeys = new System.Collections.Generic.List<string>
        {
            SLoc.Get("Selection_Landmark_NoShortcut"),
            "4",
            "5",
            "6",
            "7",
            "8",
            "9"
        };
    }
    
    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        CLandmark landmark = this.GetLandmark(coords);
        uiSelection.input.Set("Selection_Landmark_Desc", landmark.text);
        uiSelection.buttonToggle.Set("Selection_Landmark_TextOnMinimap", landmark.visibleInMinimap, null);
        // Inverse of the mapping in OnChange_ShortcutKey: -1 gives index 0, and shortcut 7 gives
        // index 4.
        int shortcutDropdownValueIndex = (landmark.shortcutNumber < 0) ? 0 : (landmark.shortcutNumber - 3);
        uiSelection.dropdownList.Set("Selection_Landmark_ShortcutNumber", this.shortcutKeys, shortcutDropdownValueIndex);
    }
    
    public void OnChange_Text(int2 coords, string text)
    {
        this.GetLandmark(coords).text = text;
        this.GetLandmark(coords).RefreshText();
    }
    
    public void OnChange_IsInMinimap(int2 coords, bool state)
    {
        this.GetLandmark(coords).visibleInMinimap = state;
    }
    
    public void OnChange_ShortcutKey(int2 coords, int dropdownIndex)
    {
        // Assigning a number takes it away from any other landmark that held it, so each key
        // belongs to at most one landmark.
        int toAssign = (dropdownIndex == 0) ? -1 : (dropdownIndex + 3);
        foreach (CLandmark landmark in GGame.landmarks)
        {
            if (landmark.coordsTower == coords)
            {
                landmark.shortcutNumber = toAssign;
                landmark.RefreshText();
            }
            else if (landmark.shortcutNumber == toAssign)
            {
                UnityEngine.Debug.Log("landmark shortcut duplicate");
                landmark.shortcutNumber = -1;
                landmark.RefreshText();
            }
        }
    }
    
    public override void Build(int2 coords, int indexInSelection, bool fx = true)
    {
        base.Build(coords, indexInSelection, fx);
        CLandmark landmark = SSingleton<SGame>.Inst.AddLandmarkIFN(null, coords);
        if (GScene3D.actionMode == GScene3D.ActionModes.Duplicate)
        {
            // In duplicate mode the source is the selection entry at indexInSelection.
            CLandmark landmarkSource = SSingleton<SGame>.Inst.GetLandmark(SSingleton<SSelection>.Inst.selection[indexInSelection].coords);
            if (landmarkSource != null)
            {
                landmark.CopyFrom(landmarkSource, false);
            }
        }
    }
    
    /// <summary>
    /// Logs an error and returns null when no landmark exists at coords.
    /// </summary>
    private CLandmark GetLandmark(int2 coords)
    {
        CLandmark landmark = SSingleton<SGame>.Inst.GetLandmark(coords);
        if (landmark == null)
        {
            UnityEngine.Debug.LogError("landmark null at coords=" + coords);
        }
        return landmark;
    }

    private System.Collections.Generic.List<string> shortcutKeys;
}
