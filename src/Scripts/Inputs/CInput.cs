/*
 * A rebindable action holding two key codes in an int2, where x and y are slots 0 and 1. The
 * constructor adds it to GInputs.inputs. The key queries return false while SMain reports paused
 * input, and also while a text field is selected unless activeIfInputFieldSelected is set. The
 * slots are saved to PlayerPrefs under the id with suffixes _0 and _1. In the options UI, each
 * slot has a toggle: turning one on arms that slot, and OnRebindIFP writes the next key into it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CInput : COptionGeneric<int2>
{
	public bool hideInOptions;

	public bool activeIfInputFieldSelected;

	private Toggle[] toggle = new Toggle[2];

	private Text[] textKey = new Text[2];

	private string _locTag;

	/// <summary>
	/// An unbound slot stores 0, which reads as KeyCode.None.
	/// </summary>
	public KeyCode this[int i] => (KeyCode)value[i];

	public CInput(KeyCode defaultKey0 = KeyCode.None, KeyCode defaultKey1 = KeyCode.None, string localisationSuffix_ = null)
	{
		GInputs.inputs.Add(this);
		value.x = (defaultValue.x = (int)defaultKey0);
		value.y = (defaultValue.y = (int)defaultKey1);
		_localisationIdSuffix = localisationSuffix_;
	}

	public override void Init(string codeName_)
	{
		base.Init(codeName_);
		// For example, code name "Jump" gives the tag "INPUT_Jump".
		_locTag = GetPrefix() + codeName_;
	}

	public virtual string GetLocalizationTag()
	{
		return _locTag;
	}

	public override string GetPrefix()
	{
		return "INPUT_";
	}

	public bool IsKey()
	{
		if (!SMain.Inst.IsPauseInput())
		{
			return !IsInInputField() && (Input.GetKey(this[0]) || Input.GetKey(this[1]));
		}
		return false;
	}

	public bool IsKeyDown()
	{
		if (!SMain.Inst.IsPauseInput())
		{
			return !IsInInputField() && (Input.GetKeyDown(this[0]) || Input.GetKeyDown(this[1]));
		}
		return false;
	}

	public bool IsKeyDown_OrMouseShortPressed()
	{
		if (!SMain.Inst.IsPauseInput())
		{
			return !IsInInputField() && (SSingleton<SInputs>.Inst.IsKeyDown_OrMouseShortPressed(this[0]) || SSingleton<SInputs>.Inst.IsKeyDown_OrMouseShortPressed(this[1]));
		}
		return false;
	}

	public bool IsKeyUp()
	{
		if (!SMain.Inst.IsPauseInput())
		{
			return !IsInInputField() && (Input.GetKeyUp(this[0]) || Input.GetKeyUp(this[1]));
		}
		return false;
	}

	public string GetShortcutName(bool withBrackets = false, int keyIndex = 0)
	{
		KeyCode keyCode = this[keyIndex];
		// Digit keys map to their digit because Alpha0 is 48, so Alpha7 (55) shows "7". Other keys
		// use a localised name or fall back to the enum name.
		string text = ((keyCode >= KeyCode.Alpha0 && keyCode <= KeyCode.Alpha9) ? ((int)keyCode - 48).ToString() : SLoc.GetOrNull("KEYCODE_" + keyCode));
		if (text == null)
		{
			text = keyCode.ToString();
		}
		if (!withBrackets)
		{
			return text;
		}
		return "[" + text + "]";
	}

	public bool IsKeyCode(KeyCode code)
	{
		// True if either slot holds the code.
		if (this[0] != code)
		{
			return this[1] == code;
		}
		return true;
	}

	public override void InstantiateUI(Transform uiOptionsContainer, bool isInLauncher = false)
	{
		base.InstantiateUI(uiOptionsContainer, isInLauncher);
		GameObject gameObject = InstantiatePrefab(uiOptionsContainer, "GUI/Prefabs_v2/OptionInput");
		for (int i = 0; i < 2; i++)
		{
			// Button1 and Button2 map to slots 0 and 1. They share one toggle group, so only one
			// slot can be armed at a time.
			toggle[i] = gameObject.transform.Find("Button" + (i + 1)).GetComponent<Toggle>();
			toggle[i].group = SSceneSingleton<SSceneOptions>.Inst.toggleGroup;
			textKey[i] = toggle[i].GetComponentInChildren<Text>();
			toggle[i].onValueChanged.AddListener(OnToggleChange);
		}
		RefreshUI();
	}

	protected override int2 GetSavedValue()
	{
		// A missing pref falls back to the default key for that slot.
		return new int2(PlayerPrefs.GetInt(_id + "_0", defaultValue[0]), PlayerPrefs.GetInt(_id + "_1", defaultValue[1]));
	}

	protected override void DoSave()
	{
		for (int i = 0; i < 2; i++)
		{
			PlayerPrefs.SetInt(_id + "_" + i, value[i]);
		}
	}

	public override void ResetUIToDefault()
	{
		for (int i = 0; i < 2; i++)
		{
			value[i] = defaultValue[i];
		}
		RefreshUI();
	}

	public virtual void OnToggleChange(bool newValue)
	{
		if (!newValue)
		{
			RefreshUI();
		}
	}

	public override void RefreshUI()
	{
		for (int i = 0; i < 2; i++)
		{
			textKey[i].text = ((this[i] == KeyCode.None) ? null : GetShortcutName(withBrackets: false, i));
			// Flags a slot in the duplicate colour when the options scene reports the same key
			// bound elsewhere.
			textKey[i].color = (SSceneSingleton<SSceneOptions>.Inst.CheckDuplicate(this, i) ? GColors.inputDuplicatedText.ColorGamma : Color.white);
		}
	}

	public void OnRebindIFP(KeyCode key)
	{
		// For an action whose first default key code is 27, binding the left mouse button while a
		// slot is armed is refused with a message.
		if (defaultValue[0] == 27 && key == KeyCode.Mouse0 && (toggle[0].isOn || toggle[1].isOn))
		{
			SSceneSingleton<SSceneUIOverlay>.Inst.ShowMessage(SLoc.Get("Message_ImpossibleInputChange"), SSceneUIOverlay.MessageType.Normal, 5f, 2f);
			return;
		}
		for (int i = 0; i < 2; i++)
		{
			if (toggle[i].isOn)
			{
				value[i] = (int)key;
				toggle[i].isOn = false;
				// Binding the key already in the other slot clears that slot, so one key never
				// fills both.
				if (value[1 - i] == (int)key)
				{
					value[1 - i] = 0;
				}
			}
		}
	}

	public void UnbindIfToggle()
	{
		for (int i = 0; i < 2; i++)
		{
			if (toggle[i].isOn)
			{
				value[i] = 0;
				// Unarms the toggle without firing OnToggleChange, so the labels are refreshed
				// directly.
				toggle[i].SetIsOnWithoutNotify(value: false);
				RefreshUI();
			}
		}
	}

	private bool IsInInputField()
	{
		if (activeIfInputFieldSelected)
		{
			return false;
		}
		GameObject currentSelectedGameObject = EventSystem.current.currentSelectedGameObject;
		// True only when the EventSystem's selected object has an InputField.
		if (currentSelectedGameObject != null && currentSelectedGameObject.TryGetComponent<InputField>(out var _))
		{
			return true;
		}
		return false;
	}
}
