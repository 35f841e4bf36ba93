/*
 * Extends the factory in two ways. Each completed cycle of an SF6 or NF3 recipe adds to the
 * planet's count of those containers in the atmosphere. The toggled particles on the hex models
 * are tinted with the output item's colour.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class CItem_ContentFactoryGHG : CItem_ContentFactory
{
    public override void Update01s(int2 coords)
    {
        int progressFrameBefore = dataProgress.GetValue(coords);
        base.Update01s(coords);
        int progressFrameAfter = dataProgress.GetValue(coords);
        // The counter wraps to 0 only right after the final frame is processed, so a change to 0
        // marks one finished cycle; throttled or blocked ticks leave it unchanged.
        if (progressFrameBefore != progressFrameAfter && progressFrameAfter == 0)
        {
            CRecipe recipe = GetRecipe(coords);
            if (recipe.outputs[0].item == GItems.itemSF6)
                GPlanet.sf6_NbContainersInAtm++;
            if (recipe.outputs[0].item == GItems.itemNF3)
                GPlanet.nf3_NbContainersInAtm++;
        }
    }

    #region View
    private Gradient grad = new Gradient();

    public override void SpawnContentModels(Transform parentTr, System.Collections.Generic.List<Transform> hexModelsTrs, int2 coords)
    {
        base.SpawnContentModels(parentTr, hexModelsTrs, coords);

        CItem item = recipes[dataRecipe.GetValue(coords)].outputs[0].item;

        for (int i = 0; i < hexModelsTrs.Count; i++)
        {
            if (hexModelsTrs[i].gameObject.TryGetComponent(out CFxOnItem fxOnItem))
            {
                foreach (var particle in fxOnItem.particlesToggle)
                {
                    var col = particle.colorOverLifetime;
                    // The gradient runs from the output item's colour to white and stays fully
                    // opaque throughout.
                    grad.SetKeys(
                        new GradientColorKey[] { new GradientColorKey(item.colorItem, 0.0f), new GradientColorKey(Color.white, 1.0f) },
                        new GradientAlphaKey[] { new GradientAlphaKey(1.0f, 0.0f), new GradientAlphaKey(1.0f, 1.0f) }
                    );
                    col.color = grad;
                }
            }
        }
    }

    #endregion View
}
