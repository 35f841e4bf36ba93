/*
 * Shows a toggle's notification while its linked CInfos is in any state other than Read. On
 * destruction it removes its handler from that CInfos's OnStateChange event.
 */
using UnityEngine;
using UnityEngine.UI;

public class CUiToggleInfos : MonoBehaviour
{
    public Toggle toggle;
    public Text title;
    public Image icon;
    public GameObject notification;
    public CInfos infosLinked;

    public void OnInfosStateChange()
    {
        notification.SetActive(infosLinked != null && infosLinked.CurrentState != CInfos.State.Read);
    }

    void OnDestroy()
    {
        if (infosLinked != null)
            infosLinked.OnStateChange -= OnInfosStateChange;
    }
}
