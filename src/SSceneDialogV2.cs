/*
 * Runs the story dialog panel and the timed "level complete" banner from a per-frame update. Each
 * frame it advances the banner fade, then, when nothing else is showing, opens the first
 * unfinished dialog whose open condition holds and whose wait after the last bomb has passed. An
 * open dialog moves through stages: slide the HUD panels out, show the dialog objects, slide the
 * panel in, then reveal the text letter by letter while the portrait's mouth moves. Closing may
 * hand control to a follow-up animation, after which the panel slides out and the HUD slides back.
 * dialogOpen, dialogAnimationOpen and dialogPanelOn together record which stage is running.
 */
using UnityEngine;
using UnityEngine.UI;

public class SSceneDialogV2 : SSceneSingleton<SSceneDialogV2>
{
    private const float levelCompleteDuration = 3f;
    private const float levelCompleteDuration_FadeIn = 0.3f;
    private const float levelCompleteDuration_FadeOut = 0.5f;
    private const float slideOthersOutDuration = 0.5f;
    private const float slideDialogInDuration = 0.3f;
    private const float slideDialogOutDuration = 0.3f;
    private const float slideOthersInDuration = 0.3f;
    private const float textApparitionSpeed = 50f;

    public GameObject goLevelComplete;

    public GameObject goBlackBarTop;

    public GameObject goBlackBarBottom;

    public GameObject goDialog;

    public Text textDialog;

    public GameObject goButtonNext;

    public GameObject goTransparentBackground;

    public Text characterName;

    public CUiCharacter character;

    private float eyeBlinkDuration;

    /// <summary>
    /// True from the moment a dialog opens until the HUD has fully slid back in, so
    /// IsReadyToLevelUP stays false during the exit slides.
    /// </summary>
    private bool dialogPanelOn;

    /// <summary>
    /// Negative means the banner has not yet been shown for this level; it is set to 0 when the
    /// banner starts and back to -1 on level up or Reset, so the banner appears once per level.
    /// </summary>
    private float levelCompleteTimer = -1f;

    private CDialog dialogOpen;

    private CDialogAnimation dialogAnimationOpen;

    /// <summary>
    /// Seconds of reveal time for the open dialog, multiplied by 50 letters per second to get the
    /// visible prefix length.
    /// </summary>
    private float dialogTimer;

    /// <summary>
    /// Best-fit cap read once in OnInit, so each dialog is measured against the same cap even after
    /// resizeTextMaxSize is overwritten when a dialog opens.
    /// </summary>
    private int dialogTextMaxSize;

    /// <summary>
    /// Dialog time at which the mouth next toggles.
    /// </summary>
    private float mouthMovementTime;

    public bool IsInAnimation()
    {
        return dialogAnimationOpen != null;
    }

    public bool IsOpen()
    {
        return dialogOpen != null;
    }

    public bool IsReadyToLevelUP()
    {
        // Level up waits until the banner has been shown and hidden and no dialog panel remains on
        // screen.
        return (levelCompleteTimer >= 0f) && !goLevelComplete.activeSelf && !dialogPanelOn;
    }

    protected override void OnInit()
    {
        base.OnInit();
        SSingleton<SGame>.Inst.EventLevelUp += OnLevelUp;
        dialogTextMaxSize = textDialog.resizeTextMaxSize;
    }

    public override void RefreshTexts(bool firstTime = false)
    {
        base.RefreshTexts(firstTime);
        for (int i = 0; i < GGame.dialogs.Count; i++)
        {
            // The key is built from codeName with the planet name as parameter; a missing key
            // leaves textLocalized null and only logs an error.
            GGame.dialogs[i].textLocalized = SLoc.GetOrNull("DIALOG_" + GGame.dialogs[i].codeName, GPlanet.name);
            if (GGame.dialogs[i].textLocalized == null)
            {
                Debug.LogError("dialog " + GGame.dialogs[i].codeName + " text not found");
            }
        }
    }

    public override bool TryCancel(bool isEscape = false)
    {
        // Cancel first finishes or closes the dialog; the base handling runs only when no dialog
        // is open or animating.
        return CompleteTextAndClose() || base.TryCancel(isEscape);
    }

    private bool CompleteTextAndClose()
    {
        if (dialogOpen != null)
        {
            // A first press while text is still revealing adds a huge time, so the next update
            // shows the whole text; a second press closes.
            if (textDialog.text != dialogOpen.textLocalized)
            {
                dialogTimer += 100000f;
            }
            else
            {
                // Closing hands over to the dialog's follow-up animation, if any; while it runs
                // the Next button is hidden and the panel stays up.
                dialogAnimationOpen = dialogOpen.onDialogComplete;
                dialogAnimationOpen?.OnDialogNext();
                // Dialogs with completeOnRead false stay unfinished, so the update scan can open
                // them again.
                dialogOpen.isComplete = dialogOpen.completeOnRead;
                dialogOpen.characterFaceId = dialogOpen.character.ComputeFaceIndex(dialogOpen.id);
                dialogOpen = null;
                GAudio.uiDialogClose?.Play();
            }
            return true;
        }
        // With no dialog open, cancel forces a running animation to its end.
        if (dialogAnimationOpen != null)
        {
            dialogAnimationOpen.ForceFinish();
            return true;
        }
        return false;
    }

    public override void Reset()
    {
        base.Reset();
        levelCompleteTimer = -1f;
        goLevelComplete.SetActive(value: false);
        dialogPanelOn = false;
        // Finishing before dropping the reference keeps the animation from staying half-played.
        dialogAnimationOpen?.ForceFinish();
        dialogAnimationOpen = null;
        dialogOpen = null;
        SetDialogsGOActive(visible: false);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        eyeBlinkDuration -= Time.unscaledDeltaTime;
        // When the timer runs out the eyes toggle; closed eyes stay 0.1 s, open eyes stay a random
        // 0.1 to 5 s.
        if (eyeBlinkDuration <= 0f)
        {
            character.SetEyes(!character.EyesOpened);
            eyeBlinkDuration = character.EyesOpened ? Random.Range(0.1f, 5f) : 0.1f;
        }
        // Starts the banner when the objective is complete and the level screen is hidden;
        // levelCompleteTimer >= 0 keeps it from restarting.
        if ((levelCompleteTimer < 0f) && GGame.level.IsObjectiveComplete() && !SSceneSingleton<SSceneLevels>.Inst.Active)
        {
            Debug.Log("- Dialogs: display Level Complete message (level " + GGame.level.levelNumber + ")");
            SlideReset(true);
            levelCompleteTimer = 0f;
            goLevelComplete.SetActive(value: true);
        }
        else if (goLevelComplete.activeSelf)
        {
            levelCompleteTimer += Time.unscaledDeltaTime;
            // Alpha ramps up over 0.3 s and down over the last 0.5 s, e.g. 0.5 at 0.15 s, 1
            // between 0.3 and 2.5 s, 0.5 at 2.75 s; after 3 s the banner hides.
            goLevelComplete.GetComponent<CanvasGroup>().alpha = GetFadeInOutT(levelCompleteTimer, 3f, 0.3f, 0.5f);
            if (levelCompleteTimer > 3f)
            {
                goLevelComplete.SetActive(value: false);
            }
        }
        // A new dialog opens only when no banner, dialog or animation is active and the level
        // screen is hidden.
        if (!goLevelComplete.activeSelf && (dialogOpen == null) && (dialogAnimationOpen == null) && !SSceneSingleton<SSceneLevels>.Inst.Active)
        {
            for (int i = 0; i < GGame.dialogs.Count; i++)
            {
                CDialog cDialog = GGame.dialogs[i];
                // Scans in list order; the first dialog that is unfinished, has a null or complete
                // condition, and whose simulation time has passed the last bomb time plus its wait
                // wins, and the break stops the scan there.
                if (!cDialog.isComplete && ((cDialog.openCondition == null) || cDialog.openCondition.IsComplete()) && (GMain.simuUnitsTime > (SSingleton<SBomb>.Inst.lastBombTime + cDialog.waitAfterBomb)))
                {
                    Debug.Log("- Dialogs: open dialog " + cDialog.codeName);
                    dialogOpen = cDialog;
                    dialogPanelOn = true;
                    dialogTimer = 0f;
                    mouthMovementTime = 0f;
                    textDialog.text = "";
                    // Languages flagged bugBestFit skip best fit and overflow vertically, and the
                    // font shrinks one point per 10 characters beyond 50, capped at 10: a
                    // 120-character text gets 24 - 7 = 17.
                    bool bugBestFit = SLoc.GetLanguage().bugBestFit;
                    textDialog.resizeTextForBestFit = !bugBestFit;
                    textDialog.verticalOverflow = (bugBestFit ? VerticalWrapMode.Overflow : VerticalWrapMode.Truncate);
                    textDialog.fontSize = 24 - (bugBestFit ? Mathf.Clamp((cDialog.textLocalized.Length - 50) / 10, 0, 10) : 0);
                    character.SetSprites(cDialog.character, cDialog.character.ComputeFaceIndex(cDialog.id));
                    characterName.text = cDialog.character.NameLocalized;
                    // Clears the item bar selection and cancels the 3D scene's current action when
                    // the dialog opens.
                    SSceneSingleton<SSceneHud_ItemsBars>.Inst.UnselectItemBar();
                    SSceneSingleton<SScene3D>.Inst.TryCancel();
                    // Measures the full text at the original cap, then fixes the cap to the
                    // best-fit size divided by the canvas scale, so the font size does not shift
                    // as letters appear.
                    TextGenerationSettings generationSettings = textDialog.GetGenerationSettings(textDialog.rectTransform.rect.size);
                    generationSettings.resizeTextMaxSize = dialogTextMaxSize;
                    TextGenerator textGenerator = new TextGenerator();
                    textGenerator.Populate(cDialog.textLocalized, generationSettings);
                    if (textDialog?.canvas != null)
                    {
                        textDialog.resizeTextMaxSize = (int)((float)textGenerator.fontSizeUsedForBestFit / textDialog.canvas.scaleFactor);
                    }
                    GAudio.uiDialogOpen.Play();
                    break;
                }
            }
        }
        if (dialogOpen != null)
        {
            // One stage per frame in order: slide the HUD out, then show the objects, then slide
            // the panel in, then reveal the text.
            if (SSceneSingleton<SSceneHud>.Inst.GetSlideInT() != 0f)
            {
                SlideOtherUI(towardIn: false, 0.5f);
            }
            else if (!goDialog.activeSelf)
            {
                SlideReset(false);
                SetDialogsGOActive(visible: true);
            }
            else if (_slideInT != 1f)
            {
                Slide(true, 0.3f);
            }
            else
            {
                dialogTimer += Time.unscaledDeltaTime;
                // E.g. after 0.5 s, 25 letters show, capped at the text length.
                int nbLettersShown = Mathf.Min((int)(dialogTimer * 50f), dialogOpen.textLocalized.Length);
                // The sound plays only on frames where the shown prefix grows.
                if (textDialog.text != dialogOpen.textLocalized.Substring(0, nbLettersShown))
                {
                    GAudio.uiDialogText.Play(int2.negative);
                }
                textDialog.text = dialogOpen.textLocalized.Substring(0, nbLettersShown);
                if (dialogTimer >= mouthMovementTime)
                {
                    // The mouth toggles every 0.1 to 0.2 s while text is still revealing, and
                    // stays closed once it is all shown.
                    character.SetMouth((nbLettersShown < dialogOpen.textLocalized.Length) && !character.MouthOpened);
                    mouthMovementTime = dialogTimer + Random.Range(0.1f, 0.2f);
                }
            }
        }
        else if (dialogAnimationOpen != null)
        {
            // The HUD also slides out if an animation runs while it is still visible.
            if (SSceneSingleton<SSceneHud>.Inst.GetSlideInT() != 0f)
            {
                SlideOtherUI(towardIn: false, 0.5f);
            }
            dialogAnimationOpen.OnUpdate();
            if (dialogAnimationOpen.IsFinished())
            {
                dialogAnimationOpen.OnFinishAnimation();
                dialogAnimationOpen = null;
            }
        }
        else if (dialogPanelOn)
        {
            // Exit order: slide the panel out, hide its objects, slide the HUD back in, and only
            // then clear dialogPanelOn.
            if (_slideInT != 0f)
            {
                Slide(false, 0.3f);
            }
            else if (goDialog.activeSelf)
            {
                SetDialogsGOActive(visible: false);
            }
            else
            {
                SlideOtherUI(towardIn: true, 0.3f);
                if (SSceneSingleton<SSceneHud>.Inst.GetSlideInT() == 1f)
                {
                    dialogPanelOn = false;
                }
            }
        }
        // The Next button is hidden while a follow-up animation runs; cancel can still force it to
        // finish.
        goButtonNext.SetActive(dialogAnimationOpen == null);
    }

    public void OnClickNext()
    {
        CompleteTextAndClose();
        GAudio.uiDialogClose?.Play();
    }

    private void OnLevelUp()
    {
        levelCompleteTimer = -1f;
    }

    private void SetDialogsGOActive(bool visible)
    {
        goBlackBarTop.SetActive(visible);
        goBlackBarBottom.SetActive(visible);
        goDialog.SetActive(visible);
        goTransparentBackground.SetActive(visible);
    }

    private void SlideOtherUI(bool towardIn, float duration)
    {
        SSceneSingleton<SSceneHud>.Inst.Slide(towardIn, duration);
        SSceneSingleton<SSceneHud_Minimap>.Inst.Slide(towardIn, duration);
        SSceneSingleton<SSceneHud_Selection>.Inst.Slide(towardIn, duration);
        SSceneSingleton<SSceneHud_ItemsBars>.Inst.Slide(towardIn, duration);
        SSceneSingleton<SSceneHud_Infos>.Inst.Slide(towardIn, duration);
    }

    private float GetFadeInOutT(float timer, float duration, float durationFadeIn, float durationFadeOut)
    {
        // Piecewise linear: rises from 0 to 1 over the fade-in, holds at 1, then falls to 0 over
        // the last durationFadeOut seconds.
        if (timer < durationFadeIn)
        {
            return Mathf.Clamp01(timer / durationFadeIn);
        }
        if (timer > (duration - durationFadeOut))
        {
            return Mathf.Clamp01((duration - timer) / durationFadeOut);
        }
        return 1f;
    }
}
