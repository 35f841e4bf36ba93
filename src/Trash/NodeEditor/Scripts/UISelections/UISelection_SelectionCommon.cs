/*
 * Activates the common selection panel. Copy, cut and clipboard export show only when the
 * selection can be dragged, and delete only when it can be deleted.
 */
using System;
using MoonSharp.Interpreter;
using UnityEngine.UI;

[MoonSharpUserData]
[Serializable]
public class UISelection_SelectionCommon : UISelection
{
    public Button copy;
    public Button cut;
    public Button delete;
    public Button exportToClipboard;

    public void Set(bool canDrag, bool canDelete)
    {
        active = true;
        copy.gameObject.SetActive(canDrag);
        cut.gameObject.SetActive(canDrag);
        exportToClipboard.gameObject.SetActive(canDrag);
        delete.gameObject.SetActive(canDelete);
    }
}
