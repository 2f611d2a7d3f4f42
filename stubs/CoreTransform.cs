// Stand-in for Unity's Transform and RectTransform: the hierarchy in sibling order, positions,
// scales and a z rotation. Not Unity's code: written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        Vector3 m_localPosition;
        Vector3 m_localScale = new Vector3(1f, 1f, 1f);
        float m_localAngle;

        internal void CopyFrom(Transform t)
        {
            m_go = t.m_go;
            m_parent = t.m_parent;
            if (m_parent != null) m_parent.children[m_parent.children.IndexOf(t)] = this;
            children.AddRange(t.children);
            foreach (var c in children) c.m_parent = this;
            m_localPosition = t.m_localPosition; m_localScale = t.m_localScale; m_localAngle = t.m_localAngle;
        }

        public Transform parent { get => m_parent; set => SetParent(value); }
        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            var list = m_parent.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }
        public Transform Find(string n)
        {
            // Only direct children are searched, by whole name. Unity's Transform.Find also reads
            // "a/b" as a path to deeper descendants, but this stub treats it as one name.
            foreach (var c in children) if (c.name == n) return c;
            return null;
        }
        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.m_parent) if (t == p) return true;
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p != null && p.IsChildOf(this)) throw new InvalidOperationException("parenting a transform under itself");
            Vector3 pos = position, scale = lossyScale;
            float angle = WorldAngle;
            m_parent?.children.Remove(this);
            m_parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                WorldAngle = angle;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                m_localScale = new Vector3(Div(scale.x, ps.x, m_localScale.x), Div(scale.y, ps.y, m_localScale.y), Div(scale.z, ps.z, m_localScale.z));
            }
            Engine.Refresh(m_go);
        }
        static float Div(float a, float b, float keep) => b == 0f ? keep : a / b;

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 lossyScale
        {
            get
            {
                if (m_parent == null) return m_localScale;
                Vector3 p = m_parent.lossyScale;
                return new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
            }
        }
        public Vector3 position
        {
            get
            {
                if (m_parent == null) return m_localPosition;
                Vector3 p = m_parent.position, s = m_parent.lossyScale;
                // This ignores the parent's rotation, unlike Unity. For a parent at (1,0,0) with
                // scale 2 and a 90-degree z angle, a local (1,0,0) gives (3,0,0) here, but (1,2,0)
                // in Unity.
                return new Vector3(p.x + s.x * m_localPosition.x, p.y + s.y * m_localPosition.y, p.z + s.z * m_localPosition.z);
            }
            set
            {
                if (m_parent == null) { m_localPosition = value; return; }
                Vector3 p = m_parent.position, s = m_parent.lossyScale;
                m_localPosition = new Vector3(Div(value.x - p.x, s.x, 0f), Div(value.y - p.y, s.y, 0f), Div(value.z - p.z, s.z, 0f));
            }
        }

        float WorldAngle
        {
            get => m_parent == null ? m_localAngle : m_parent.WorldAngle + m_localAngle;
            set => m_localAngle = value - (m_parent == null ? 0f : m_parent.WorldAngle);
        }
        public Quaternion rotation { get => Quaternion.Euler(0f, 0f, WorldAngle); set => WorldAngle = value.eulerAngles.z; }
        public Quaternion localRotation { get => Quaternion.Euler(0f, 0f, m_localAngle); set => m_localAngle = value.eulerAngles.z; }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => WorldAngle = value.z; }
        /// <summary>
        /// The x and y arguments are ignored and only the z angle changes, whereas Unity's Rotate
        /// turns about all three axes.
        /// </summary>
        public void Rotate(float x, float y, float z) => m_localAngle += z;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}
