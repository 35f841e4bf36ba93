/*
 * Widget references for one stat line: icon, name, consumption, production.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiStatLine : MonoBehaviour
{
    public GameObject separator;
    public Image icon;
    public Text iconName;
    public Text consumption;
    public Text production;
}
