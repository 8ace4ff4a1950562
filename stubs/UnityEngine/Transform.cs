// Stand-in for UnityEngine.Transform and RectTransform (no Unity on this machine): a real parent/child
// hierarchy with local and world position, rotation and scale. UI rects follow Unity's anchor formulas;
// world units of a UI object are screen pixels (the host places each canvas over the screen).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [SerializeField] internal Vector3 m_LocalPosition;
        [SerializeField] internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal void CopyTo(Transform other)
        {
            other.m_gameObject = m_gameObject;
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
            other.m_parent = m_parent;
            other.m_children.AddRange(m_children);
            foreach (Transform child in m_children)
            {
                child.m_parent = other;
            }
            if (m_parent != null)
            {
                m_parent.m_children[m_parent.m_children.IndexOf(this)] = other;
            }
        }

        public virtual Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }

        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_LocalRotation : m_parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return m_parent == null ? m_LocalScale : Vector3.Scale(m_parent.lossyScale, m_LocalScale); } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = m_parent == null ? point : m_parent.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(m_LocalRotation) * (inParent - localPosition);
            return new Vector3(Divide(unrotated.x, m_LocalScale.x), Divide(unrotated.y, m_LocalScale.y), Divide(unrotated.z, m_LocalScale.z));
        }

        private static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }

        public Transform root { get { return m_parent == null ? this : m_parent.root; } }

        public int childCount { get { return m_children.Count; } }

        /// <summary>
        /// An index out of range throws ArgumentOutOfRangeException from the list here; Unity
        /// throws a UnityException instead.
        /// </summary>
        public Transform GetChild(int index) { return m_children[index]; }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == m_parent)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            List<GameObject> subtree = Engine.Subtree(m_gameObject);
            var before = subtree.Select(g => g.activeInHierarchy).ToList();
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            if (newParent != null)
            {
                newParent.m_children.Add(this);
                m_gameObject.MoveToScene(newParent.gameObject.m_scene);
            }
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            Engine.OnActiveChanged(subtree, before);
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                current = current.m_children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is here; in Unity this also reorders the root
            // objects of its scene.
            if (m_parent == null)
            {
                return;
            }
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
        }

        /// <summary>
        /// Walks a copy of the child list taken at the call, so children added, removed or
        /// reparented inside the loop never change what is visited; Unity's enumerator reads
        /// children by index from the live list.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_children.ToList().GetEnumerator(); }
    }

    /// <summary>A UI transform: anchors, pivot and size as in Unity; anchoredPosition is kept in localPosition.</summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return m_AnchorMin; } set { Vector2 p = anchoredPosition; m_AnchorMin = value; anchoredPosition = p; } }

        public Vector2 anchorMax { get { return m_AnchorMax; } set { Vector2 p = anchoredPosition; m_AnchorMax = value; anchoredPosition = p; } }

        /// <summary>
        /// Unlike the anchor and size setters, this keeps localPosition rather than
        /// anchoredPosition, so with stretched anchors anchoredPosition shifts; Unity keeps
        /// anchoredPosition when the pivot is set.
        /// </summary>
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

        public Vector2 sizeDelta { get { return m_SizeDelta; } set { Vector2 p = anchoredPosition; m_SizeDelta = value; anchoredPosition = p; } }

        /// <summary>The point in the parent's space that the anchors and pivot put this rect's origin at.</summary>
        private Vector2 AnchorReference()
        {
            if (!(m_parent is RectTransform parentRect))
            {
                return Vector2.zero;
            }
            Rect r = parentRect.rect;
            Vector2 anchor = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            return new Vector2(r.x + r.width * anchor.x, r.y + r.height * anchor.y);
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 reference = AnchorReference(); return new Vector2(m_LocalPosition.x - reference.x, m_LocalPosition.y - reference.y); }
            set { Vector2 reference = AnchorReference(); m_LocalPosition = new Vector3(value.x + reference.x, value.y + reference.y, m_LocalPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, m_Pivot);
            }
        }

        /// <summary>The rect in local space: its size is the parent's size between the anchors plus sizeDelta.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = m_SizeDelta;
                if (m_parent is RectTransform parentRect && m_AnchorMin != m_AnchorMax)
                {
                    Rect r = parentRect.rect;
                    size += Vector2.Scale(new Vector2(r.width, r.height), m_AnchorMax - m_AnchorMin);
                }
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public sealed class RectTransformUtility
    {
        /// <summary>Screen pixels are world units for UI here, so the local point is the inverse transform.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // cam is not used and the answer is always true; Unity projects the point through the
            // camera onto the rect's plane and returns false when that ray misses it.
            localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local);
            return rect.rect.Contains(local);
        }
    }
}
