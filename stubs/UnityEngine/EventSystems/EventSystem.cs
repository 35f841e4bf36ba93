// Stand-in for UnityEngine.EventSystems.EventSystem (uGUI): tracks the selected object; no UI raycasting (UI isn't laid out).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        // The last enabled, not destroyed event system.
        public static EventSystem current
        {
            get
            {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[s_Systems.Count - 1] : null;
            }
            set
            {
                s_Systems.Remove(value);
                if (value != null) s_Systems.Add(value);
            }
        }

        GameObject m_Selected;
        public GameObject currentSelectedGameObject => m_Selected;
        public GameObject firstSelectedGameObject { get; set; }
        public bool sendNavigationEvents { get; set; } = true;

        protected override void Awake() { base.Awake(); current = this; }
        protected override void OnEnable() { base.OnEnable(); current = this; }
        protected override void OnDisable() { s_Systems.Remove(this); base.OnDisable(); }

        /// <summary>
        /// Only stores the object; Unity also sends a deselect event to the previously selected
        /// object and a select event to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => m_Selected = selected;

        public bool IsPointerOverGameObject() => false;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }
}
