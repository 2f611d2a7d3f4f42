// Stand-in for Unity's UI (UnityEngine.UI, with CanvasGroup and TextAnchor): graphics keep their
// state, buttons and sliders fire their events, a scroll view moves its content, layout groups
// place their children. Nothing is drawn; the player reads the state and presses. Not Unity's
// code; written from the game's calls.
using System;
using System.Collections.Generic;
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

    // Places the active RectTransform children inside this one's rect, aligned by childAlignment,
    // whenever the children, their sizes or the settings change (as Unity rebuilds a dirty layout).
    public abstract class LayoutGroup : MonoBehaviour
    {
        public TextAnchor childAlignment;
        [NonSerialized] int laidOut;

        internal override void EngineAnimationStep(float dt)
        {
            var own = transform as RectTransform;
            var children = new List<RectTransform>();
            var hash = new HashCode();
            hash.Add(childAlignment);
            hash.Add(own == null ? Vector2.zero : own.sizeDelta);
            Settings(ref hash);
            foreach (Transform child in transform)
                if (child.gameObject.activeSelf && child is RectTransform rt)
                {
                    children.Add(rt);
                    hash.Add(rt.id);
                    hash.Add(rt.sizeDelta);
                }
            int h = hash.ToHashCode();
            if (h == laidOut) return;
            laidOut = h;
            Vector2 size = own == null ? Vector2.zero : own.sizeDelta, pivot = own == null ? new Vector2(0.5f, 0.5f) : own.pivot;
            Arrange(children, -size.x * pivot.x, size.y * (1f - pivot.y), size);
        }

        internal virtual void Settings(ref HashCode hash) { }
        internal abstract void Arrange(List<RectTransform> children, float left, float top, Vector2 size);

        // 0 for left/upper, 0.5 for centre/middle, 1 for right/lower.
        internal float AlignX => (int)childAlignment % 3 * 0.5f;
        internal float AlignY => (int)childAlignment / 3 * 0.5f;

        internal static void Place(RectTransform child, float cellLeft, float cellTop)
        {
            Vector2 s = child.sizeDelta;
            child.localPosition = new Vector3(cellLeft + s.x * child.pivot.x, cellTop - s.y * (1f - child.pivot.y), child.localPosition.z);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing;
        internal override void Settings(ref HashCode hash) => hash.Add(spacing);

        internal void Line(List<RectTransform> children, float left, float top, Vector2 size, bool vertical)
        {
            float total = spacing * Math.Max(0, children.Count - 1);
            foreach (var c in children) total += vertical ? c.sizeDelta.y : c.sizeDelta.x;
            float cursor = vertical ? top - (size.y - total) * AlignY : left + (size.x - total) * AlignX;
            foreach (var c in children)
            {
                Vector2 s = c.sizeDelta;
                if (vertical)
                {
                    Place(c, left + (size.x - s.x) * AlignX, cursor);
                    cursor -= s.y + spacing;
                }
                else
                {
                    Place(c, cursor, top - (size.y - s.y) * AlignY);
                    cursor += s.x + spacing;
                }
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange(List<RectTransform> children, float left, float top, Vector2 size) => Line(children, left, top, size, true);
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange(List<RectTransform> children, float left, float top, Vector2 size) => Line(children, left, top, size, false);
    }

    // Cells of cellSize in rows from the top left; each child is sized to its cell.
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }

        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public Constraint constraint;
        public int constraintCount = 2;

        internal override void Settings(ref HashCode hash)
        {
            hash.Add(cellSize);
            hash.Add(spacing);
            hash.Add(constraint);
            hash.Add(constraintCount);
        }

        internal override void Arrange(List<RectTransform> children, float left, float top, Vector2 size)
        {
            int n = children.Count;
            if (n == 0) return;
            int count = Math.Max(1, constraintCount), cols;
            if (constraint == Constraint.FixedColumnCount) cols = count;
            else if (constraint == Constraint.FixedRowCount) cols = (n + count - 1) / count;
            else cols = Math.Max(1, (int)Math.Floor((size.x + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            cols = Math.Min(cols, n);
            int rows = (n + cols - 1) / cols;
            float width = cols * cellSize.x + (cols - 1) * spacing.x, height = rows * cellSize.y + (rows - 1) * spacing.y;
            float startLeft = left + (size.x - width) * AlignX, startTop = top - (size.y - height) * AlignY;
            for (int i = 0; i < n; i++)
            {
                children[i].sizeDelta = cellSize;
                Place(children[i], startLeft + i % cols * (cellSize.x + spacing.x), startTop - i / cols * (cellSize.y + spacing.y));
            }
        }
    }
}
