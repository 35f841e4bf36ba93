// Stand-in for UnityEngine.UI.InputField (uGUI): text with validation and onValueChanged, caret, focus through the EventSystem.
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
        int m_CaretPosition;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }
        public Text textComponent { get; set; }

        public int caretPosition { get => m_CaretPosition; set => m_CaretPosition = Math.Clamp(value, 0, m_Text.Length); }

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
                m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length);
                onValueChanged.Invoke(m_Text);
            }
        }

        // Focus: the field becomes the selected object of the EventSystem, caret at the end.
        public void ActivateInputField()
        {
            if (!IsActive() || !interactable) return;
            EventSystem.current?.SetSelectedGameObject(gameObject);
            m_CaretPosition = m_Text.Length;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }

        // What typing does (for the Player's `type`): each char is validated and inserted at the caret, then onValueChanged.
        public void Append(string input)
        {
            string t = m_Text;
            int caret = m_CaretPosition;
            foreach (char ch in input)
            {
                char c = onValidateInput != null ? onValidateInput(t, caret, ch) : ch;
                if (c == 0) continue;
                t = t.Insert(caret++, c.ToString());
            }
            if (t == m_Text) return;
            m_Text = t;
            m_CaretPosition = caret;
            onValueChanged.Invoke(m_Text);
        }
    }
}
