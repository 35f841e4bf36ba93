/*
 * Drives a drop-down of completions for a console input field whose text starts with '/'. OnEdit
 * places the list under the last word, asks the scene console for candidates (command names for
 * the first word, otherwise the matched command's GetParams), and rebuilds one cloned button per
 * candidate starting with the last typed argument. Up and Down move the highlight and scrollbar,
 * and Tab appends the selected completion plus an ending, then rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CUiAutoComplete : MonoBehaviour
{
	public CUiCustomInputField field;
	public CUiAutoCompleteButton buttonPossibilitiesRef;
	public Scrollbar scrollbar;
	public Color colorTextMatching = Color.cyan;
	public Color colorBackgroundTextSelected = Color.gray;
	public Color colorBackgroundTextUnselected = Color.black;
	List<CUiAutoCompleteButton> _buttons = new List<CUiAutoCompleteButton>();
	private CUiAutoCompleteButton _possibilitySelected;
	private string[] _possibilities;
	string _autoCompleteEnding = " ";
	int _index;

	/// <summary>
	/// The template button stays inactive and is only cloned.
	/// </summary>
	public void Awake()
	{
		gameObject.SetActive(false);
		buttonPossibilitiesRef.gameObject.SetActive(false);
	}

	public void Update()
	{
		RectTransform thisTransform = transform as RectTransform;
		var rect = thisTransform.rect;

		// Width follows the buttons' container each frame; height is kept.
		thisTransform.sizeDelta = new Vector2((buttonPossibilitiesRef.transform.parent as RectTransform).rect.width, rect.height);

		if (Input.GetKeyDown(KeyCode.Tab))
			ConfirmAutoComplete();
		// UpdateIndex clamps, so pressing past either end leaves the highlight in place.
		if (Input.GetKeyDown(KeyCode.UpArrow))
			UpdateIndex(_index + 1);
		if (Input.GetKeyDown(KeyCode.DownArrow))
			UpdateIndex(_index - 1);
	}

	/// <summary>
	/// Measures the text up to and including the last space (or just "/" when there is none) with
	/// the field's font, adds a 5-unit margin and clamps to the field width minus 20; e.g. "/cd "
	/// with advances of 8 gives 5+32=37.
	/// </summary>
	public void SetPosition()
	{
		Rect rect = (field.transform as RectTransform).rect;
		Font font = field.textComponent.font;
		int x = field.text.ToList().FindLastIndex(x => x == ' ');
		string s = x >= 0 ? field.text.Substring(0, Mathf.Min(x + 1, field.text.Length)) : "/";
		float len = 5;
		for (int i = 0; i < s.Length; i++)
		{
			font.GetCharacterInfo(s[i], out var c, field.textComponent.fontSize);
			len += c.advance;
		}
		// Offset is taken from the field's position shifted left by half its width.
		transform.position = (Vector2)new Vector2(field.transform.position.x + Mathf.Clamp(len, 0, rect.width - 20) - rect.width / 2, transform.position.y);
	}

	public void OnEdit(string s)
	{
		SetPosition();
		// OnEdit_UpdateList can hide the list again when nothing matches.
		gameObject.SetActive(s != "" && s.StartsWith('/'));
		if (s == "")
			return;
		if (s.StartsWith('/'))
		{
			UpdatePossibilities(s);
			OnEdit_UpdateList(s);
		}
		_index = 0;
	}

	private void ConfirmAutoComplete()
	{
		// Only the unmatched rest is appended, since the typed prefix is already in the field.
		field.text += _possibilitySelected.completion + _autoCompleteEnding;
		_possibilitySelected = null;
		_possibilities = null;
		field.caretPosition = field.text.Length;
		UpdateIndex(0);
		// Recomputing for the new text lists the next argument's candidates, e.g. a command's
		// parameters right after its name is completed.
		UpdatePossibilities(field.text);
		OnEdit_UpdateList(field.text);
	}

	private void UpdateIndex(int newIndex)
	{
		_index = Mathf.Clamp(newIndex, 0, _buttons.Count - 1);
		// With 5 buttons and index 2 the scrollbar goes to 0.5.
		scrollbar.value = _buttons.Count > 1 ? _index / (float)(_buttons.Count - 1) : 0;

		if(_buttons.Count > 0)
			OnSelected(_buttons[_index]);
	}

	private void OnEdit_UpdateList(string s)
	{
		// The loop below stops at index 1, so the template must stay the container's first child.
		Transform thisTransform = buttonPossibilitiesRef.transform.parent;

		//Destroy
		for (int i = thisTransform.childCount - 1; i >= 1; i--)
			Destroy(thisTransform.GetChild(i).gameObject);
		_possibilitySelected = null;
		_buttons = new List<CUiAutoCompleteButton>();

		//Create
		string autoCompleteLast = null;
		// Text ending in a space or just "/" leaves the prefix null, so no buttons are built.
		if (s.Length > 1 && s.Last() != ' ')
			autoCompleteLast = SSceneSingleton<SSceneConsole>.Inst.GetArgsFromString(s.Substring(1, s.Length - 1)).Last().argString;

		// Stays hidden until a match creates a button.
		gameObject.SetActive(false);
		for (int i = 0; autoCompleteLast != null && _possibilities != null && i < _possibilities.Length; i++)
		{
			if (autoCompleteLast == null || _possibilities[i].StartsWith(autoCompleteLast))
			{
				var b = Instantiate(buttonPossibilitiesRef, thisTransform);
				b.gameObject.SetActive(true);
				// E.g. candidate "basegame/" with prefix "base" shows "base" in colorTextMatching
				// and stores "game/" as the completion.
				string matching = _possibilities[i].Substring(0, autoCompleteLast.Length);
				string rest = _possibilities[i].Substring(autoCompleteLast.Length, _possibilities[i].Length - autoCompleteLast.Length);
				b.text.text = "<color=#" + ColorUtility.ToHtmlStringRGBA(colorTextMatching) + ">" + matching + "</color>" + rest;
				b.completion = rest;
				b.button.onClick.AddListener(() => { OnSelected(b); });
				// The first match becomes the selected entry.
				if (_possibilitySelected == null)
					OnSelected(b);
				_buttons.Add(b);
				gameObject.SetActive(true);
			}
		}
	}

	private void OnSelected(CUiAutoCompleteButton b)
	{
		// Highlights b, then restores the previous entry's text colour and unselected background.
		ColorBlock cb = b.button.colors;
		cb.normalColor = colorBackgroundTextSelected;
		b.button.colors = cb;
		//But for previous c'etais different color
		if (_possibilitySelected != null && _possibilitySelected != b)
		{
			_possibilitySelected.text.color = buttonPossibilitiesRef.text.color;
			cb = _possibilitySelected.button.colors;
			cb.normalColor = colorBackgroundTextUnselected;
			_possibilitySelected.button.colors = cb;
		}
		//set it as current
		_possibilitySelected = b;
	}

	private void UpdatePossibilities(string s)
	{
		//remove /
		s = s.Substring(1, s.Length - 1);

		//By default ending are space except for directories : /cd base_ => basegame/ with properties /cdl base_
		List<Command.Arg> prms = SSceneSingleton<SSceneConsole>.Inst.GetArgsFromString(s);
		_autoCompleteEnding = " ";
		// A trailing space adds an empty argument, so the next argument is completed from an empty
		// prefix.
		if (s.EndsWith(" "))
			prms.Add(new Command.Arg(""));

		//Autocomplete only name of first param
		if (prms.Count <= 1)
		{
			_possibilities = SSceneSingleton<SSceneConsole>.Inst.GetCommandsName();
			return;
		}

		//Other autocompletes are depending on the command and the arguments
		if (prms.Count > 1)
		{
			// An unknown command leaves _possibilities as it was.
			Command cmd = SSceneSingleton<SSceneConsole>.Inst.Commands.Find(c => c.Name == prms[0].argString);
			if (cmd == null)
				return;
			// GetParams may replace the ending, e.g. for directories.
			_possibilities = cmd.GetParams(prms, ref _autoCompleteEnding);
		}
	}
}
