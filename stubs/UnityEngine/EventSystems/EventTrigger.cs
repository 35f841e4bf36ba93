// Stand-in for UnityEngine.EventSystems.EventTrigger (uGUI): overridable pointer callbacks (no inspector-wired entries).
namespace UnityEngine.EventSystems
{
    public class EventTrigger : MonoBehaviour, IPointerClickHandler, IEndDragHandler
    {
        public virtual void OnPointerClick(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
