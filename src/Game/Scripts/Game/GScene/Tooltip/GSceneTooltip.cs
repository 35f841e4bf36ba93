/*
 * Shows a hover tooltip for the UI element under the mouse, with the recipes that produce the
 * hovered item. Each frame, OnUpdate finds the target by walking up from the topmost raycast hit.
 * When the target changes, it calls RefreshTooltip to fill in the text, rebuild the recipe entries
 * from the template, and place the panel. OnUpdate then decides visibility from the target, a
 * click flag and a start delay. The delay is measured from the time RefreshTooltip stored.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SSceneTooltip : SSceneSingleton<SSceneTooltip>
{
    /*auto*/ public RectTransform uiTooltip;
    /*auto*/ public Text          uiTooltipTitle;
    /*auto*/ public Text          uiTooltipDesc;
    /*auto*/ public CUiTooltipRecipe uiTooltipRecipeRef;

    /// <summary>
    /// Unscaled time of the last refresh; the panel only appears once GSceneHud.tooltipDelay has
    /// passed since then.
    /// </summary>
    float                       _tooltipStartTime   = -1;
    CTooltipTarget              _tooltipTarget;
    /// <summary>
    /// Target that was clicked while hovered; the tooltip stays hidden until the pointer leaves it.
    /// </summary>
    CTooltipTarget              _tooltipTargetClicked;
    /// <summary>
    /// Reused buffer for GetWorldCorners, which fills exactly four entries.
    /// </summary>
    Vector3[]                   _tooltipTargetCorners = new Vector3[4]; //bottom left, top left, top right, bottom right


    public CTooltipTarget       GetTooltipTargetCurrent()   { return _tooltipTarget; }

    protected override void     OnUpdate()
    {
        var raycast     = SSingleton<SScenesManager>.Inst.GetMouseRaycastResults();
        CTooltipTarget  newTarget = null;
        if (raycast.Count > 0)
        {
            // Walks from the hit object up through its parents, so a target on an ancestor also
            // counts.
            for (var tr = raycast[0].gameObject.transform; tr != null; tr = tr.parent)
            {
                if (tr.TryGetComponent(out newTarget))
                {
                    // && binds tighter than ||, so a target qualifies when it is enabled with
                    // non-empty text, or whenever it has an Item.
                    if (newTarget.enabled && !String.IsNullOrEmpty(newTarget.text) || newTarget.Item != null)
                    {
                        // Refreshes only on a change, so the delay timer is not reset every frame
                        // while hovering the same target.
                        if (newTarget != _tooltipTarget)
                            RefreshTooltip(newTarget);
                        break;
                    }
                }
            }
        }
        _tooltipTarget = newTarget;

        // Leaving the clicked target clears the click, so the tooltip can show again on the next
        // hover.
        if (_tooltipTargetClicked != _tooltipTarget)
            _tooltipTargetClicked = null;
        if (Input.GetMouseButtonDown(0))
            _tooltipTargetClicked = _tooltipTarget;

        bool prevActive = uiTooltip.gameObject.activeInHierarchy;
        // The tooltip shows only when hovering, not clicked, and past the delay. This overrides
        // the forced activation inside RefreshTooltip in the same frame.
        uiTooltip.gameObject.SetActive(_tooltipTarget != null && _tooltipTargetClicked == null && Time.unscaledTime > _tooltipStartTime + GSceneHud.tooltipDelay);
        // The sound plays only on the frame the panel goes from hidden to shown.
        if (uiTooltip.gameObject.activeInHierarchy && !prevActive)
            GAudio.uiTooltip.Play(int2.negative);
    }
    void    RefreshTooltip(CTooltipTarget newTarget)
    {
        _tooltipStartTime = Time.unscaledTime;
        uiTooltipDesc.gameObject.SetActive(newTarget.textDesc != null && newTarget.textDesc != "");
        uiTooltipTitle.text	    = newTarget.text;
        uiTooltipDesc.text	    = newTarget.textDesc;

        if (newTarget.Item is CItem_ContentForest forest)
            uiTooltipDesc.text  += forest.GetForestCaracs();
        
        // Clears recipe entries from the previous target before new ones are cloned from the
        // template.
        SMisc.DestroySiblingsAndDeactivate(uiTooltipRecipeRef.transform);

        if (newTarget.Item != null)
            foreach (CItem i in GItems.items)
                if (i is CItem_ContentFactory factory)
                {
                    var recipes = Array.FindAll( factory.recipes, x => x.outputs.Any(y => y.item == newTarget.Item));

                    // For this factory type only one recipe is shown. It is the last one in array
                    // order whose outputs are all unlocked.
                    if (factory is CItem_ContentCityInOut)
                    {
                        foreach (CRecipe r in recipes.Reverse())
                        {
                            bool isLocked = false;
                            for (int j = 0; j < r.outputs.Count; j++)
                                isLocked |= !r.outputs[j].item.IsItemUnlocked(false, true);

                            if (!isLocked)
                            {
                                CreateTooltipRecipe(factory, r);
                                break;
                            }
                        }
                        continue;
                    }

                    // Shows only the level's selected recipe, and only when a space lift is placed
                    // at the stored planet coordinates and that recipe outputs the hovered item.
                    if (factory is CItem_ContentSpaceLift)
                    {
                        int index = GGame.level.spaceLift_RecipeIndex;
                        if (SSpaceLift.Inst.coordsOnPlanet.Positive && SWorld.Inst.GetContent(SSpaceLift.Inst.coordsOnPlanet) is CItem_ContentSpaceLift)
                        {
                            var r = factory.recipes[index];
                            if (r.outputs.Any(x => x.item == newTarget.Item))
                            {
                                CreateTooltipRecipe(factory, r);
                            }
                        }
                        continue;
                    }

                    foreach(CRecipe r in  recipes)
                        if (r.IsUnlocked() && (factory.IsItemUnlocked(false) || Array.IndexOf(GItems.initialItems, factory) >= 0))
                            CreateTooltipRecipe(factory, r);
                        else
                            Debug.Log("recipe locked: "+r.GetRecipeHash());
                }
        // The panel must be active for the layout rebuild to produce a real size.
        uiTooltip.gameObject.SetActive(true);

        LayoutRebuilder.ForceRebuildLayoutImmediate(uiTooltip.GetComponent<RectTransform>());
        // Rect size times lossyScale gives the size in the same units as world corners and Screen.
        var tooltipSize = new Vector2(uiTooltip.rect.width * uiTooltip.lossyScale.x, uiTooltip.rect.height * uiTooltip.lossyScale.y);

        newTarget.GetComponent<RectTransform>().GetWorldCorners(_tooltipTargetCorners);

        Vector3 mousePos	= _tooltipTargetCorners[1];
        // Keeps the right edge on screen. For example, with a screen width of 1920, a width of 400
        // and a corner x of 1700, x becomes 1520.
        mousePos.x		    = Mathf.Min(mousePos.x, Screen.width - tooltipSize.x);
        // If the panel would pass the top of the screen, it moves under the target, at the
        // bottom-left corner's y minus the panel height.
        mousePos.y		    = mousePos.y + tooltipSize.y < Screen.height ? mousePos.y : _tooltipTargetCorners[0].y - tooltipSize.y;  

        uiTooltip.position = mousePos;
    }
    void    CreateTooltipRecipe(CItem_ContentFactory factory, CRecipe recipe)
    {
        var newRecipe = Instantiate(uiTooltipRecipeRef, uiTooltipRecipeRef.transform.parent);
        newRecipe.SetRecipe(factory, recipe);
    }
}
