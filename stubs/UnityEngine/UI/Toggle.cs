// Stand-in for UnityEngine.UI.Toggle / ToggleGroup (uGUI): isOn raises onValueChanged; turning one toggle of a group on turns the others off.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();

        bool m_IsOn;
        ToggleGroup m_Group;

        public bool isOn { get => m_IsOn; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        public ToggleGroup group { get => m_Group; set => SetToggleGroup(value); }

        // The toggles a group holds are the enabled ones pointing at it (a static list: never copied by Instantiate).
        internal static readonly List<Toggle> s_Enabled = new List<Toggle>();

        protected override void OnEnable()
        {
            base.OnEnable();
            s_Enabled.Add(this);
            if (m_Group != null && m_IsOn) m_Group.NotifyToggleOn(this);
        }

        protected override void OnDisable() { s_Enabled.Remove(this); base.OnDisable(); }

        void SetToggleGroup(ToggleGroup newGroup)
        {
            m_Group = newGroup;
            if (newGroup != null && m_IsOn && IsActive()) newGroup.NotifyToggleOn(this);
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.IsActive() && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }
    }

    /// <summary>
    /// Unlike Unity's ToggleGroup, nothing here switches a toggle on when allowSwitchOff is false
    /// and none is on.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        List<Toggle> Toggles() => Toggle.s_Enabled.FindAll(t => t.group == this);

        /// <summary>
        /// Unlike Unity, no ArgumentException is thrown for a toggle that is not in this group.
        /// </summary>
        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in Toggles())
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() => Toggles().Exists(t => t.isOn);

        public Toggle GetFirstActiveToggle() => Toggles().Find(t => t.isOn);
    }
}
