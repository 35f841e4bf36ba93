/*
 * Fills the recipe tooltip with the factory's icon and localized name, and passes the recipe on to
 * the shared recipe view. The tooltip is activated first.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiTooltipRecipe : MonoBehaviour
{
    public Image iconFactory;
    public Text textFactory;
    public CUiRecipe uiRecipe;

    public void SetRecipe(CItem_ContentFactory factory, CRecipe recipe)
    {
        gameObject.SetActive(true);
        // A factory with no icon leaves the sprite null.
        iconFactory.sprite = factory.icon?.Asset;
        textFactory.text = factory.localizedName;
        uiRecipe.SetRecipe(recipe, false, int2.negative, factory.producesOutputContainers);
    }
}
