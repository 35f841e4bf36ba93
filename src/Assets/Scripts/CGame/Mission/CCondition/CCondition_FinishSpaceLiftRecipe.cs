/*
 * Tracks how far construction of the space lift base has progressed for a mission objective, by
 * looking up the content at the lift's planet coordinates and comparing it with the base's maximum
 * progress value.
 */
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CCondition_FinishSpaceLiftRecipe : CCondition_Int
{
    public override string GetDescription()
    {
        return SLoc.Get("OBJ_FINISH_CONSTRUCTION", GItems.spaceliftBase.localizedName);
    }

    public override double GetCurrentValue()
    {
        int2 coordsOnPlanet = SSingleton<SSpaceLift>.Inst.coordsOnPlanet;
        CItem_Content content = SSingleton<SWorld>.Inst.GetContent(coordsOnPlanet);
        if (content is CItem_ContentConstructionSite)
        {
            return GItems.spaceliftBase.dataProgress.GetValue(coordsOnPlanet);
        }
        // A finished lift reports the full maximum, so the current value equals the objective
        // exactly; any other content counts as zero.
        if (content is CItem_ContentSpaceLift)
        {
            return GetObjectiveValue();
        }
        return 0;
    }

    public override double GetObjectiveValue()
    {
        return GItems.spaceliftBase.dataProgress.valueMax;
    }
}
