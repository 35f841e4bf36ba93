/*
 * Groups a character portrait, title, message and checkmark for a level dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiLevelDialog : MonoBehaviour
{
	public CUiCharacter character;

	public Text title;

	public Text message;

	public GameObject checkmark;
}
