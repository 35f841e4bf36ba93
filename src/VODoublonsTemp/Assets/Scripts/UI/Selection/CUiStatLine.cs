using UnityEngine;
using UnityEngine.UI;

// One line of the production stats panel (UISelection): item icon and name, consumption, production.
public class CUiStatLine : MonoBehaviour
{
    public GameObject separator;
    public Image icon;
    public Text iconName;
    public Text consumption;
    public Text production;
}
