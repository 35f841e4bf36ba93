/*
 * Hooks every child Button, inactive ones too, to play the UI click sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class CAudio : MonoBehaviour
{
    void Start()
    {
        foreach (Button button in GetComponentsInChildren<Button>(true))
            button.onClick.AddListener(OnClick);
    }

    void OnClick()
    {
        GAudio.uiClick?.Play();
    }
}
