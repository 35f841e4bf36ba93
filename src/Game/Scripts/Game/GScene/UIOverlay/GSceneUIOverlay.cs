/*
 * Runs the always-present overlay: loading screen with rotating tips, fading toast messages, a
 * confirm/cancel popup with optional text or number input, and a short-lived label that follows
 * the mouse. OnUpdate drives everything each frame with unscaled time, so pausing does not stop
 * it. ShowLoading and HideLoading only switch a flag, and OnUpdate handles the opaque background
 * and its fade-out. Messages are clones of a hidden template, stacked by GetNewMessageY, and
 * removed from the list once their timer goes below zero. Keyboard confirm and cancel for the
 * popup come from both OnUpdate and OnGUI.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using System.IO;

public class SSceneUIOverlay : SSceneSingleton<SSceneUIOverlay>
{
    public enum MessageType
    {
        Normal,
        Error
    }
    public class Message
    {
        public float       timer;
        public CanvasGroup canvasGroup;
        public UnityEngine.UI.Text uiText;
        /// <summary>
        /// Counts down. In the last second alpha drops by 1/messageFadeOutDuration per second, and
        /// below zero the clone is destroyed; OnUpdate then drops it from the list.
        /// </summary>
        public void		Update	()
        {
            timer	-= Time.unscaledDeltaTime;
		    if (timer < 1)
			    canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, 0, Time.unscaledDeltaTime / messageFadeOutDuration);
		    if (timer < 0)
			    GameObject.Destroy(canvasGroup.gameObject);
        }
    }
    [Serializable]
	public class Popup
	{
		public GameObject	goRoot;
		public UnityEngine.UI.Button	buttonConfirm;
		public UnityEngine.UI.Button	buttonCancel;
		public UnityEngine.UI.Text		text;
		public UnityEngine.UI.Text		textButtonConfirm;
		public UnityEngine.UI.Text		textButtonCancel;

		public GameObject	inputPanel;
		public InputField	inputField;
        public Button       infiniteButton;

		/// <summary>
		/// onConfirm is added before Hide, so the caller's action runs first and then the popup
		/// closes. A null button id hides that button.
		/// </summary>
		public void	Show(string text_, string textConfirmId, string textCancelId, UnityAction onConfirm, 
            string textInput = null, bool isInputNumber = false)
        {
			goRoot.SetActive(true);
            buttonConfirm.onClick.RemoveAllListeners();
            buttonConfirm.onClick.AddListener(onConfirm);
            buttonConfirm.onClick.AddListener(new UnityAction(Hide));
            text.text = text_;

			inputPanel.SetActive(textInput!=null);

			// Returning char 0 makes InputField reject the typed character. Number mode accepts
			// digits and '∞'; text mode accepts anything valid in a file name.
			inputField.onValidateInput += (string input, int charIndex, char addedChar) =>
			{
                if (isInputNumber)
                {
                    if (Char.IsDigit(addedChar) || addedChar == '∞')
                        return addedChar;
                }
				else
				{
					char[] invalidFileChars = Path.GetInvalidFileNameChars();
					if (Array.IndexOf(invalidFileChars, addedChar) < 0)
						return addedChar;
				}
				return (char)0; 
			};
			// In number mode, a negative value is shown as "∞"; for example, "-1" displays "∞".
			inputField.text	= isInputNumber && int.Parse(textInput) < 0 ? "∞" : textInput;
			if (textInput!=null)
			{
				// Selects the field and simulates a click so it gets keyboard focus at once.
				EventSystem.current.SetSelectedGameObject(inputField.gameObject);
				inputField.OnPointerClick(new PointerEventData(EventSystem.current));
			}

            infiniteButton.gameObject.SetActive(isInputNumber);

            textButtonConfirm.text	= SLoc.Get(textConfirmId);
            textButtonCancel.text	= SLoc.Get(textCancelId);
			buttonConfirm.gameObject.SetActive(textConfirmId!=null);
			buttonCancel.gameObject.SetActive(textCancelId!=null);
		}
		public void	Hide()
		{
			goRoot.SetActive(false);
		}
    }
    [Serializable]
    public class LoadingTips
    {
        /*auto*/ public Text    text;
                 List<int>      _indexesShuffled = new List<int>();
                 int            _nextIndex;
                 float          _timer;

        public void             Show(bool visible)
        {
            text.gameObject.SetActive(visible);
            text.text = null;
            // Starts the timer loadingTipInitialWait short of loadingTipDuration, so the first tip
            // appears after that wait.
            _timer = GSceneUIOverlay.loadingTipDuration - GSceneUIOverlay.loadingTipInitialWait;
        }
        public void             Init()
        {
            // Counts localization keys LOADING_TIPS_0, _1, … up to the first missing one, then
            // shuffles the index order.
            for (int i = 0; SLoc.GetOrNull("LOADING_TIPS_"+_indexesShuffled.Count) != null; i++)
                _indexesShuffled.Add(_indexesShuffled.Count);

            _indexesShuffled.Shuffle();
        }
        public void             Update(float progress)
        {
            _timer += Time.unscaledDeltaTime;
            // Tips rotate on their timer only while progress is below 80, but any key press always
            // advances.
            if ((_timer >= GSceneUIOverlay.loadingTipDuration && progress < 80) || Input.anyKeyDown)
                ChangeTip();
        }
        public void             ChangeTip()
        {
            // Walks the shuffled order and wraps with modulo, so it needs Init to have found at
            // least one tip.
            text.text = SLoc.Get("LOADING_TIPS_" + _indexesShuffled[_nextIndex]);
            _nextIndex = (_nextIndex + 1) % _indexesShuffled.Count;
            _timer  = 0;
        }
    }

    //auto
    public CanvasGroup          backgroundCanvasGroup;
    public Text                 textLoading;
    bool                        _isLoading;
    public CanvasGroup          uiMessageRef;
    public Popup	            popup;
    public LoadingTips	        loadingTips;


    List<Message>               _messages = new List<Message>();


	const float					messageFadeOutDuration	= 1;
	
	const float					mouseInfoDuration	= 0.1f;
	public GameObject          	mouseInfoGO;
	public Text					mouseInfoText;
	float						mouseInfoTimer		= 0;
    
	/// <summary>
	/// The loading state ends when HideLoading clears the flag; OnUpdate then fades the background
	/// out.
	/// </summary>
	public bool                 IsLoading() { return _isLoading; }
    /// <summary>
    /// Shows the opaque background without loading text. Because the loading flag stays false,
    /// OnUpdate fades it out at once, taking 0.5 s from alpha 1.
    /// </summary>
    public void                 ShowFade()
    {
        textLoading.gameObject.SetActive(false);
        loadingTips.Show(false);
        backgroundCanvasGroup.gameObject.SetActive(true);
        backgroundCanvasGroup.alpha = 1;
    }
    public void                 HideLoading()
    {
        _isLoading = false;
    }
    public void                 ShowLoading()
    {
        _isLoading = true;
        backgroundCanvasGroup.gameObject.SetActive(true);
        textLoading.gameObject.SetActive(true);
        loadingTips.Show(true);
    }
    public void ShowMessage(string text, MessageType type = MessageType.Normal, float duration = 5, float cooldown = 2)
    {
        // Drops a repeat of the same text that is still younger than cooldown. With duration 5 and
        // cooldown 2, a copy whose timer is above 3 blocks it.
        if (_messages.Find(x => x.uiText.text == text && x.timer > duration - cooldown) != null)
            return;

        var message = new Message();
        message.timer = duration;
        message.canvasGroup = Instantiate(uiMessageRef, uiMessageRef.transform.parent.transform);
        message.uiText = message.canvasGroup.GetComponentInChildren<Text>();
        message.uiText.text = text;

        if (type == MessageType.Error)
            message.uiText.color = Color.red;

        Transform t = message.canvasGroup.transform;
        // Offsets the new clone below any overlapping message; the offset is also put in the
        // object name.
        float dy = GetNewMessageY(message.uiText);
        t.Translate(Vector2.up * dy);
        message.canvasGroup.name = "Message " + dy;
        message.canvasGroup.gameObject.SetActive(true);
        _messages.Add(message);
    }

	/// <summary>
	/// Keeps the label visible for only mouseInfoDuration, so callers must call this every frame to
	/// keep it shown.
	/// </summary>
	public void                 ShowMouseInfo(string text, Color color)
	{
		mouseInfoText.text		= text;
        mouseInfoText.color     = color;
        mouseInfoTimer			= mouseInfoDuration;
	}

    /// <summary>
    /// An open popup takes the cancel and reports it as handled; otherwise the base class decides.
    /// </summary>
    public override bool        TryCancel (bool isEscape = false) 
    {
        if (popup.goRoot.activeSelf)
        {
            GAudio.uiBack.Play();
            popup.Hide();
            return true;
        }
		return base.TryCancel(isEscape);
    }

    protected override void     OnActivate()
    {
        loadingTips.text.gameObject.SetActive(false);
        textLoading.gameObject.SetActive(false);
        uiMessageRef.gameObject.SetActive(false);
    }
    protected override void     Awake()
    {
		base.Awake();
		popup.goRoot.SetActive(false);
    }
    protected override void     OnInit()
    {
        textLoading.gameObject.SetActive(false);
        uiMessageRef.gameObject.SetActive(false);
        popup.goRoot.SetActive(false);
        popup.Hide();
        loadingTips.Init();
        mouseInfoGO.SetActive(false);
    }

    protected override void     OnUpdate()
    {
        for (int i=0; i< _messages.Count; i++)
            _messages[i].Update();
		// Removed after updating, in step with Message.Update destroying the object at the same
		// threshold.
		_messages.RemoveAll(x => x.timer<0);
		
        if (_isLoading)
        {
            backgroundCanvasGroup.alpha = 1;
            var loadProgress = SSingleton<SLoad>.Inst.GetLoadProgress();
            float progress   = loadProgress.progress;
            string loadingTxt   = loadProgress.loadingTxt;
            textLoading.text = SLoc.Get("LOADING", progress, loadingTxt);
            loadingTips.Update(progress);
        }
        else if (backgroundCanvasGroup.alpha > 0)
            backgroundCanvasGroup.alpha = Mathf.MoveTowards(backgroundCanvasGroup.alpha, 0, 2*Time.unscaledDeltaTime);
        else
            backgroundCanvasGroup.gameObject.SetActive(false);

        // The confirm key runs the same listeners as a click, including Hide.
        if (popup.goRoot.activeSelf && popup.buttonConfirm.IsActive() && GInputs.validate.IsKeyDown())
            popup.buttonConfirm.onClick.Invoke();

        mouseInfoGO.SetActive(mouseInfoTimer > 0);
		if (mouseInfoTimer > 0)
		{
			Color c				= mouseInfoText.color;
			// Alpha follows the remaining time. For example, at a timer of 0.05 of 0.1 it is 0.5.
			c.a					= mouseInfoTimer / mouseInfoDuration;
			mouseInfoText.color = c;
			mouseInfoGO.transform.position = Input.mousePosition;
		}
		mouseInfoTimer			= Mathf.MoveTowards(mouseInfoTimer, 0, Time.unscaledDeltaTime);
        base.OnUpdate();

    }

    public void OnGUI()
    {
        // Handles key-up through IMGUI events as well, only while the popup is open. After a
        // confirm it clears the selection.
        if (Event.current != null && Event.current.type == EventType.KeyUp && popup.goRoot.activeSelf)
        {
            if (GInputs.escape.IsKeyCode(Event.current.keyCode))
                TryCancel(true);
            if (GInputs.validate.IsKeyCode(Event.current.keyCode) && popup.buttonConfirm.IsActive())
            {
                popup.buttonConfirm.onClick.Invoke();
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }
    public void     OnClickCancel()
    {
        popup.Hide();
    }
	/// <summary>
	/// Puts in the same "∞" symbol that Show uses for negative values.
	/// </summary>
	public void		OnClickInfinite()
    {
		Debug.Log("OnClickInfinite");
		popup.inputField.text = "∞";
    }

    /// <summary>
    /// One pass over the messages in list order: whenever [y, y+height] overlaps a message, y moves
    /// to that message's y minus its height minus 10. For example, a 30-high message at 0 pushes a
    /// 30-high new one to -40.
    /// </summary>
    float GetNewMessageY(Text t)
    {
        float y = 0;
        for (int i = 0; i < _messages.Count; i++)
        {
            float otherY = _messages[i].canvasGroup.transform.localPosition.y;
            float otherHeight = (_messages[i].canvasGroup.transform as RectTransform).rect.height;

            if (y <= otherY + otherHeight && y + t.preferredHeight >= otherY)
                y = otherY - otherHeight - 10;
        }
        return y;
    }
}
