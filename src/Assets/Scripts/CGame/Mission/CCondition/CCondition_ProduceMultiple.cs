/*
 * Mission condition for producing a set count of an item; progress is the item's running produced
 * total, and the optional factory item is used only in the description.
 */
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class CCondition_ProduceMultiple : CCondition_Int
{
    public CItem_Content item;
    public int count;
    public CItem_Content itemFactory;

    public override string GetDescription()
    {
        return SLoc.Get("OBJ_PRODUCE_PLURAL", item.localizedName, count, itemFactory?.localizedName);
    }

    public override double GetObjectiveValue()
    {
        return count;
    }

    public override double GetCurrentValue()
    {
        return item.nbProduced;
    }
}
