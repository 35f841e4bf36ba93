/*
 * Shows a paged help panel with one numbered toggle per child page, created at init by cloning the
 * reference toggle. The toggles and arrow buttons set _pageIndex, and Refresh shows only that page
 * and builds the title from a localized key named after the page object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SSceneHelp : SSceneSingleton<SSceneHelp>
{
    public RectTransform parentPages;

    public Toggle buttonPageRef;

    public Text panelTitle;

    private List<Toggle> _toggles = new List<Toggle>();

    private int _pageIndex;

    public void OnClose()
    {
        Deactivate();
    }

    public override bool TryCancel(bool isEscape)
    {
        Deactivate();
        return true;
    }

    public void ActivateIfNewBuild()
    {
    }

    protected override void OnInit()
    {
        for (int i = 0; i < parentPages.childCount; i++)
        {
            // The first page reuses the reference toggle and the others are clones under the same
            // parent, so toggle i matches child page i and is labelled i + 1.
            Toggle toggle = ((i == 0) ? buttonPageRef : Object.Instantiate(buttonPageRef, buttonPageRef.transform.parent));
            toggle.GetComponentInChildren<Text>().text = (i + 1).ToString();
            _toggles.Add(toggle);
        }
    }

    protected override void OnActivate()
    {
        if (_toggles.Count > 0)
        {
            // Turns the first toggle on; _pageIndex itself is not changed here before Refresh.
            _toggles[0].isOn = true;
        }
        Refresh();
    }

    public void OnClickRight(int offset)
    {
        // Clamped to the page range, e.g. +1 on the last page stays on the last page.
        _pageIndex = Mathf.Clamp(_pageIndex + offset, 0, parentPages.childCount - 1);
        _toggles[_pageIndex].isOn = true;
    }

    public void OnClickTogglePage(bool isOn)
    {
        if (isOn)
        {
            // Takes the index of the toggle that is on; FindIndex returns -1 when none is, which
            // maps to page 0.
            _pageIndex = Mathf.Max(_toggles.FindIndex((Toggle x) => x.isOn), 0);
            Refresh();
        }
    }

    public void Refresh()
    {
        for (int i = 0; i < parentPages.childCount; i++)
        {
            parentPages.GetChild(i).gameObject.SetActive(_pageIndex == i);
        }
        // The title and texts refresh only when localization exists and the index is within the
        // pages.
        if (SSingleton<SLoc>.Inst != null && parentPages.childCount > _pageIndex)
        {
            string param = SLoc.Get("HELP_" + parentPages.GetChild(_pageIndex).gameObject.name);
            panelTitle.text = SLoc.Get("HELP_TITLE", param);
            {
                foreach (CUIHelpText componentsInChild in parentPages.GetComponentsInChildren<CUIHelpText>())
                {
                    componentsInChild.RefreshText();
                }
                return;
            }
        }
    }
}
