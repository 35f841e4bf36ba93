using System;
using UnityEngine;
using UnityEngine.UI;

public class SSceneOptions : SSceneSingleton<SSceneOptions>
{
    public Transform container;         // the options of the current tab are instantiated here
    public ToggleGroup toggleGroup;     // key binding toggles (CInput): the one that is on waits for a key
    public Toggle[] tabs;               // General, Graphics, Controls

    public int FrameChangeState { get; private set; } = -1;    // frame of the last change of fullscreen mode or resolution

    static readonly KeyCode[] _keyCodes = (KeyCode[])Enum.GetValues(typeof(KeyCode));

    int _tab;
    bool _wasWaitingForBinding;
    int _bindingEndFrame = -1;
    FullScreenMode _lastMode;
    int2 _lastResolution;

    public bool CheckDuplicate(CInput input, int keyIndex)
    {
        KeyCode key = input[keyIndex];
        if (key == KeyCode.None)
            return false;
        if (input[1 - keyIndex] == key)
            return true;
        foreach (COption option in GOptions.listOptions[(int)GOptions.OptionCategory.Controls])
        {
            if (option is CInput other && other != input && other.IsKeyCode(key))
                return true;
        }
        return false;
    }

    public override bool TryCancel(bool isEscape = false)
    {
        if (isEscape && _bindingEndFrame != Time.frameCount)   // the Escape that ended a key binding does not close the screen
            OnClose();
        return true;
    }

    protected override void OnInit()
    {
        base.OnInit();
        toggleGroup.allowSwitchOff = true;
        _lastMode = Screen.fullScreenMode;
        _lastResolution = new int2(Screen.width, Screen.height);
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        OnClickTab(_tab);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (Screen.fullScreenMode != _lastMode || Screen.width != _lastResolution.x || Screen.height != _lastResolution.y)
        {
            FrameChangeState = Time.frameCount;
            _lastMode = Screen.fullScreenMode;
            _lastResolution = new int2(Screen.width, Screen.height);
        }

        // Key binding: the next key (or mouse button) pressed goes to the toggle that is on, Escape clears it.
        // Inputs are paused meanwhile (SMain.IsPauseInput), so raw keys are read; the frame that turned the toggle on is skipped.
        if (GInputs.IsWaitingForInputBinding && _wasWaitingForBinding)
        {
            KeyCode key = Array.Find(_keyCodes, k => k != KeyCode.None && Input.GetKeyDown(k));
            if (key != KeyCode.None)
            {
                foreach (COption option in GOptions.listOptions[(int)GOptions.OptionCategory.Controls])
                {
                    if (option is CInput input)
                    {
                        if (key == KeyCode.Escape) input.UnbindIfToggle();
                        else input.OnRebindIFP(key);
                    }
                }
                _bindingEndFrame = Time.frameCount;
                RefreshUI();
            }
        }
        _wasWaitingForBinding = GInputs.IsWaitingForInputBinding;
    }

    void RefreshUI()
    {
        foreach (COption option in GOptions.listOptions[_tab])
            option.RefreshUI();
    }

    void StopBinding()
    {
        foreach (Toggle toggle in container.GetComponentsInChildren<Toggle>())
        {
            if (toggle.group == toggleGroup)
                toggle.SetIsOnWithoutNotify(false);
        }
    }

    void Save()
    {
        foreach (COption[] options in GOptions.listOptions)
        {
            foreach (COption option in options)
                option.Save_IfChanged();
        }
        PlayerPrefs.Save();
    }

    #region BUTTONS

    public void OnClickTab(int tab)
    {
        StopBinding();
        _tab = Mathf.Clamp(tab, 0, GOptions.listOptions.Length - 1);
        container.DestroyChildren();
        foreach (COption option in GOptions.listOptions[_tab])
            option.InstantiateUI(container, false);
        for (int i = 0; i < tabs.Length; i++)
            tabs[i].SetIsOnWithoutNotify(i == _tab);
    }

    public void OnClick_ResetToDefault()
    {
        StopBinding();
        foreach (COption option in GOptions.listOptions[_tab])
        {
            option.ResetUIToDefault();
            option.Apply();
        }
        RefreshUI();
    }

    public void OnClose()
    {
        StopBinding();
        Save();
        GAudio.uiBack.Play();
        Deactivate();
    }

    #endregion
}
