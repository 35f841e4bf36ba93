/*
 * Fills a list of CUiItem cards cloned from a hidden template. Clones are kept across calls, and
 * new ones are made only when more are needed. Each setter fills the first cards in order and
 * deactivates the rest.
 */
using System.Collections.Generic;
using UnityEngine;

public class CUiItemList : MonoBehaviour
{
	public CUiItem itemRef;

	private List<CUiItem> _uiItems = new List<CUiItem>();

	private void Start()
	{
		itemRef.gameObject.SetActive(value: false);
	}

	public void SetItemsFromStacks(CStacks stacks)
	{
		int i = 0;
		int nbShown = 0;
		for (; i < stacks.stacks.Length; i++)
		{
			if (stacks.stacks[i].item == null || stacks.stacks[i].Empty)
			{
				continue;
			}
			nbShown++;
			if (nbShown > _uiItems.Count)
			{
				_uiItems.Add(Object.Instantiate(itemRef, itemRef.transform.parent));
			}
			_uiItems[nbShown - 1].SetItem(stacks.stacks[i].item, stacks.stacks[i].nb);
			_uiItems[nbShown - 1].textAdditional.text = null;
		}
		for (int j = 0; j < _uiItems.Count; j++)
		{
			_uiItems[j].gameObject.SetActive(j < nbShown);
		}
	}

	public void SetItemsFromSiloData(CItem_ContentSilo itemSilo, SFarms.SiloData siloData)
	{
		int i = 0;
		// A silo always uses exactly two cards, input first and output second, with their amounts
		// passed through SMisc.Round with 1.
		int nbShown = 2;
		for (; i < nbShown; i++)
		{
			if (i >= _uiItems.Count)
			{
				_uiItems.Add(Object.Instantiate(itemRef, itemRef.transform.parent));
			}
			_uiItems[i].SetItem((i == 0) ? itemSilo.itemIn : itemSilo.itemOut, SMisc.Round((i == 0) ? siloData.nbIn : siloData.nbOut, 1));
			_uiItems[i].textAdditional.text = null;
		}
		for (int j = 0; j < _uiItems.Count; j++)
		{
			_uiItems[j].gameObject.SetActive(j < nbShown);
		}
	}
}
