/*
 * Holds the game's default key bindings as static CInput objects, each built from a primary key
 * and a secondary key, with KeyCode.None when there is no second key. Some bindings also take a
 * short digit string. Other code reads these fields directly, as SCamera.Update does with IsKey
 * and IsKeyUp. Numbered groups are also collected into arrays so they can be reached by index. Two
 * mouse drag thresholds and a check on the options scene's toggles sit alongside the bindings.
 */
using System.Collections.Generic;
using UnityEngine;

[GlobalData]
public static class GInputs
{
    /// <summary>
    /// Starts empty; none of the initializers in this class add the bindings below to it.
    /// </summary>
    public static List<CInput> inputs = new List<CInput>();

    public static CInput action = new CInput(KeyCode.Mouse0, KeyCode.None);
    public static CInput scrollUp = new CInput(KeyCode.W, KeyCode.UpArrow);
    public static CInput scrollDown = new CInput(KeyCode.S, KeyCode.DownArrow);
    public static CInput scrollLeft = new CInput(KeyCode.A, KeyCode.LeftArrow);
    public static CInput scrollRight = new CInput(KeyCode.D, KeyCode.RightArrow);
    /// <summary>
    /// scroll and cancel share Mouse1 by default, and zoomOut shares PageUp with debugPlanetSpeed,
    /// so one press can satisfy more than one binding.
    /// </summary>
    public static CInput scroll = new CInput(KeyCode.Mouse1, KeyCode.None);
    public static CInput cancel = new CInput(KeyCode.Mouse1, KeyCode.None);
    public static CInput escape = new CInput(KeyCode.Escape, KeyCode.None);
    public static CInput zoomOut = new CInput(KeyCode.PageUp, KeyCode.None);
    public static CInput zoomIn = new CInput(KeyCode.PageDown, KeyCode.None);
    public static CInput undoCamera = new CInput(KeyCode.Mouse3, KeyCode.None);
    public static CInput redoCamera = new CInput(KeyCode.Mouse4, KeyCode.None);
    public static CInput delete = new CInput(KeyCode.Delete, KeyCode.None);
    public static CInput deleteSelection = new CInput(KeyCode.Backspace, KeyCode.None);
    public static CInput shift = new CInput(KeyCode.LeftShift, KeyCode.RightShift);
    public static CInput ctrl = new CInput(KeyCode.LeftControl, KeyCode.RightControl);
    public static CInput selectAndCopy = new CInput(KeyCode.Mouse2, KeyCode.None);
    public static CInput itemAction = new CInput(KeyCode.E, KeyCode.None);
    public static CInput itemAction2 = new CInput(KeyCode.R, KeyCode.None);
    /// <summary>
    /// The key is chosen once, when the class is first initialized: W if Unity reports the system
    /// language as French, Z otherwise. Changing the OS language while the program runs does not
    /// rebind it.
    /// </summary>
    public static CInput undo = new CInput(Application.systemLanguage == SystemLanguage.French ? KeyCode.W : KeyCode.Z, KeyCode.None);
    public static CInput copy = new CInput(KeyCode.C, KeyCode.None);
    public static CInput cut = new CInput(KeyCode.X, KeyCode.None);
    public static CInput paste = new CInput(KeyCode.V, KeyCode.None);
    public static CInput pause = new CInput(KeyCode.Space, KeyCode.None);
    public static CInput speed1_v2 = new CInput(KeyCode.F2, KeyCode.None);
    public static CInput speed2_v2 = new CInput(KeyCode.F3, KeyCode.None);
    public static CInput speed3_v2 = new CInput(KeyCode.F4, KeyCode.None);
    public static CInput help = new CInput(KeyCode.F1, KeyCode.None);
    public static CInput quickSave = new CInput(KeyCode.F5, KeyCode.None);
    public static CInput quickLoad = new CInput(KeyCode.F8, KeyCode.None);
    /// <summary>
    /// This is the only binding in the class that stays active while a text input field is
    /// selected.
    /// </summary>
    public static CInput console = new CInput(KeyCode.BackQuote, KeyCode.None) { activeIfInputFieldSelected = true };
    public static CInput validate = new CInput(KeyCode.Return, KeyCode.KeypadEnter);
    /// <summary>
    /// Alt is the primary key and Tab the secondary, so either one triggers this binding.
    /// </summary>
    public static CInput enhancedView = new CInput(KeyCode.LeftAlt, KeyCode.Tab);
    public static CInput fullscreen = new CInput(KeyCode.F11, KeyCode.None);
    public static CInput hideUI = new CInput(KeyCode.F10, KeyCode.None);
    /// <summary>
    /// Sets hideInOptions explicitly to false, whereas the developer bindings further down set it
    /// to true.
    /// </summary>
    public static CInput debug_v2 = new CInput(KeyCode.F9, KeyCode.None) { hideInOptions = false };
    /// <summary>
    /// The third argument is the digit of the slot. Item shortcuts use keypad keys 1 to 9, while
    /// landmarks use the top-row Alpha keys.
    /// </summary>
    public static CInput itemShortcut1 = new CInput(KeyCode.Keypad1, KeyCode.None, "1");
    public static CInput itemShortcut2 = new CInput(KeyCode.Keypad2, KeyCode.None, "2");
    public static CInput itemShortcut3 = new CInput(KeyCode.Keypad3, KeyCode.None, "3");
    public static CInput itemShortcut4 = new CInput(KeyCode.Keypad4, KeyCode.None, "4");
    public static CInput itemShortcut5 = new CInput(KeyCode.Keypad5, KeyCode.None, "5");
    public static CInput itemShortcut6 = new CInput(KeyCode.Keypad6, KeyCode.None, "6");
    public static CInput itemShortcut7 = new CInput(KeyCode.Keypad7, KeyCode.None, "7");
    public static CInput itemShortcut8 = new CInput(KeyCode.Keypad8, KeyCode.None, "8");
    public static CInput itemShortcut9 = new CInput(KeyCode.Keypad9, KeyCode.None, "9");
    public static CInput itemShortcutClose = new CInput(KeyCode.Keypad0, KeyCode.None);

    /// <summary>
    /// Static initializers run top to bottom, so this array must stay below the nine fields it
    /// lists; declared above them, it would hold nulls. Slot n sits at index n - 1, and
    /// itemShortcutClose is not part of the array.
    /// </summary>
    public static CInput[] itemShortcuts = new CInput[]
    {
        itemShortcut1, itemShortcut2, itemShortcut3,
        itemShortcut4, itemShortcut5, itemShortcut6,
        itemShortcut7, itemShortcut8, itemShortcut9
    };

    public static CInput landmark1 = new CInput(KeyCode.Alpha1, KeyCode.None, "1");
    public static CInput landmark2 = new CInput(KeyCode.Alpha2, KeyCode.None, "2");
    public static CInput landmark3 = new CInput(KeyCode.Alpha3, KeyCode.None, "3");
    public static CInput landmark4 = new CInput(KeyCode.Alpha4, KeyCode.None, "4");
    public static CInput landmark5 = new CInput(KeyCode.Alpha5, KeyCode.None, "5");
    public static CInput landmark6 = new CInput(KeyCode.Alpha6, KeyCode.None, "6");
    public static CInput landmark7 = new CInput(KeyCode.Alpha7, KeyCode.None, "7");
    public static CInput landmark8 = new CInput(KeyCode.Alpha8, KeyCode.None, "8");
    public static CInput landmark9 = new CInput(KeyCode.Alpha9, KeyCode.None, "9");

    /// <summary>
    /// The same ordering rule as itemShortcuts applies here: landmark n is at index n - 1.
    /// </summary>
    public static CInput[] landmarks = new CInput[]
    {
        landmark1, landmark2, landmark3,
        landmark4, landmark5, landmark6,
        landmark7, landmark8, landmark9
    };


    /// <summary>
    /// Developer bindings, hidden from the options list. The four arrow bindings reuse the
    /// secondary scroll keys, and SCamera.Update drops keyboard scrolling while any of them is held
    /// in dev mode. The forestState bindings reuse the keypad keys of the item shortcuts.
    /// </summary>
    public static CInput debugConstructionsSpeed = new CInput(KeyCode.RightArrow, KeyCode.None) { hideInOptions = true };
    public static CInput debugConstructionsSlow = new CInput(KeyCode.LeftArrow, KeyCode.None) { hideInOptions = true };
    public static CInput debugADD = new CInput(KeyCode.UpArrow, KeyCode.None) { hideInOptions = true };
    public static CInput debugREMOVE = new CInput(KeyCode.DownArrow, KeyCode.None) { hideInOptions = true };
    public static CInput debugPlanetSpeed = new CInput(KeyCode.PageUp, KeyCode.None) { hideInOptions = true };
    public static CInput forestState0 = new CInput(KeyCode.Keypad0, KeyCode.None) { hideInOptions = true };
    public static CInput forestState1 = new CInput(KeyCode.Keypad1, KeyCode.None) { hideInOptions = true };
    public static CInput forestState2 = new CInput(KeyCode.Keypad2, KeyCode.None) { hideInOptions = true };
    public static CInput forestState3 = new CInput(KeyCode.Keypad3, KeyCode.None) { hideInOptions = true };
    public static CInput forestState4 = new CInput(KeyCode.Keypad4, KeyCode.None) { hideInOptions = true };
    public static CInput forestState5 = new CInput(KeyCode.Keypad5, KeyCode.None) { hideInOptions = true };
    public static CInput forestState6 = new CInput(KeyCode.Keypad6, KeyCode.None) { hideInOptions = true };
    public static CInput forestState7 = new CInput(KeyCode.Keypad7, KeyCode.None) { hideInOptions = true };


    /// <summary>
    /// True only while the options scene object is active and enabled and at least one toggle in
    /// its toggleGroup is on. Each call reads SSceneSingleton&lt;SSceneOptions&gt;.Inst, so that
    /// instance must exist when this is evaluated.
    /// </summary>
    public static bool IsWaitingForInputBinding => SSceneSingleton<SSceneOptions>.Inst.isActiveAndEnabled && SSceneSingleton<SSceneOptions>.Inst.toggleGroup.AnyTogglesOn();


    /// <summary>
    /// A drag starts after 0.3 s of pressing or 10 px of movement. These values are separate from
    /// the 0.2 s / 10 px drag trigger values in GMouse.
    /// </summary>
    public static float mouseDragStart_PressDuration = 0.3f; // seconds
    public static float mouseDragStart_MoveDistance = 10f; // pixels
}
