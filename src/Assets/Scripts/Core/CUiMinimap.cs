/*
 * Base UI graphic for the minimap. It maps sphere angles to positions inside its rect, and back,
 * using a shared projection. The forward projection is linear in longitude and a sine curve in
 * latitude. The subclasses fill the mesh and call these helpers.
 */
using UnityEngine;
using UnityEngine.UI;


public class CUiMinimap : MaskableGraphic
{
	protected float _verticePosScale;


	public Vector2 GetMouseLocalPos(bool reverseY = false)
	{
		if (canvas == null) return Vector2.zero;

		RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTransform, Input.mousePosition, canvas.worldCamera, out var pos);

		if (reverseY)
		{
			// Flips y against the rect's sizeDelta height, so y is measured from the opposite
			// edge.
			pos.y = rectTransform.sizeDelta.y - pos.y;
		}

		return pos;
	}

	public Vector2 GetMouseWorldAngles()
	{
		var pos = GetMouseLocalPos();
		
		// Outside the rect this returns zero, and so does the point at the rect's local origin.
		if (!rectTransform.rect.Contains(pos)) return Vector2.zero;

		return ProjectInverse(pos);
	}

	public Vector2 ProjectToMinimapPos(Vector3 pos)
	{
		return ProjectToMinimapPos(new angles(pos));
	}

	public Vector2 ProjectToMinimapPos(int2 coords)
	{
		return ProjectToMinimapPos(new angles(GHexes.Pos(coords)));
	}

	public Vector2 ProjectToMinimapPos(angles a)
	{
		// Longitude is alpha wrapped into [0, 2π) and shifted to [-π, π). Latitude is beta minus
		// π/2.
		return ProjectToMinimapPos(SMisc.Mod(a.alpha, Mathf.PI * 2) - Mathf.PI, a.beta - Mathf.PI / 2);
	}

	private const float polesDistorsion = .8f;

	protected Vector2 ProjectToMinimapPos(float longitude_rad, float latitude_rad)
	{
		float x = longitude_rad / Mathf.PI;
		// The latitude is scaled by 0.8 before the sine, so at the pole (π/2) the argument is 0.4π
		// and y is exactly 1. Both axes map [-1, 1] onto the full rect.
		float y = Mathf.Sin(latitude_rad * polesDistorsion) / Mathf.Sin(Mathf.PI * .4f);

		return new Vector2((.5f + x * .5f) * rectTransform.rect.width, (.5f + y * .5f) * rectTransform.rect.height);
	}

	protected Vector2 ProjectInverse(Vector2 uiPos)
	{
		var normalized = new Vector2(-1f + 2f * uiPos.x / rectTransform.rect.width, -1f + 2f * uiPos.y / rectTransform.rect.height);

		float x = normalized.x * Mathf.PI;
		// The exact inverse of the latitude mapping. Inputs outside the rect push the Asin
		// argument beyond [-1, 1].
		float y = Mathf.Asin(normalized.y * Mathf.Sin(Mathf.PI * .4f)) / polesDistorsion;

		return new Vector2(x, y);
	}

	protected override void OnRectTransformDimensionsChange()
	{
		base.OnRectTransformDimensionsChange();
		SetVerticesDirty();
		SetMaterialDirty();
	}
}
