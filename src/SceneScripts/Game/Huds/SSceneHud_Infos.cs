/*
 * Drives an in-game HUD panel that lists unlockable info entries from GGame.infos and pages
 * through the selected entry's localized text and images. OnUpdate unlocks locked entries whose
 * open condition is complete and can auto-select the first one unlocked in a frame. RefreshList
 * rebuilds the entry buttons, and RefreshPage counts pages by probing localization keys, then
 * updates the title, description, image and page toggles. The fields infoSelected, infoPage and
 * infoNbPages are shared by these methods, and RefreshPage needs infoSelected to be set before it
 * runs. Save and Load persist each entry's state keyed by codeName, and an editor-only OnGUI saves
 * a dragged square of the screen as a PNG.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;

[GlobalData]
public class SSceneHud_Infos : SSceneSingleton<SSceneHud_Infos>
{
    /// <summary>
    /// Scene references for the scrollable entry list; prefabButton is an inactive template that
    /// RefreshList clones once per visible entry.
    /// </summary>
    [Serializable]
    public class List
    {
        public Transform parent;
        public Transform viewportContent;
        public CUiToggleInfos prefabButton;
    }
    [Serializable]
    public class Infos
    {
        public Transform parent;

        [Header("UI")]
        public Text title;
        public Text pages;
        public Text description;
        public UnityEngine.UI.Image image;
        public Button buttonPrev;
        public Button buttonNext;
        public Toggle togglePageRef;
        public ToggleGroup togglePageGroup;
    }

    /////////////////////////////////////////////////////////////////////
    // Methods
    /////////////////////////////////////////////////////////////////////
    public override void Save(CBinaryWriter w)
    {
        // The count is written first so Load knows how many codeName/state pairs follow.
        w.Write(GGame.infos.Count);
        foreach (CInfos infos in GGame.infos)
        {
            w.Write(infos.codeName);
            w.Write((int)infos.CurrentState);
        }
    }

    public override void Load(CBinaryReader r)
    {
        int count = r.ReadInt32();
        // States are keyed by codeName, so saved names missing from GGame.infos are ignored and
        // entries absent from the save keep their current state; with a duplicated name the last
        // pair read wins.
        var loadedData = new Dictionary<string, CInfos.State>();
        for (int i = 0; i < count; i++)
        {
            string title = r.ReadString();
            int state = r.ReadInt32();
            loadedData[title] = (CInfos.State)state;
        }
        foreach (CInfos infos in GGame.infos)
        {
            if (loadedData.ContainsKey(infos.codeName))
            {
                infos.CurrentState = loadedData[infos.codeName];
            }
        }
    }

    public override void Reset()
    {
        // Reset restores the narrow 550 width and rebuilds the list from the current entry states.
        isMaximized = false;

        RefreshList();
        RefreshSize();
    }

    protected override void Awake()
    {
        base.Awake();

        infos.buttonPrev.onClick.AddListener(() => { OnClickChangePage(-1); });
        infos.buttonNext.onClick.AddListener(() => { OnClickChangePage(1); });
        // The prefab stays hidden as a template and is also passed to SMisc.DestroyChildren when
        // the list is rebuilt.
        list.prefabButton.gameObject.SetActive(false);

        buttonClose.onClick.AddListener(OnClickClose);

        infos.togglePageRef.gameObject.SetActive(false);
        // With the template at index 1, clones added to the same parent follow it, which is what
        // the minus 2 in OnTogglePageClick relies on.
        infos.togglePageRef.transform.SetSiblingIndex(1);
    }

    public void Close()
    {
        // SetIsOnWithoutNotify updates the HUD toggle without invoking its onValueChanged
        // listeners.
        SSceneHud.Inst.toggleInfos.SetIsOnWithoutNotify(false);
        panel.SetActive(false);
    }

    public void Open()
    {
        SSceneHud.Inst.toggleInfos.SetIsOnWithoutNotify(true);
        RefreshList();
        panel.SetActive(true);
        RefreshSize();
    }

    public void Toggle()
    {
        if (panel.activeSelf)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void OnClickClose()
    {
        // Clearing the selection makes the next RefreshList select the first visible entry.
        infoSelected = null;
        infoPage = 0;
        Close();
    }

    public void OnClickResize()
    {
        isMaximized = !isMaximized;
        RefreshSize();
    }

    public void OnClickSelectInfos(CInfos info)
    {
        if (info != infoSelected)
        {
            GAudio.uiSelect.Play();
            infoSelected = info;
            infoPage = 0;
            RefreshPage();
        }
    }

    public void OnClickChangePage(int side)
    {
        // With infoNbPages 3 and infoPage 2, a Next click gives Clamp(3, 0, 2) = 2, so paging
        // stops at the ends.
        infoPage = Mathf.Clamp(infoPage + side, 0, infoNbPages - 1);
        RefreshPage();
    }

    /// <summary>
    /// Toggle page radio click on a page change the current page
    /// </summary>
    public void OnTogglePageClick()
    {
        // Retrieve rank of toogle page active (-2 to compensate the init function of the ButtonRef & Background)
        int page = infos.togglePageGroup.GetFirstActiveToggle().transform.GetSiblingIndex() - 2;
        // The bounds check ignores toggles outside the page range; for example, sibling index 4
        // maps to page 2.
        if (page != infoPage && page >= 0 && page < infoNbPages)
        {
            infoPage = page;
            RefreshPage();
        }
    }

    protected override void OnUpdate()
    {
        if (!GGame.isPlaying)
        {
            return;
        }

        bool newOne = false;
        for (int i = 0; i < GGame.infos.Count; i++)
        {
            CInfos info = GGame.infos[i];
            if (info != null && info.CurrentState == CInfos.State.Locked)
            {
                CCondition condition = info.openCondition;
                // An entry unlocks only once its condition is null or complete and while the
                // levels scene is inactive.
                if ((condition == null || condition.IsComplete()) && !SSceneSingleton<SSceneLevels>.Inst.Active)
                {
                    info.CurrentState = CInfos.State.Unlocked;
                    // newOne limits auto-selection to the first entry unlocked in this pass, while
                    // later ones still unlock.
                    if (newOne == false && GOptions.infosAutoOpen.value == true)
                    {
                        infoSelected = info;
                        infoPage = 0;
                        SSceneHud.Inst.toggleInfos.isOn = true;
                        RefreshList();
                        newOne = true;
                    }
                }
            }
        }
    }

    public void RefreshList()
    {
        // The current page is refreshed first so its state change to Read is reflected in the
        // notification badges built below.
        if (infoSelected != null) RefreshPage();

        // Remove all children
        SMisc.DestroyChildren(list.viewportContent, list.prefabButton.transform);

        // Rebuild list
        bool notif = false;
        for (int i = 0; i < GGame.infos.Count; i++)
        {
            CInfos info = GGame.infos[i];
            // In debugDevMode, locked entries are listed as well.
            if (info != null && (info.CurrentState != CInfos.State.Locked || GGame.debugDevMode))
            {
                var title = SLoc.GetOrNull("INFOS_" + info.codeName);
                if (title == null) Debug.LogWarning("Infos title not found: INFOS_" + info.codeName);

                // New button
                CUiToggleInfos button = Instantiate(list.prefabButton, list.viewportContent);
                button.gameObject.SetActive(true);

                // Setting button
                button.toggle.onValueChanged.AddListener((bool state) => { if (state == true) OnClickSelectInfos(info); });
                button.title.text = title;
                button.icon.enabled = (info.icon != null);
                button.icon.sprite = info.icon == null ? null : info.icon.Asset;
                // Any state other than Read shows a badge, and notif lights the HUD toggle badge
                // if any button has one.
                bool notifShow = info.CurrentState != CInfos.State.Read;
                button.notification.SetActive(notifShow);
                if (notifShow == true) notif = true;

                info.OnStateChange += button.OnInfosStateChange;
                button.infosLinked = info;

                // With nothing selected, the first visible entry becomes the selection.
                if (infoSelected == null) infoSelected = info;
                if (info == infoSelected)
                {
                    // Turning the toggle on reaches OnClickSelectInfos, which returns early
                    // because the info is already selected, so RefreshPage is called directly.
                    button.toggle.isOn = true;
                    RefreshPage();
                }
            }
        }

        ToggleGroup toggleGroup = list.prefabButton.transform.parent.GetComponent<ToggleGroup>();

        var notification = SSceneHud.Inst.toggleInfos.transform.Find("Notification");
        notification.gameObject.SetActive(notif);
    }

    public void RefreshPage()
    {
        // For codeName X on page 1, the keys are INFOS_X_1 for the title, INFOS_X_1d for the
        // description, and the image is Infos_Images/INFOS_X_1.
        string stringBase = "INFOS_" + Inst.infoSelected.codeName;
        string name = string.Format("{0}_{1}", stringBase, infoPage);
        string description = string.Format("{0}_{1}d", stringBase, infoPage);

        infoNbPages = 0;
        // Pages are counted up to the first missing index, so keys _0 and _1 with no _2 give 2
        // pages.
        while (SLoc.Exists(string.Format("{0}_{1}", stringBase, infoNbPages)))
        {
            infoNbPages++;
        }
        // Reaching the last page marks the entry as Read.
        if (infoPage == infoNbPages - 1) Inst.infoSelected.CurrentState = CInfos.State.Read;

        infos.title.text = SLoc.Get(name);
        infos.description.text = SLoc.Get(description, "<b><color=#dd0000>", "</color></b>");
        infos.description.resizeTextForBestFit = !SLoc.GetLanguage().IsWithoutSpace();
        // Shows the page as a one-based fraction, such as 2/3.
        infos.pages.text = string.Format("{0}/{1}", infoPage + 1, infoNbPages);

        string uiImage = "Infos_Images/" + name;
        infos.image.sprite = Resources.Load<Sprite>(uiImage);
        if (infos.image.sprite == null) Debug.LogWarning("Infos picture not found: " + uiImage);

        infos.buttonPrev.interactable = infoPage > 0;
        infos.buttonNext.interactable = infoPage < infoNbPages - 1;

        // Manage page gauge (add toggle as needed)
        for (int i = infoNbPages; i < togglePages.Count; i++)
        {
            // Surplus toggles are hidden rather than destroyed, so togglePages works as a pool
            // that only grows.
            togglePages[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < infoNbPages; i++)
        {
            if (togglePages.Count <= i)
            {
                // Each clone is inserted before the Next button, which is moved back to the end so
                // it stays after the page gauge.
                togglePages.Add(Instantiate(infos.togglePageRef, infos.togglePageRef.transform.parent));

                // Put the Next button as the last element
                infos.buttonNext.transform.SetAsLastSibling();
            }
            togglePages[i].gameObject.SetActive(true);
        }

        // Toogle activation on current page without generate a trigger
        togglePages[infoPage].SetIsOnWithoutNotify(true);
    }

    /////////////////////////////////////////////////////////////////////
    // Data fields
    /////////////////////////////////////////////////////////////////////
    public List list;
    public Button buttonBack;
    public Button buttonClose;
    public Image buttonResizeIcon;
    public Sprite[] iconsResize;
    public RectTransform panelTr;
    public LayoutElement imageLayout;
    public Infos infos;
    public GameObject panel;

    // Private
    private CInfos infoSelected;
    /// <summary>
    /// infoNbPages is recomputed by each RefreshPage and is used by the paging handlers to bound
    /// infoPage.
    /// </summary>
    public int infoNbPages;
    public int infoPage;
    private bool isMaximized;
    /// <summary>
    /// togglePages[i] is the toggle for page i.
    /// </summary>
    private List<Toggle> togglePages = new List<Toggle>();

    /////////////////////////////////////////////////////////////////////
    // Private
    /////////////////////////////////////////////////////////////////////
    private void RefreshSize()
    {
        // Icon 0 is shown while maximized and icon 1 while at normal size.
        buttonResizeIcon.sprite = iconsResize[isMaximized ? 0 : 1];
        var width = isMaximized ? 800 : 550;
        panelTr.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        var lineHeight = 24;
        // The image height follows the width: 550 - 186 - 24 = 340, and for the maximized width
        // 800 it is 590.
        imageLayout.preferredHeight = width - 186 - lineHeight;
    }

    /////////////////////////////////////////////////////////////////////
    // Menu debug to capture infos pictures
    /////////////////////////////////////////////////////////////////////
    [HideInInspector]
    public bool screenshotInProgress = false;
    private Vector2 screenshotRectStart;
    public Texture screenshotRectTexture;
    private void OnGUI()
    {
        if (!Application.isEditor) return;

        Vector2 mousePos = Event.current.mousePosition;

        Vector2 dif = mousePos - screenshotRectStart;

        // The capture is a square sized by the smaller drag extent and clamped to stay on screen;
        // drags up or left give 0.
        float rectSize = Mathf.Min(dif.x, dif.y);
        rectSize = Mathf.Clamp(rectSize, 0, Mathf.Min(Screen.width - screenshotRectStart.x, Screen.height - screenshotRectStart.y));

        // A right click cancels the capture mode.
        if (Input.GetMouseButtonDown(1)) screenshotInProgress = false;

        if (screenshotInProgress && Input.GetMouseButtonDown(0))
        {
            screenshotRectStart = Event.current.mousePosition;
        }
        else if (screenshotInProgress && Input.GetMouseButtonUp(0))
        {
            if (infoSelected == null) Debug.LogWarning("Select an info and the wanted page before taking a screenshot");
            // Capture still proceeds without a selection and then uses a timestamp filename.
            StartCoroutine(TakeScreenShot((int)rectSize));
            screenshotInProgress = false;
        }
        else if (screenshotInProgress && Input.GetMouseButton(0))
        {
            Rect rect = new Rect(screenshotRectStart.x, screenshotRectStart.y, rectSize, rectSize);
            GUI.DrawTexture(rect, screenshotRectTexture, ScaleMode.ScaleToFit, true, 0, new Color(1, 1, 1, 0.7f), 10, 0);
            GUI.DrawTexture(rect, screenshotRectTexture, ScaleMode.ScaleToFit, true, 0, new Color(1, 1, 1, 0.3f), 0, 0);
        } 
    }

    private System.Collections.IEnumerator TakeScreenShot(int size)
    {
        // Waiting for the end of the frame lets the frame finish rendering before it is captured.
        yield return new WaitForEndOfFrame();

        var texture = ScreenCapture.CaptureScreenshotAsTexture();    

        if (size <= 0)
        {
            Debug.Log("- Error trying to capture a infos screenshot, size=" + size);
            yield break;
        }

        int startX = Mathf.RoundToInt(screenshotRectStart.x);
        // GUI coordinates start at the top left and texture rows start at the bottom, so the
        // square is flipped: with height 1080, start y 100 and size 200, startY is 780.
        int startY = Mathf.RoundToInt(Camera.main.pixelHeight - screenshotRectStart.y - size);
        Color[] c = texture.GetPixels(startX, startY, size, size);

        Texture2D newTexture = new Texture2D(size, size, TextureFormat.ARGB32, false);
        newTexture.SetPixels(c);

        byte[] bytes = newTexture.EncodeToPNG();

        // The file goes under Assets/Resources so Resources.Load in RefreshPage can find it.
        string dir = Application.dataPath + "/Resources/Infos_Images/";
        if (!System.IO.Directory.Exists(dir))
        {
            System.IO.Directory.CreateDirectory(dir);
        }

        string filename = System.DateTime.Now.ToString("yyyy-dd-M--HH-mm-ss");
        if (infoSelected != null)
        {
            // This name matches the image path RefreshPage loads for the selected entry and page.
            filename = string.Format("INFOS_{0}_{1}", infoSelected.codeName, infoPage);
        }
        string path = dir + filename + ".png";
        System.IO.File.WriteAllBytes(path, bytes);
        Debug.Log("- Infos screenshot " + filename + " saved at " + path);
    }
}
