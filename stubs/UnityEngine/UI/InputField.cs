// Stand-in for UnityEngine.UI.InputField (uGUI): text with validation and onValueChanged, focus through the EventSystem.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        string m_Text = "";

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public Text textComponent { get; set; }

        public int caretPosition { set { } } // nothing here reads the caret

        // As in Unity, a set text goes through onValidateInput char by char when a validator is set.
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (m_Text == value) return;
                if (onValidateInput != null)
                {
                    string t = "";
                    foreach (char ch in value) { char c = onValidateInput(t, t.Length, ch); if (c != 0) t += c; }
                    value = t;
                }
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        // Focus: the field becomes the selected object of the EventSystem.
        public void ActivateInputField()
        {
            if (!IsActive() || !interactable) return;
            EventSystem.current?.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }
    }
}
