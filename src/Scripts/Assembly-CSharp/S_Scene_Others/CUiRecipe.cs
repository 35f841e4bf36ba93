/*
 * Fills one recipe row of the UI: an item widget for each input and output, cloned from a hidden
 * template into a reusable pool, plus the duration text. A click on the row runs the action given
 * to SetCallback. SetRecipe must run before SetIsRed or SetIsFull, since their indices address the
 * widgets it laid out.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CUiRecipe : MonoBehaviour
{
	public Button button;
	public CUiItem uiElementRef;		// template of an input / output
	public RectTransform inputsParent;
	public RectTransform outputsParent;
	public Text textDuration;
	public Color colorNormal = new Color(1f, 1f, 1f, .1f);	// background of an element
	public Color colorRed = new Color(1f, .3f, .3f, 1f);
	public Color colorFull = new Color(1f, .6f, 0f, 1f);

	List<CUiItem> _inputs = new List<CUiItem>();
	List<CUiItem> _outputs = new List<CUiItem>();

	public void SetCallback(UnityAction onClick)
	{
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(onClick);
	}

	// coords: the building showing the recipe (default when none); outputs not in containers go to the owned items
	public void SetRecipe(CRecipe recipe, bool isOutputAButton, int2 coords, bool producesOutputContainers)
	{
		button.interactable = isOutputAButton;
		SetElements(_inputs, inputsParent, recipe?.inputs);
		SetElements(_outputs, outputsParent, recipe?.outputs);
		// When outputs don't become containers, each output shows how many of that item are owned.
		// This relies on SetElements having made a widget for every output.
		for (int i = 0; !producesOutputContainers && recipe != null && i < recipe.outputs.Count; i++)
			_outputs[i].textAdditional.text = SLoc.Get("UI_Selection_Nb", recipe.outputs[i].item.nbOwned);
		// Shows at most one decimal, e.g. 2 gives "2 s" and 1.5 gives "1.5 s"; the text is empty
		// when there is no recipe.
		textDuration.text = recipe == null ? "" : recipe.duration.ToString("0.#") + " s";
	}

	public void SetIsRed(bool isOut, int index, bool isRed)
	{
		(isOut ? _outputs : _inputs)[index].imageBackground.color = isRed ? colorRed : colorNormal;
	}

	public void SetIsFull(bool isOut, int index, bool isFull)
	{
		(isOut ? _outputs : _inputs)[index].imageIcon.color = isFull ? colorFull : Color.white;
	}

	void SetElements(List<CUiItem> uis, RectTransform parent, List<CRecipe.CRecipeElement> elements)
	{
		int nb = elements?.Count ?? 0;
		uiElementRef.gameObject.SetActive(false);
		// Widgets are only ever added: with 3 widgets and 1 element, 2 stay hidden for later
		// reuse.
		while (uis.Count < nb)
			uis.Add(Instantiate(uiElementRef, parent));
		for (int i = 0; i < uis.Count; i++)
		{
			uis[i].gameObject.SetActive(i < nb);
			if (i >= nb)
				continue;
			uis[i].SetItem(elements[i].item, elements[i].nb);
			// Reused widgets keep the text and colors of their last recipe, so each one is reset
			// here.
			uis[i].textAdditional.text = null;
			uis[i].imageBackground.color = colorNormal;
			uis[i].imageIcon.color = Color.white;
		}
	}
}
