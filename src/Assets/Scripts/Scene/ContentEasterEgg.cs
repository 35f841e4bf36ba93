/*
 * Selecting this item unlocks an achievement named "ach_easteregg_" plus its code name. The
 * achievement is looked up once in Init, and if it is missing only a warning is logged.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentEasterEgg : CItem_Content
{
    private CAchievement _achievementRef;

    public override void Init()
    {
        base.Init();

        string achievementCodeName = "ach_easteregg_" + codeName;
        _achievementRef = CStat<bool>.Find(achievementCodeName) as CAchievement;

        if (_achievementRef == null)
            Debug.LogWarning("- Achievment " + achievementCodeName + " not found in steamworks");
    }

    public override void OnSelectItem(int2 coords)
    {
        base.OnSelectItem(coords);
        // If the lookup failed, the reference is null and selection unlocks nothing.
        _achievementRef?.SetAchievement();
    }
}
