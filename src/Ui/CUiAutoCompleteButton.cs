/*
 * One autocomplete entry: its label, its click target and the text appended when it is confirmed.
 */
using UnityEngine.UI;
using UnityEngine;

public class CUiAutoCompleteButton : MonoBehaviour
{
	public Text text;
	public Button button;
	public string completion;
}
