/*
 * Construction site: a factory whose recipe's first output is the item being built. On each
 * Update01s, a labo outcome is first checked for a city connection, and its stacks switch between
 * producer and consumer demand. Once progress reaches the max frame, the site destroys itself and
 * builds the outcome on the same hex.
 */
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public class CItem_ContentConstructionSite : CItem_ContentFactory
{
    /// <summary>
    /// Returns null when the labo can connect; otherwise it returns a warning key, either for no
    /// connected city or from the city's own check.
    /// </summary>
    public string CanLaboConnect(CItem_ContentLabo labo, int2 coords)
    {
        CCity city = labo.GetFirstConnectedCity(coords);
        if (city == null)
            return "Warning_LaboDisconnected";

        string connectionError = city.CanRegisterLabo(labo.id, coords);
        return connectionError;
    }

    public override void Update01s(int2 coords)
    {
        CItem_Content outcomeItem = GetRecipe(coords).outputs[0].item as CItem_Content;

        if (outcomeItem is CItem_ContentLabo labo)
        {
            string error = CanLaboConnect(labo, coords);
            if (error != null)
            {
                SWarnings.Inst.ShowWarning(error, coords, 2.0f, 1.2f);
                // Stacks act as producers while blocked and return to consumers once the
                // connection check passes.
                SetStacksDemand(coords, CStack.Demand.Producer);
                return;
            }
            else
                SetStacksDemand(coords, CStack.Demand.Consumer);
        }

        if (dataProgress.GetValue(coords) >= GetMaxFrame(coords))
        {
            // The site is removed before the outcome is built at the same coords, without
            // selection index and with effects.
            Destroy(coords, false);
            outcomeItem.Build(coords, -1, true);
        }
        else
        {
            base.Update01s(coords);
        }
    }

    private void SetStacksDemand(int2 coords, CStack.Demand demand)
    {
        for (int i = 0; i < GetStacks(coords).stacks.Length; ++i)
        {
            GetStacks(coords).stacks[i].demand = demand;
        }
    }
}
