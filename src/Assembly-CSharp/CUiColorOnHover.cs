/*
 * Tints an image while it is the topmost element under the mouse, or while an optional toggle is
 * on. Otherwise it restores the color captured at Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CUiColorOnHover : MonoBehaviour
{
	public Color colorOnHover;

	public Image targetGraphic;

	public Toggle toggle;

	private Color colorInitial;

	private void Start()
	{
		colorInitial = targetGraphic.color;
	}

	private void Update()
	{
		if (!GGame.isPlaying)
		{
			return;
		}
		List<RaycastResult> mouseRaycastResults = SSingleton<SScenesManager>.Inst.GetMouseRaycastResults();
		// Only the first raycast hit counts, and a null toggle counts as off.
		if ((mouseRaycastResults.Count > 0 && mouseRaycastResults[0].gameObject == base.gameObject) || (toggle?.isOn ?? false))
		{
			targetGraphic.color = colorOnHover;
		}
		else
		{
			targetGraphic.color = colorInitial;
		}
	}
}
