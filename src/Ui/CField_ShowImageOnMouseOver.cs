/*
 * Shows a set of images while the scene manager reports the pointer over this object, or while the
 * input field holds the EventSystem selection, and hides them otherwise.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CField_ShowImageOnMouseOver : MonoBehaviour
{
	public InputField field;
	public Image[] imagesToShow;
	controlValue<bool> _isMouseOver;

	public void Awake()
	{
		// Images start hidden, and Update only toggles them when _isMouseOver.IsChanged returns
		// true.
		RefreshImagesToShow(false);
	}

	public void Update()
	{
		bool selected = (SSingleton<SScenesManager>.Inst != null && SSingleton<SScenesManager>.Inst.IsMouseOver(this.gameObject)) || EventSystem.current.currentSelectedGameObject == field.gameObject;
		if (_isMouseOver.IsChanged(selected))
		{
			RefreshImagesToShow(selected);
		}
	}

	void RefreshImagesToShow(bool show)
	{
		for (int i = 0; i < imagesToShow.Length; i++)
		{
			imagesToShow[i].enabled = show;
		}
	}
}
