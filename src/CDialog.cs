using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CDialog : CLuaEntity
{
    public CCharacter character;
    public CCondition openCondition;            // null = opens at once
    public float waitAfterBomb;                 // simulation time to wait after the last bomb
    public bool completeOnRead = true;          // false: shown again each time the condition is met
    public CDialogAnimation onDialogComplete;   // played once the dialog is closed

    /// <summary>
    /// Hidden from Lua; these are runtime fields and cannot be set from scripts.
    /// </summary>
    [MoonSharpHidden] public bool isComplete;
    [MoonSharpHidden] public int characterFaceId;
    [MoonSharpHidden] public string textLocalized;
}
