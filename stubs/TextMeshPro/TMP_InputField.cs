// Stand-in for TextMesh Pro's TMP_InputField: what is typed is set through `text` (raising onValueChanged and showing
// in the text component); the field is focused by ActivateInputField or by being selected, and leaving it
// (DeactivateInputField, deselection) raises onEndEdit; a submit while focused raises onSubmit and leaves it.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] protected int m_CharacterLimit;
        [SerializeField] protected string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent(), m_OnSubmit = new SubmitEvent();

        public TMP_Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; Show(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; Show(); } }
        public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Math.Max(0, value); SetText(m_Text, true); } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
        public bool isFocused { get; private set; }

        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }

        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            if (m_Text == value) return;
            m_Text = value;
            Show();
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
        }

        void Show()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }

        protected override void OnEnable() { Show(); }
        protected override void OnDisable() { DeactivateInputField(); }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable()) isFocused = true;
        }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            m_OnEndEdit.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField();
        }
        public virtual void OnSelect(BaseEventData eventData) { ActivateInputField(); }
        public virtual void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!isFocused) { ActivateInputField(); return; }
            m_OnSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }
}
