// Stand-in for UnityEngine.EventSystems.UIBehaviour (uGUI): base of UI components, lifecycle hooks as overridable virtuals.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void OnDisable() { }
        // protected internal so the stand-in's RectTransform/Player can signal a size change; game overrides stay `protected override`.
        protected internal virtual void OnRectTransformDimensionsChange() { }
        public virtual bool IsActive() => enabled && gameObject.activeInHierarchy;
    }
}
