/*
 * Shows one console message with a colour and toggles a highlight object. historyIndex starts at
 * -1 and is hidden in the Inspector.
 */
using UnityEngine;
using UnityEngine.UI;


public class CUiMessageConsole : MonoBehaviour
{
	public GameObject selected;
	public Text text;

	[HideInInspector]
	public int historyIndex = -1;


	public void SetText(string s, Color color)
	{
		text.text = s;
		text.color = color;
	}

	public void ToggleConsole(bool isOpen)
	{
		selected.SetActive(false);
	}

	public void Highlight(bool toggle)
	{
		selected.SetActive(toggle);
	}
}
