// Stand-in for the Unity engine's UI (headless): canvases, selectables and the event system's click, driven by
// UnityEngine.Headless.Ui.Press.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public sealed partial class Canvas : Behaviour { }

    public sealed partial class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;
        public float alpha { get => m_Alpha; set => m_Alpha = value < 0f ? 0f : value > 1f ? 1f : value; }
        /// <summary>
        /// In this stub interactable and blocksRaycasts have no setter, so code cannot turn them
        /// off, unlike Unity, where both can be set.
        /// </summary>
        public bool interactable => m_Interactable;
        public bool blocksRaycasts => m_BlocksRaycasts;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public partial class CanvasScaler : UIBehaviour
    {
        [SerializeField] private float m_MatchWidthOrHeight;
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }
    }

    public partial class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }

        /// <summary>Own flag and every enabled CanvasGroup above (interactable, blocksRaycasts).</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                // A group with blocksRaycasts off also blocks interaction here, and the walk never
                // stops early. Unity's Selectable checks only interactable on each group and stops
                // climbing at a group that ignores parent groups.
                if (g != null && g.enabled && (!g.interactable || !g.blocksRaycasts)) return false;
            }
            return true;
        }
    }

    public partial class Button : Selectable
    {
        [Serializable] public partial class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;
    }

    public partial class Slider : Selectable
    {
        [Serializable] public partial class SliderEvent : UnityEvent<float> { }
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        /// <summary>
        /// minValue is fixed at 0 with no setter, so values clamp to the range 0..maxValue: with
        /// maxValue 10, setting -3 stores 0 and setting 12 stores 10. Unity's Slider lets minValue
        /// be set.
        /// </summary>
        public float minValue => 0f;
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get => m_Value; set => Set(value); }
        public SliderEvent onValueChanged => m_OnValueChanged;

        void Set(float input)
        {
            float v = input < 0f ? 0f : input > m_MaxValue ? m_MaxValue : input;
            if (v == m_Value) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }

    public partial class InputField : Selectable
    {
        [SerializeField] private string m_Text = "";
        public string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}

namespace UnityEngine.Headless
{
    /// <summary>The event system's part: a click on a button, by its object's name.</summary>
    public static class Ui
    {
        /// <summary>Presses the first active, enabled, interactable Button on an object named <paramref name="objectName"/>.</summary>
        public static bool Press(string objectName)
        {
            foreach (var b in Object.FindObjectsOfType<Button>())
                if (b.gameObject.name == objectName && PressButton(b)) return true;
            return false;
        }

        public static bool PressButton(Button button)
        {
            if (button == null || !button.IsActive() || !button.IsInteractable()) return false;
            button.onClick.Invoke();
            return true;
        }
    }
}
