using UnityEngine;
using UnityEngine.UI;

// Audio of a UI scene (every SScene carries one): each button of the scene clicks with GAudio.uiClick.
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
