/*
 * Shows one level at a time: its number, objective, progress and unlocked items. Previous and Next
 * browse from the first level up to the level after the current one. _levelShown holds the level
 * being viewed; it is set to GGame.level on activation and cleared on deactivation. Moving into or
 * out of the next-level preview refreshes the HUD item bars, and the progress is redrawn every
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class SSceneLevels : SSceneSingleton<SSceneLevels>
{
    public Text textLevelNumber;
    public Text textObjective;
    public Text textProgress;
    public Slider sliderProgress;
    public GameObject goComplete;       // shown on a finished level
    public GameObject goPreview;        // shown on the next level
    public Button buttonPrevious, buttonNext;
    public CUiItem uiItemRef;           // template of an unlocked item

    CLevel _levelShown;

    public bool IsLevelPreview()
    {
        // A preview is any shown level numbered above the current one. GetLevelNeighbour only lets
        // the view reach one such level.
        return _levelShown != null && GGame.level != null && _levelShown.levelNumber > GGame.level.levelNumber;
    }

    public override bool TryCancel(bool isEscape = false)
    {
        OnClickClose();
        return true;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        _levelShown = GGame.level;
        Refresh();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        // This is read before _levelShown is cleared, because IsLevelPreview returns false once it
        // is null.
        bool wasPreview = IsLevelPreview();
        _levelShown = null;
        if (wasPreview)
            SSceneSingleton<SSceneHud_ItemsBars>.Inst.RefreshItemUI();
        GAudio.uiBack.Play();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        RefreshProgress();
    }

    // Levels shown: from the first one to the one after the current level
    CLevel GetLevelNeighbour(int offset)
    {
        // Only the upper bound is checked here. With current level 5, levels up to 6 can be
        // reached, and asking for 7 returns null, which disables Next.
        if (_levelShown == null || GGame.level == null || _levelShown.levelNumber + offset > GGame.level.levelNumber + 1)
            return null;
        return SSingleton<SGame>.Inst.GetLevel(_levelShown.levelNumber + offset);
    }

    void Refresh()
    {
        if (_levelShown == null)
            return;

        // Falls back to the plain number when the level has no display string.
        textLevelNumber.text = _levelShown.levelNumberAsString ?? _levelShown.levelNumber.ToString();
        textObjective.text = _levelShown.objective?.GetDescription();
        goPreview.SetActive(IsLevelPreview());
        buttonPrevious.interactable = GetLevelNeighbour(-1) != null;
        buttonNext.interactable = GetLevelNeighbour(1) != null;
        RefreshProgress();

        // Removes the items of the previous level. The clones are placed beside the template and
        // activated one by one.
        SMisc.DestroySiblingsAndDeactivate(uiItemRef.transform);
        foreach (CItem item in _levelShown.unlockItems)
        {
            CUiItem ui = Instantiate(uiItemRef, uiItemRef.transform.parent);
            ui.gameObject.SetActive(true);
            ui.SetItem(item);
        }
    }

    void RefreshProgress()
    {
        if (_levelShown == null || GGame.level == null)
            return;

        bool isCurrent = _levelShown == GGame.level;
        // Earlier levels count as complete. The current level counts only once its objective is
        // met, and a preview level never does.
        bool isComplete = _levelShown.levelNumber < GGame.level.levelNumber || (isCurrent && _levelShown.IsObjectiveComplete());
        goComplete.SetActive(isComplete);
        // The slider shows 1 when the level is complete, the live progress for the current level,
        // and 0 for a preview.
        sliderProgress.SetValueWithoutNotify(isComplete ? 1f : isCurrent ? _levelShown.GetObjectiveProgress() : 0f);
        textProgress.text = isCurrent ? _levelShown.GetObjectiveProgress_GeneratedText() : "";
    }

    #region BUTTONS

    public void OnClickChangeLevel(int offset)
    {
        CLevel level = GetLevelNeighbour(offset);
        if (level == null)
            return;
        bool wasPreview = IsLevelPreview();
        _levelShown = level;
        Refresh();
        // The HUD refreshes only when the view crosses the preview boundary. With current level 5,
        // going from 5 to 6 or from 6 to 5 refreshes it; going from 4 to 5 does not.
        if (wasPreview != IsLevelPreview())
            SSceneSingleton<SSceneHud_ItemsBars>.Inst.RefreshItemUI();
    }

    public void OnClickClose()
    {
        Deactivate();
    }

    #endregion
}
