/*
 * Holds a dialog's image, the image's parent object and its text.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiDialog : MonoBehaviour
{
	public Image image;

	public GameObject imageParent;

	public Text text;
}
