/*
 * Each periodic update tops up the depot's stack by one unit while it holds an item and is not
 * full once pending gives are counted, then flags the hex's containers for a view refresh.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class CItem_ContentDepotCreative : CItem_ContentDepot
{
    public override void Update01s(int2 coords)
    {
        base.Update01s(coords);
        if (!GetStack(coords).Full_AfterGiven)
            if (GetStack(coords).item != null)
            {
                GetStack(coords).nb++;
                SSingleton<SViewArea>.Inst.OnChangeHex(coords, SViewArea.FlagsUpdate.Containers);
            }
    }
}
