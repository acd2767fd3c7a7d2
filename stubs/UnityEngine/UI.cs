// Stands in for the game engine's UI: graphics, selectables, toggles and layout, which keep what is
// set and draw nothing.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
        public void SetVerticesDirty() { }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent { }
    }

    public class Toggle : Selectable
    {
        [SerializeField]
        private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value)
                    return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => m_IsOn = value;

        public class ToggleEvent : UnityEvent<bool> { }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing here, so no sizes or positions are recalculated; in Unity it rebuilds the
        /// layout under the given root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
