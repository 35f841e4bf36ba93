/*
 * Level data exposed to Lua: a number, an objective condition, the items it unlocks and the space
 * lift settings. A null objective never counts as complete, reports zero progress and gives null
 * progress text. A set objective has its progress clamped to the range 0 to 1.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CLevel : CLuaEntity
{
    public int levelNumber;
    public CCondition objective;
    public List<CItem> unlockItems = new List<CItem>();
    public bool spaceLift_AutodestroyWhenLevelComplete;     // the space lift stops when this level is complete
    public int spaceLift_RecipeIndex;                        // recipe the space lift works on during this level

    [MoonSharpHidden] public string levelNumberAsString;

    public void GenerateTexts()
    {
        levelNumberAsString = levelNumber.ToString();
        objective?.GenerateProgressText();
    }

    public bool IsObjectiveComplete()
    {
        return objective != null && objective.IsComplete();
    }

    public float GetObjectiveProgress()
    {
        return objective == null ? 0f : UnityEngine.Mathf.Clamp01(objective.GetProgress());
    }

    public string GetObjectiveProgress_GeneratedText()
    {
        return objective?.GetProgress_GeneratedText();
    }
}
