/*
 * Runs the animated home menu: a 0–100 progress value, advanced by unscaled time, drives staged
 * reveals each frame. Water is revealed through mask padding, and domes, grass and trees fade in
 * through image alpha. A separate raw clock moves a train on a repeating cycle. OnInit clones one
 * tree image per sprite and subscribes to mod-change events, and OnActivate fills the version,
 * demo and mod texts. The button handlers activate other scene singletons or open external pages.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using static UnityEngine.ParticleSystem;

public class SSceneHome : SSceneSingleton<SSceneHome>
{
    public AudioSource audioSourceMusic;
    public Text textVersion, textEarlyAccessVersion, textMods;
    public GameObject demoPanel;

    public bool autoPlay, autoReset, autoReverse;
    [Range(0f, 100f)]
    public float time100;
    public float animDuration = 30;

    [Range(0f, 100f)]
    public float domesEnd = 10, domesStart;
    public Image[] domesImages;

    [Range(0f, 100f)]
    public float waterStart = 10, waterEnd = 20;
    public float waterSoftness = 4000;
    public RectMask2D waterMask;

    [Range(0f, 100f)]
    public float grassStart = 15, grassEnd=40;
    public Image grassImage;
    public bool grassFast = true;

    [Range(0f, 100f)]
    public float treesStart = 20, treesEnd = 100;
    public float treesSoftness = 1000;
    public Image treesRef;
    public Sprite[] treesSprites;
    /// <summary>
    /// Built in OnInit: slot 0 reuses treesRef and the rest are clones under the same parent, one
    /// per entry of treesSprites.
    /// </summary>
    Image[] treesImages;

    public float trainFirstWait = 5;
    public float trainAnimDuration = 12;
    public float trainPeriod = 12;
    public float trainT_Forced = -1;
    public Image train;
    Vector2 trainOrigin = new Vector2(-853, 427.2f), trainDestination = new Vector2(1167.11f, -588f) ;

    bool isReversing;

    /// <summary>
    /// Seconds of unscaled time since the last reset, used only by the train cycle.
    /// </summary>
    float tRaw;

    public void ResetAnim()
    {
        // Clearing tRaw restarts the train cycle, so the train waits trainFirstWait again.
        tRaw = 0;
        time100 = 0;
    }

    protected override void OnInit()
    {
        base.OnInit();

        treesImages = new Image[treesSprites.Length];
        for (int i = 0; i < treesSprites.Length; i++)
        {
            treesImages[i] = (i == 0 ? treesRef : Instantiate(treesRef, treesRef.transform.parent));
            treesImages[i].sprite = treesSprites[i];
        }

        GAudio.audioSourceMusic = audioSourceMusic;
        SSceneMods.Inst.OnModsInfosChanged += UpdateModsInfos;
        SMods.Inst.OnModListChanged += UpdateModsInfos;
    }

    protected override void OnActivate()
    {
        base.OnActivate();

        textVersion.text = SBuildInfos.GetVersionBuild();
        time100 = 0;

        demoPanel.SetActive(GGame.isDemo);
        // The early-access label's parent is hidden in demo or V1_0 builds, but its text is still
        // filled below.
        if(GGame.isDemo || GGame.isV1_0) textEarlyAccessVersion.transform.parent.gameObject.SetActive(false);

        textEarlyAccessVersion.text = SBuildInfos.GetVersionBuild();

        UpdateModsInfos();
    }

    protected override void OnUpdate()
    {
        if(GInputs.quickLoad.IsKeyDown() && SLoad.Inst.CanContinue())
        {
            OnClick_Play();
        }

        // With animDuration 30 at 60 fps, each frame adds about 0.0556, reaching 100 after 30
        // seconds; reversing subtracts the same step.
        if (autoPlay) time100 += (isReversing ? -1 : 1) * Time.unscaledDeltaTime * 100 / animDuration;
        // When autoReset is on, this runs before the reverse check, so the value is back at 0 and
        // autoReverse never starts.
        if (autoReset && time100 > 100) time100 = 0f;
        if (time100 > 100 && autoReverse) isReversing = true;
        // With autoReverse off, this keeps isReversing false; with it on, reversing stops once the
        // value drops below 0.
        if ((time100 < 0 && autoReverse) || !autoReverse) isReversing = false;
        time100 = Mathf.Clamp(time100, 0f, 100f);

        tRaw += Time.unscaledDeltaTime;

        // Music & ambiance
        SMusics.Inst.SetAmbiance(SMusics.Ambiance.Menu);

        // Water
        UpdateImage(waterStart, waterEnd, waterMask, null);

        // Domes
        UpdateImages(domesStart, domesEnd, domesImages);

        // Grass
        UpdateImage(grassStart, grassEnd, null, grassImage, grassFast);

        // Trees
        UpdateImages(treesStart, treesEnd, treesImages);

        // Train
        float t = ((tRaw-trainFirstWait) % trainPeriod) / trainAnimDuration;
        // A non-negative forced value overrides the clock, so the train can be pinned at one point
        // of its path.
        if (trainT_Forced >= 0f) t = trainT_Forced;
        // C# % keeps the sign of the dividend, so during the first trainFirstWait seconds t is
        // negative and the train stays hidden. With the defaults, tRaw 11 gives (6 % 12) / 12 =
        // 0.5.
        train.gameObject.SetActive(t > 0 && t < 1);
        // The lerp parameter runs from -0.1 to 1.3 as t goes from 0 to 1, so the train starts and
        // ends beyond the two points. For t 0.5 it is 0.6.
        train.transform.localPosition = Vector3.LerpUnclamped(trainOrigin, trainDestination, -.1f + 1.4f * t);

        base.OnUpdate();
    }

    /// <summary>
    /// Splits [start, end] into equal consecutive slices, one per image, so the images fade in one
    /// after another. For trees 20 to 100 with 4 images, the slices are 20–40, 40–60, 60–80 and
    /// 80–100.
    /// </summary>
    void UpdateImages(float start, float end, Image[] images)
    {
        int n = images.Length;
        float d = end - start;
        for (int i = 0; i < n; i++)
        {
            UpdateImage(start + d * i / n, start + d * (i + 1) / n, null, images[i]);
        }
    }

    /// <summary>
    /// Either mask or image must be set: a mask has its reveal driven, and otherwise the image's
    /// alpha is set.
    /// </summary>
    void UpdateImage(float start, float end, RectMask2D mask, Image image, bool fast = false)
    {
        float t = Mathf.InverseLerp(start, end, time100);
        // The log curve keeps the 0 and 1 endpoints but front-loads the fade: t 0.5 becomes ln 4.5
        // / ln 8 ≈ 0.72.
        if (fast) t = Mathf.Log(t * 7 + 1) / Mathf.Log(8);

        if (mask)
        {
            // Right padding shrinks from the full mask width at t 0 to minus half the softness at
            // t 1, uncovering the area from left to right.
            float x = Mathf.Lerp(mask.rectTransform.rect.width, (-mask.softness.x / 2), t);

            // The large negative left padding keeps the left edge from clipping.
            mask.padding = new Vector4(-10000, 0, x, 0);
        }
        else 
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, t);
        }
    }

    void UpdateModsInfos()
    {
        bool bieEnvDetected = Directory.Exists(Path.Combine(Application.dataPath, "../BepInEx"));
        var modsActivated = GMods.mods.Where(x => x.active);
        int modsActivatedCount = modsActivated.Count();
        // Both parts are joined with " | " only when both are present, and the text is empty when
        // neither applies.
        textMods.text = (bieEnvDetected ? "Bepinex detected " : "") + (bieEnvDetected && modsActivatedCount > 0 ? " | " : "") + (modsActivatedCount > 0 ? "mods activated: " + string.Join(", ", modsActivated.Select(x => x.title)) : "");

    }

    #region BUTTONS

    public void OnClick_Play()
    {
        SScenePlay.Inst.Activate();
    }

    public void OnClick_Help()
    {
        SSceneHelp.Inst.Activate();
    }

    public void OnClick_Options()
    {
        SSceneOptions.Inst.Activate();
    }

    public void OnClick_Credits()
    {
        // Set before Activate so the credits scene opens with its background when reached from
        // here.
        SSceneCredits.Inst.hideBackground = false;
        SSceneCredits.Inst.Activate();
    }

    public void OnClick_Mods()
    {
        SSceneMods.Inst.Activate();
    }

    public void OnClick_Link_Discord()
    {
        Application.OpenURL("https://discord.com/invite/EXAMPLE_INVITE");
    }

    public void OnClick_Link_Forum()
    {
        Application.OpenURL("steam://openurl/https://steamcommunity.com/app/STEAM_APP_ID/discussions/");
    }

    public void OnClick_Link_Twitch()
    {
        Application.OpenURL("https://www.twitch.tv/gaddygames");
    }

    public void OnClick_Link_Twitter()
    {
        Application.OpenURL("https://twitter.com/ValbelioGames");
    }

    public void OnClick_Link_Wiki()
    {
        Application.OpenURL("https://planbterraform.wiki.gg/wiki/Plan_B_Terraform_Wiki");
    }

    public void OnClick_Link_ChangeLog()
    {
        Application.OpenURL("steam://openurl/https://store.steampowered.com/news/app/STEAM_APP_ID");
    }

    public void OnClick_Quit()
    {
        Debug.Log("- Quit");
        Application.Quit();
    }

    public void OnClick_Demo()
    {
        SStore.Inst.OpenDemoWeb();
    }

    public void OnClick_Wordle()
    {
        SSceneUIOverlay.Inst.ShowMessage("Getting best wordle words ...", SSceneUIOverlay.MessageType.Normal, 5, 2);
        SEasterEggWordle.Inst.Wordle();
    }

    #endregion
}
