using UnityEngine;
using UnityEngine.UI;

// Button of the infos list (SSceneHud_Infos): title, icon, and a notification while its infos is not read.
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
