/*
 * Dam content that adds a detail line showing damHeight as a whole percentage, truncated by the
 * cast, so 0.425 shows as 42.
 */
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public class CItem_ContentDam : CItem_Content
{
    public override void FillSelectionUI(bool fullReset, int2 coords, SSceneHud_Selection.UI uiSelection)
    {
        base.FillSelectionUI(fullReset, coords, uiSelection);
        uiSelection.textAdditional.Set(SLoc.Get("UI_Selection_Dam_Detail", (int)(damHeight * 100f)), false);
    }
}
