// Stand-in for Unity's UI (UnityEngine.UI, with CanvasGroup and TextAnchor): graphics keep their
// state, buttons and sliders fire their events, a scroll view moves its content, layout groups
// keep their alignment. Nothing is drawn; the player reads the state and presses. Not Unity's
// code; written from the game's calls.
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class CanvasGroup : Behaviour
    {
        float m_alpha = 1f;
        public float alpha { get => m_alpha; set => m_alpha = Mathf.Clamp01(value); }
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        float m_fillAmount = 1f;
        public float fillAmount { get => m_fillAmount; set => m_fillAmount = Mathf.Clamp01(value); }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        // Its own flag and every enabled CanvasGroup above it.
        public bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // The stand-in's own tap: runs onClick if the button is active, enabled and interactable.
        // As Unity's event system does, an exception from a listener is logged, not thrown.
        public bool Press()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return false;
            try { onClick.Invoke(); }
            catch (Exception e)
            {
                string line = e.GetType().Name + " in " + name + " onClick: " + e.Message;
                Engine.Errors.Add(line + "\n" + e.StackTrace);
                Debug.LogError(line);
            }
            return true;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        public float minValue = 0f;
        public float maxValue = 1f;
        float m_value;
        public SliderEvent onValueChanged = new SliderEvent();

        // Clamped to minValue..maxValue; a change fires onValueChanged.
        public float value
        {
            get => m_value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_value) return;
                m_value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void SetValueWithoutNotify(float input) => m_value = Mathf.Clamp(input, minValue, maxValue);
    }

    // Normalized positions run 0..1, (0, 1) being the top left. Setting one moves the content by
    // the change times the part of the content wider or taller than this view, and fires
    // onValueChanged with the new normalized position.
    public class ScrollRect : MonoBehaviour
    {
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public Vector2 velocity;
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        Vector2 m_normalized = new Vector2(0f, 1f);

        public Vector2 normalizedPosition
        {
            get => m_normalized;
            set
            {
                if (float.IsNaN(value.x) || float.IsNaN(value.y) || value == m_normalized) return;
                Vector2 view = transform is RectTransform rt ? rt.sizeDelta : Vector2.zero;
                if (content != null)
                {
                    float rangeX = Mathf.Max(0f, content.sizeDelta.x - view.x), rangeY = Mathf.Max(0f, content.sizeDelta.y - view.y);
                    Vector3 p = content.localPosition;
                    content.localPosition = new Vector3(p.x - (value.x - m_normalized.x) * rangeX, p.y - (value.y - m_normalized.y) * rangeY, p.z);
                }
                m_normalized = value;
                onValueChanged.Invoke(value);
            }
        }
        public float verticalNormalizedPosition { get => m_normalized.y; set => normalizedPosition = new Vector2(m_normalized.x, value); }
    }

    // Keeps the alignment the scripts set; nothing is laid out (the map tiles and goals under the
    // groups are plain Transforms).
    public abstract class LayoutGroup : MonoBehaviour
    {
        public TextAnchor childAlignment;
    }

    public class VerticalLayoutGroup : LayoutGroup { }

    public class GridLayoutGroup : LayoutGroup { }
}
