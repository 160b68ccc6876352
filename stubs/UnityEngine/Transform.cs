// Stand-in for Unity (UnityEngine): transforms (Transform hierarchy, RectTransform layout rectangle). Unity is not on these machines; see README.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, which refuses to parent a transform under its own child, SetParent in this
    /// stub has no such check, so a cycle can form and the recursive position, rotation, lossyScale
    /// and root getters would then never end.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Transform parentValue;
        internal readonly List<Transform> ChildList = new List<Transform>();
        private Vector3 localPositionValue = Vector3.zero;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set
            {
                SetLocalPosition(value);
            }
        }

        internal virtual Vector3 GetLocalPosition()
        {
            return localPositionValue;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            localPositionValue = value;
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set
            {
                localRotationValue = value;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotationValue * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set
            {
                localScaleValue = value;
            }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotationValue : parentValue.rotation * localRotationValue; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotationValue.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentValue == null ? p : parentValue.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentValue == null ? point : parentValue.InverseTransformPoint(point);
            return DivideScale(Quaternion.Inverse(localRotationValue) * (p - localPosition), localScaleValue);
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = localRotationValue * Vector3.Scale(localScaleValue, vector);
            return parentValue == null ? v : parentValue.TransformVector(v);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = parentValue == null ? vector : parentValue.InverseTransformVector(vector);
            return DivideScale(Quaternion.Inverse(localRotationValue) * v, localScaleValue);
        }

        private static Vector3 DivideScale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return parentValue == null ? this : parentValue.root; }
        }

        public int childCount
        {
            get { return ChildList.Count; }
        }

        public Transform GetChild(int index)
        {
            return ChildList[index];
        }

        public IEnumerator GetEnumerator()
        {
            return ChildList.ToList().GetEnumerator();
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public virtual void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parentValue == parent && ReferenceEquals(parentValue, parent))
            {
                return;
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            SceneManagement.Scene oldScene = gameObject.scene;
            if (!ReferenceEquals(parentValue, null))
            {
                parentValue.ChildList.Remove(this);
            }
            parentValue = parent;
            if (parent != null)
            {
                parent.ChildList.Add(this);
            }
            else
            {
                gameObject.MoveToScene(oldScene);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = DivideScale(worldScale, parentScale);
            }
            OnParentChanged();
            bool nowActive = gameObject.activeInHierarchy;
            if (wasActive != nowActive)
            {
                PlayerLoop.HierarchyActiveChanged(gameObject, nowActive);
            }
        }

        internal virtual void OnParentChanged()
        {
        }

        internal void SetParentSilently(Transform parent)
        {
            parentValue = parent;
        }

        internal void DetachFromParentSilently()
        {
            if (!ReferenceEquals(parentValue, null))
            {
                parentValue.ChildList.Remove(this);
                parentValue = null;
            }
        }

        /// <summary>
        /// A root transform has no sibling order in this stub. GetSiblingIndex always gives 0 for
        /// it and SetSiblingIndex does nothing to it. Unity instead orders root objects within
        /// their scene, so index lookups and reordering among roots behave differently here.
        /// </summary>
        public int GetSiblingIndex()
        {
            return parentValue == null ? 0 : parentValue.ChildList.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentValue == null)
            {
                return;
            }
            List<Transform> list = parentValue.ChildList;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        // The layout component that last placed this rect.
        public Object drivenByObject { get; set; }

        private Rect ParentRect
        {
            get
            {
                RectTransform p = parent as RectTransform;
                return p == null ? new Rect(0f, 0f, 0f, 0f) : p.rect;
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = new Vector2(Mathf.Lerp(anchorMinValue.x, anchorMaxValue.x, pivotValue.x), Mathf.Lerp(anchorMinValue.y, anchorMaxValue.y, pivotValue.y));
                return new Vector2(pr.x + a.x * pr.width, pr.y + a.y * pr.height);
            }
        }

        private Vector2 anchoredPositionValue;
        private float localZ;

        internal override Vector3 GetLocalPosition()
        {
            Vector2 r = AnchorReference;
            return new Vector3(r.x + anchoredPositionValue.x, r.y + anchoredPositionValue.y, localZ);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 r = AnchorReference;
            anchoredPositionValue = new Vector2(value.x - r.x, value.y - r.y);
            localZ = value.z;
        }

        public Vector2 anchoredPosition
        {
            get { return anchoredPositionValue; }
            set
            {
                anchoredPositionValue = value;
            }
        }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPositionValue.x, anchoredPositionValue.y, localZ); }
            set
            {
                anchoredPositionValue = new Vector2(value.x, value.y);
                localZ = value.z;
            }
        }

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { anchorMinValue = value; }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { anchorMaxValue = value; }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { pivotValue = value; }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { sizeDeltaValue = value; }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = sizeDeltaValue.x + (anchorMaxValue.x - anchorMinValue.x) * pr.width;
                float h = sizeDeltaValue.y + (anchorMaxValue.y - anchorMinValue.y) * pr.height;
                return new Rect(-pivotValue.x * w, -pivotValue.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                Vector2 ap = anchoredPosition;
                return new Vector2(ap.x - sizeDeltaValue.x * pivotValue.x, ap.y - sizeDeltaValue.y * pivotValue.y);
            }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta = sizeDeltaValue - offset;
                anchoredPosition += new Vector2(offset.x * (1f - pivotValue.x), offset.y * (1f - pivotValue.y));
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                Vector2 ap = anchoredPosition;
                return new Vector2(ap.x + sizeDeltaValue.x * (1f - pivotValue.x), ap.y + sizeDeltaValue.y * (1f - pivotValue.y));
            }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta = sizeDeltaValue + offset;
                anchoredPosition += new Vector2(offset.x * pivotValue.x, offset.y * pivotValue.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            if (axis == Axis.Horizontal)
            {
                sizeDelta = new Vector2(size - pr.width * (anchorMaxValue.x - anchorMinValue.x), sizeDeltaValue.y);
            }
            else
            {
                sizeDelta = new Vector2(sizeDeltaValue.x, size - pr.height * (anchorMaxValue.y - anchorMinValue.y));
            }
        }

        /// <summary>
        /// This stub writes to indices 0 to 3 without checking the array. A null or shorter array
        /// throws, whereas Unity logs an error and returns without filling the corners.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

    }
}
