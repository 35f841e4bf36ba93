/*
 * Rolls the credits text upward while the screen is active, and puts it back at its starting place
 * on each activation. Escape or the close button plays the back sound and closes the screen.
 */
using UnityEngine;

public class SSceneCredits : SSceneSingleton<SSceneCredits>
{
    public bool hideBackground;         // false from the home menu; true to show the credits over the game
    public GameObject background;
    public RectTransform creditsText;
    public float rollSpeed = 40;        // pixels per second

    Vector2 _startPosition;

    protected override void OnInit()
    {
        base.OnInit();
        // The start position is taken once at init, so every later activation restarts the roll
        // from the same point.
        _startPosition = creditsText.anchoredPosition;
    }

    protected override void OnActivate()
    {
        base.OnActivate();
        background.SetActive(!hideBackground);
        creditsText.anchoredPosition = _startPosition;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // Uses unscaled time, so the roll still moves while the game is paused. The Min stops the
        // text once it has risen by its own height: a 2000 px text halts 2000 px above its start.
        float y = Mathf.Min(creditsText.anchoredPosition.y + rollSpeed * Time.unscaledDeltaTime, _startPosition.y + creditsText.rect.height);
        creditsText.anchoredPosition = new Vector2(creditsText.anchoredPosition.x, y);
    }

    public override bool TryCancel(bool isEscape = false)
    {
        if (isEscape)
            OnClose();
        return true;
    }

    public void OnClose()
    {
        GAudio.uiBack.Play();
        Deactivate();
    }
}
