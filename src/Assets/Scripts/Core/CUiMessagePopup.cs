/*
 * A transient message popup that fades out and destroys itself, so that only the three newest
 * popups under one parent stay visible.
 */
using UnityEngine;
using UnityEngine.UI;


public class CUiMessagePopup : MonoBehaviour
{
	public float durationBeforeFade = 5;
	public float fadeDuration = 1;
	public CanvasGroup group;
	public Text text;

	private float _fadeTimer = 0;


	public void SetText(string s, Color color)
	{
		text.text = s;
		text.color = color;
	}
	
	// Start is called before the first frame update
	void Start()
	{
		// childCount minus the sibling index counts this popup and the siblings after it. With 5
		// children, index 1 gives 4, so it is destroyed at once. Indices 2 to 4 survive.
		if (transform.parent.childCount - transform.GetSiblingIndex() > 3)
		{
			Destroy(gameObject);
		}
	}
	
	// Update is called once per frame
	void Update()
	{
		_fadeTimer += Time.deltaTime;

		// Alpha stays 1 until durationBeforeFade, then falls linearly to 0. With the defaults it
		// is 0.5 at 5.5 s and the popup is destroyed at 6 s.
		group.alpha = Mathf.Clamp01(1f - (_fadeTimer - durationBeforeFade) / fadeDuration);

		if (_fadeTimer >= durationBeforeFade + fadeDuration || transform.parent.childCount - transform.GetSiblingIndex() > 3)
		{
			Destroy(gameObject);
		}
	}
}
