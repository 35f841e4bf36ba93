/*
 * Every frame, in edit mode too, copies the assigned sprite into the image and sets the image's
 * height so its width-to-height ratio matches the sprite's.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CUIHelpImage : MonoBehaviour
{
	public Sprite sprite;

	public Image componentImage;

	public RectTransform tr;

	public void Update()
	{
		if (sprite != null && componentImage != null && componentImage.sprite != sprite)
		{
			componentImage.sprite = sprite;
		}
		if (componentImage != null && sprite != null)
		{
			componentImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, componentImage.rectTransform.rect.width * sprite.rect.height / sprite.rect.width);
		}
	}
}
