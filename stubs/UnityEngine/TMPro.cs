// Stands in for the game engine's text package: labels, dropdowns and input fields, which keep
// what is set and draw nothing.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text = "";
        public void SetText(string sourceText) => text = sourceText;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        [SerializeField]
        private int m_Value;
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set
            {
                value = Clamp(value);
                if (m_Value == value)
                    return;
                m_Value = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>
        /// IsExpanded is always false and Hide does nothing here, as no option list is ever opened;
        /// in TextMesh Pro an open dropdown reports true and Hide closes its list.
        /// </summary>
        public bool IsExpanded => false;

        public void SetValueWithoutNotify(int input) => m_Value = Clamp(input);
        public void Hide() { }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
                this.options.Add(new OptionData(option));
        }

        private int Clamp(int v) => Math.Max(0, Math.Min(v, options.Count - 1));

        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }
    }

    public class TMP_InputField : Selectable
    {
        [SerializeField]
        private string m_Text = "";
        public TMP_Text textComponent;
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get => m_Text;
            set
            {
                if (m_Text == value)
                    return;
                m_Text = value;
                if (textComponent)
                    textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public class OnChangeEvent : UnityEvent<string> { }
    }
}
