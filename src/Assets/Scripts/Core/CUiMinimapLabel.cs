/*
 * One minimap landmark label: a dot at a projected point, plus text that can sit in any of 8
 * directions around it. The overlay sets direction after direction through SetRandomDir and
 * SetDir, which only recompute the hit rects. It records the winner with SaveDirAsBest and applies
 * it with LoadBestDir, which also moves the text. Show refreshes content each frame and flags a
 * re-layout only when the text, coords or font size change.
 */
using UnityEngine;
using UnityEngine.UI;


public class CUiMinimapLabel : MonoBehaviour
{
	public const int nbDirs = 8;
	private readonly Vector2 pointSize = Vector2.one * 20;
	private const int highlightSizeAdded = 1;
	/// <summary>
	/// Unit offsets for the 8 directions, counter-clockwise from the right, scaled below by half
	/// the text size.
	/// </summary>
	private readonly Vector2[] offsetPerDir = {
		new Vector2(1, 0),
		new Vector2(1, 1),
		new Vector2(0, 1),
		new Vector2(-1, 1),
		new Vector2(-1, 0),
		new Vector2(-1, -1),
		new Vector2(0, -1),
		new Vector2(1, -1),
	};
	/// <summary>
	/// Extra pixel nudges for each direction, added after scaling.
	/// </summary>
	private readonly Vector2[] offsetsInPixelPerDir = {
		new Vector2(6, 3f),
		new Vector2(5, -1f),
		new Vector2(0, 3f),
		new Vector2(-5, -1f),
		new Vector2(-6, 3f),
		new Vector2(-5, 5f),
		new Vector2(0, 0f),
		new Vector2(5, 5f),
	};
	[SerializeField]
	private Text uiText = null;
	[SerializeField]
	private Image uiPoint = null;

	private int2 coords;
	private static TextGenerator textGenerator = new TextGenerator();

	private Vector2 pointPos;
	private Vector2 textSize;
	private int fontSize;
	private controlValue<int> controlChange;
	
	private int textDir;
	private int textDir_best;

	private Rect rectGlobal;
	private Rect rectText;
	private Rect rectPoint;

	public Rect RectGlobal => rectGlobal;
	public Rect RectText => rectText;
	public Rect RectPoint => rectPoint;
	public int TextDir => textDir;
	public int2 Coords => coords;
	public Vector2 PointPos => pointPos;
	public string Text => uiText.text;


	public void Show(Vector2 pointPos, int2 coords_, string text_, int fontSize_, Color color, ref bool needDisperseLabels)
	{
		transform.localPosition = this.pointPos = pointPos;
		coords = coords_;

		uiText.color = color;
		fontSize = fontSize_;
		uiText.fontSize = fontSize_;
		uiPoint.rectTransform.localScale = Vector3.one;
		
		// The change key is the sum of the hashes of the text and coords plus the font size.
		// Re-measuring and re-layout happen only when controlChange reports a new key.
		if (controlChange.IsChanged((text_ != null ? text_.GetHashCode() : 0) + coords_.GetHashCode() + fontSize_))
		{
			needDisperseLabels = true;

			uiText.text = text_;
			var settings = uiText.GetGenerationSettings(uiText.rectTransform.rect.size);
			textSize = new Vector2(textGenerator.GetPreferredWidth(text_, settings), textGenerator.GetPreferredHeight(text_, settings));
		}
			
		RecomputeRects(true);

		gameObject.SetActive(true);
	}

	public void SetHighlighted()
	{
		// The highlight enlarges the font by one and the dot by 1.5×, then moves the label to the
		// last sibling so it draws on top. The next Show restores the sizes.
		uiText.fontSize = fontSize + highlightSizeAdded;
		uiPoint.rectTransform.localScale = new Vector3(1.5f, 1.5f, 1);
		transform.SetSiblingIndex(transform.parent.childCount - 1);
    }

	public void SaveDirAsBest()
	{
		textDir_best = textDir;
	}

	public void SetRandomDir()
	{
		textDir = Random.Range(0, nbDirs);
		RecomputeRects(false);
	}

	public void SetDir(int dir)
	{
		this.textDir = dir;
		RecomputeRects(false);
	}

	public void LoadBestDir()
	{
		this.textDir = textDir_best;
		RecomputeRects(true);
	}

	private void RecomputeRects(bool setTextPosition)
	{
		// Without a canvas the rects keep their previous values.
		if (uiText.canvas == null) return;

		// The text centre offset: for direction 0, half the text width divided by the canvas
		// scale, plus 6 px right and 3 px up.
		var dir = offsetPerDir[textDir] * .5f * textSize / uiText.canvas.scaleFactor + offsetsInPixelPerDir[textDir];
		
		rectText = new Rect(pointPos + dir - textSize / 2, textSize);
		rectPoint = new Rect(pointPos - pointSize / 2, pointSize);
		// The union of the text and dot rects, which the overlay uses as a quick overlap test
		// before finer checks.
		rectGlobal = Rect.MinMaxRect(
			Mathf.Min(rectPoint.xMin, rectText.xMin), Mathf.Min(rectPoint.yMin, rectText.yMin),
			Mathf.Max(rectPoint.xMax, rectText.xMax), Mathf.Max(rectPoint.yMax, rectText.yMax)
		);
		
		if (setTextPosition)
		{
			uiText.transform.localPosition = dir;
		}
	}
}
