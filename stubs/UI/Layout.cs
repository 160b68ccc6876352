// Stand-in for Unity uGUI (UnityEngine.UI): the auto-layout components. They keep their settings and run the layout callbacks (the game's own layout groups do their work there); sizes come from the layout elements' values, nothing is measured from drawn content; see README.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    public interface ILayoutSelfController : ILayoutController
    {
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public static class LayoutUtility
    {
        public static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetLayoutProperty(rect, e => e.minWidth, 0f) : GetLayoutProperty(rect, e => e.minHeight, 0f);
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            float preferred = axis == 0 ? GetLayoutProperty(rect, e => e.preferredWidth, 0f) : GetLayoutProperty(rect, e => e.preferredHeight, 0f);
            return Mathf.Max(GetMinSize(rect, axis), preferred);
        }

        public static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetLayoutProperty(rect, e => e.flexibleWidth, 0f) : GetLayoutProperty(rect, e => e.flexibleHeight, 0f);
        }

        // Of the enabled layout elements on the rect, the highest priority one with a value >= 0 wins; equal priorities take the largest value.
        private static float GetLayoutProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
            {
                return 0f;
            }
            float result = defaultValue;
            int maxPriority = int.MinValue;
            foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>())
            {
                if (element is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                int priority = element.layoutPriority;
                if (priority < maxPriority)
                {
                    continue;
                }
                float value = property(element);
                if (value < 0f)
                {
                    continue;
                }
                if (priority > maxPriority)
                {
                    result = value;
                    maxPriority = priority;
                }
                else if (value > result)
                {
                    result = value;
                }
            }
            return result;
        }
    }

    public static class LayoutRebuilder
    {
        private static readonly List<RectTransform> s_Pending = new List<RectTransform>();
        private static bool s_Rebuilding;

        internal static bool isRebuilding
        {
            get { return s_Rebuilding; }
        }

        public static void MarkLayoutForRebuild(RectTransform rect)
        {
            if (rect == null)
            {
                return;
            }
            RectTransform root = rect;
            while (root.parent is RectTransform parent && HasActiveLayoutGroup(parent))
            {
                root = parent;
            }
            if (!HasActiveLayoutGroup(root) && root.GetComponent<ILayoutController>() == null)
            {
                return;
            }
            if (s_Pending.Contains(root))
            {
                return;
            }
            // Marked layouts are rebuilt once, after the frame that marked them (Unity rebuilds before rendering).
            if (s_Pending.Count == 0)
            {
                PlayerLoop.AtNextFrame(RebuildPending);
            }
            s_Pending.Add(root);
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            bool wasRebuilding = s_Rebuilding;
            s_Rebuilding = true;
            try
            {
                PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputHorizontal());
                PerformLayoutControl(layoutRoot, c => c.SetLayoutHorizontal());
                PerformLayoutCalculation(layoutRoot, e => e.CalculateLayoutInputVertical());
                PerformLayoutControl(layoutRoot, c => c.SetLayoutVertical());
            }
            finally
            {
                s_Rebuilding = wasRebuilding;
            }
        }

        private static void RebuildPending()
        {
            RectTransform[] roots = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (RectTransform root in roots)
            {
                if (root != null)
                {
                    ForceRebuildLayoutImmediate(root);
                }
            }
        }

        private static bool HasActiveLayoutGroup(RectTransform rect)
        {
            foreach (ILayoutGroup group in rect.GetComponents<ILayoutGroup>())
            {
                if (!(group is Behaviour behaviour) || behaviour.isActiveAndEnabled)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsEnabled(object component)
        {
            return !(component is Behaviour behaviour) || behaviour.isActiveAndEnabled;
        }

        // Children first (only below a layout group), then the elements on this rect.
        private static void PerformLayoutCalculation(RectTransform rect, System.Action<ILayoutElement> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy)
            {
                return;
            }
            // Children are visited only when this rect has a layout group. Unity also descends
            // when the rect carries any enabled layout element, so a child under a lone
            // LayoutElement gets no calculation pass here.
            if (rect.GetComponent<ILayoutGroup>() != null)
            {
                for (int i = 0; i < rect.childCount; i++)
                {
                    PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
                }
            }
            foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>())
            {
                if (IsEnabled(element))
                {
                    action(element);
                }
            }
        }

        // Self controllers first, then the others on this rect, then the children.
        private static void PerformLayoutControl(RectTransform rect, System.Action<ILayoutController> action)
        {
            if (rect == null || !rect.gameObject.activeInHierarchy)
            {
                return;
            }
            ILayoutController[] controllers = rect.GetComponents<ILayoutController>();
            // The length counts disabled controllers too, so a rect whose controllers are all
            // disabled still passes control down to its children. Unity drops disabled behaviours
            // before this check and stops there.
            if (controllers.Length == 0)
            {
                return;
            }
            foreach (ILayoutController controller in controllers)
            {
                if (controller is ILayoutSelfController && IsEnabled(controller))
                {
                    action(controller);
                }
            }
            foreach (ILayoutController controller in controllers)
            {
                if (!(controller is ILayoutSelfController) && IsEnabled(controller))
                {
                    action(controller);
                }
            }
            for (int i = 0; i < rect.childCount; i++)
            {
                PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
            }
        }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;
        [SerializeField] private int m_LayoutPriority = 1;

        public virtual bool ignoreLayout
        {
            get { return m_IgnoreLayout; }
            set { Set(ref m_IgnoreLayout, value); }
        }

        public virtual float minWidth
        {
            get { return m_MinWidth; }
            set { Set(ref m_MinWidth, value); }
        }

        public virtual float minHeight
        {
            get { return m_MinHeight; }
            set { Set(ref m_MinHeight, value); }
        }

        public virtual float preferredWidth
        {
            get { return m_PreferredWidth; }
            set { Set(ref m_PreferredWidth, value); }
        }

        public virtual float preferredHeight
        {
            get { return m_PreferredHeight; }
            set { Set(ref m_PreferredHeight, value); }
        }

        public virtual float flexibleWidth
        {
            get { return m_FlexibleWidth; }
            set { Set(ref m_FlexibleWidth, value); }
        }

        public virtual float flexibleHeight
        {
            get { return m_FlexibleHeight; }
            set { Set(ref m_FlexibleHeight, value); }
        }

        public virtual int layoutPriority
        {
            get { return m_LayoutPriority; }
            set { Set(ref m_LayoutPriority, value); }
        }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        private void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }
            field = value;
            SetDirty();
        }

        protected void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        /// <summary>
        /// Unity's LayoutElement also marks the layout before and after its object changes parent.
        /// This one does not, so reparenting it leaves both layouts unmarked until something else
        /// marks them.
        /// </summary>
        protected override void OnDisable()
        {
            SetDirty();
            base.OnDisable();
        }
    }

    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        private RectTransform m_Rect;
        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        private Vector2 m_TotalMinSize;
        private Vector2 m_TotalPreferredSize;
        private Vector2 m_TotalFlexibleSize;

        public RectOffset padding
        {
            get { return m_Padding; }
            set
            {
                m_Padding = value;
                SetDirty();
            }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set
            {
                if (m_ChildAlignment == value)
                {
                    return;
                }
                m_ChildAlignment = value;
                SetDirty();
            }
        }

        protected RectTransform rectTransform
        {
            get
            {
                if (m_Rect == null)
                {
                    m_Rect = GetComponent<RectTransform>();
                }
                return m_Rect;
            }
        }

        protected List<RectTransform> rectChildren
        {
            get { return m_RectChildren; }
        }

        public virtual float minWidth
        {
            get { return m_TotalMinSize.x; }
        }

        public virtual float preferredWidth
        {
            get { return m_TotalPreferredSize.x; }
        }

        public virtual float flexibleWidth
        {
            get { return m_TotalFlexibleSize.x; }
        }

        public virtual float minHeight
        {
            get { return m_TotalMinSize.y; }
        }

        public virtual float preferredHeight
        {
            get { return m_TotalPreferredSize.y; }
        }

        public virtual float flexibleHeight
        {
            get { return m_TotalFlexibleSize.y; }
        }

        public virtual int layoutPriority
        {
            get { return 0; }
        }

        // Collects the active children that take part in the layout.
        public virtual void CalculateLayoutInputHorizontal()
        {
            m_RectChildren.Clear();
            for (int i = 0; i < rectTransform.childCount; i++)
            {
                RectTransform child = rectTransform.GetChild(i) as RectTransform;
                if (child == null || !child.gameObject.activeInHierarchy)
                {
                    continue;
                }
                bool ignored = false;
                foreach (ILayoutIgnorer ignorer in child.GetComponents<ILayoutIgnorer>())
                {
                    if ((!(ignorer is Behaviour behaviour) || behaviour.isActiveAndEnabled) && ignorer.ignoreLayout)
                    {
                        ignored = true;
                        break;
                    }
                }
                if (!ignored)
                {
                    m_RectChildren.Add(child);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        protected float GetTotalPreferredSize(int axis)
        {
            return m_TotalPreferredSize[axis];
        }

        protected float GetTotalFlexibleSize(int axis)
        {
            return m_TotalFlexibleSize[axis];
        }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            m_TotalMinSize[axis] = totalMin;
            m_TotalPreferredSize[axis] = totalPreferred;
            m_TotalFlexibleSize[axis] = totalFlexible;
        }

        // 0, 0.5 or 1 along the axis, from the child alignment.
        protected float GetAlignmentOnAxis(int axis)
        {
            return axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
        }

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            float availableSpace = rectTransform.rect.size[axis];
            float surplusSpace = availableSpace - requiredSpace;
            return (axis == 0 ? m_Padding.left : m_Padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }

        // Anchors the child to the top left and places it pos units in from the parent's left (axis 0) or top (axis 1) edge.
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null)
            {
                return;
            }
            SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]);
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
            {
                return;
            }
            rect.drivenByObject = this;
            Vector2 anchorMin = rect.anchorMin;
            Vector2 anchorMax = rect.anchorMax;
            anchorMin[axis] = axis == 0 ? 0f : 1f;
            anchorMax[axis] = axis == 0 ? 0f : 1f;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 position = rect.anchoredPosition;
            position[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = position;
        }

        protected void SetDirty()
        {
            // While any rebuild here runs, forced or pending, the mark is dropped. Unity instead
            // marks again one frame later during its layout pass, and does not count a forced
            // rebuild as that pass.
            if (IsActive() && !LayoutRebuilder.isRebuilding)
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        /// <summary>
        /// Unity marks here only when this group is a root, meaning its parent has no layout group;
        /// this stub marks on every size change, nested groups included.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }

        protected virtual void OnTransformChildrenChanged()
        {
            SetDirty();
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing
        {
            get { return m_Spacing; }
            set
            {
                m_Spacing = value;
                SetDirty();
            }
        }

        public bool childForceExpandWidth
        {
            get { return m_ChildForceExpandWidth; }
            set
            {
                m_ChildForceExpandWidth = value;
                SetDirty();
            }
        }

        public bool childForceExpandHeight
        {
            get { return m_ChildForceExpandHeight; }
            set
            {
                m_ChildForceExpandHeight = value;
                SetDirty();
            }
        }

        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand, out float min, out float preferred, out float flexible)
        {
            if (controlSize)
            {
                min = LayoutUtility.GetMinSize(child, axis);
                preferred = LayoutUtility.GetPreferredSize(child, axis);
                flexible = LayoutUtility.GetFlexibleSize(child, axis);
            }
            else
            {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0f;
            }
            if (childForceExpand)
            {
                flexible = Mathf.Max(flexible, 1f);
            }
        }

        // Totals for the axis: along the stacking axis the children's sizes and spacing add up, across it the largest child counts.
        protected void CalcAlongAxis(int axis, bool isVertical)
        {
            float combinedPadding = axis == 0 ? m_Padding.horizontal : m_Padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool childForceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float totalMin = combinedPadding;
            float totalPreferred = combinedPadding;
            float totalFlexible = 0f;
            bool alongOtherAxis = isVertical ^ (axis == 1);
            foreach (RectTransform child in rectChildren)
            {
                GetChildSizes(child, axis, controlSize, childForceExpand, out float min, out float preferred, out float flexible);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + m_Spacing;
                    totalPreferred += preferred + m_Spacing;
                    totalFlexible += flexible;
                }
            }
            if (!alongOtherAxis && rectChildren.Count > 0)
            {
                totalMin -= m_Spacing;
                totalPreferred -= m_Spacing;
            }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
            SetLayoutInputForAxis(totalMin, totalPreferred, totalFlexible, axis);
        }

        // Places the children: stacked with spacing along the stacking axis, aligned within the padding across it.
        protected void SetChildrenAlongAxis(int axis, bool isVertical)
        {
            float size = rectTransform.rect.size[axis];
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool childForceExpand = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);
            bool alongOtherAxis = isVertical ^ (axis == 1);
            int count = rectChildren.Count;
            if (alongOtherAxis)
            {
                float innerSize = size - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
                for (int i = 0; i < count; i++)
                {
                    RectTransform child = rectChildren[i];
                    GetChildSizes(child, axis, controlSize, childForceExpand, out float min, out float preferred, out float flexible);
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0f ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace);
                    if (controlSize)
                    {
                        SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                    }
                    else
                    {
                        float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
                        SetChildAlongAxis(child, axis, startOffset + offsetInCell);
                    }
                }
                return;
            }
            float pos = axis == 0 ? m_Padding.left : m_Padding.top;
            float surplus = size - GetTotalPreferredSize(axis);
            float flexibleMultiplier = 0f;
            if (surplus > 0f)
            {
                if (GetTotalFlexibleSize(axis) == 0f)
                {
                    pos = GetStartOffset(axis, GetTotalPreferredSize(axis) - (axis == 0 ? m_Padding.horizontal : m_Padding.vertical));
                }
                else
                {
                    flexibleMultiplier = surplus / GetTotalFlexibleSize(axis);
                }
            }
            for (int n = 0; n < count; n++)
            {
                RectTransform child = rectChildren[m_ReverseArrangement ? count - 1 - n : n];
                GetChildSizes(child, axis, controlSize, childForceExpand, out float min, out float preferred, out float flexible);
                // Unity first sizes each child between min and preferred, by how much of the gap
                // between total min and total preferred fits; the stub always starts from
                // preferred. Example: two children of min 20 and preferred 60, with no padding or
                // spacing, in an 80-wide rect. Unity lerps by (80 - 40) / (120 - 40) = 0.5 to 40
                // each; here each gets 60 and the row spans 120.
                float childSize = preferred + flexible * flexibleMultiplier;
                if (controlSize)
                {
                    SetChildAlongAxis(child, axis, pos, childSize);
                }
                else
                {
                    float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;
                    SetChildAlongAxis(child, axis, pos + offsetInCell);
                }
                pos += childSize + m_Spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, false);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, false);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, false);
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }

        public override void SetLayoutHorizontal()
        {
            SetChildrenAlongAxis(0, true);
        }

        public override void SetLayoutVertical()
        {
            SetChildrenAlongAxis(1, true);
        }
    }

    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        /// <summary>
        /// Unity's FitMode also has PreferredSize; without it, only minimum fitting can be chosen
        /// by name, and the preferred branch below is not reached through a named mode.
        /// </summary>
        public enum FitMode
        {
            Unconstrained,
            MinSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit
        {
            get { return m_HorizontalFit; }
            set
            {
                m_HorizontalFit = value;
                SetDirty();
            }
        }

        public FitMode verticalFit
        {
            get { return m_VerticalFit; }
            set
            {
                m_VerticalFit = value;
                SetDirty();
            }
        }

        public virtual void SetLayoutHorizontal()
        {
            HandleSelfFittingAlongAxis(0);
        }

        public virtual void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (fitting == FitMode.Unconstrained)
            {
                return;
            }
            RectTransform rect = transform as RectTransform;
            float size = fitting == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        protected void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            }
        }

        /// <summary>
        /// There is no OnDisable here; Unity's fitter marks the layout when disabled, so turning
        /// this one off leaves the layout unmarked.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetDirty();
        }
    }

    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth
        }

        [SerializeField] private AspectMode m_AspectMode = AspectMode.None;
        [SerializeField] private float m_AspectRatio = 1f;

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set
            {
                m_AspectRatio = value;
                UpdateRect();
            }
        }

        public virtual void SetLayoutHorizontal()
        {
        }

        public virtual void SetLayoutVertical()
        {
        }

        /// <summary>
        /// Unity's fitter also refits on enable and whenever its rect's size changes, and it has
        /// FitInParent and EnvelopeParent modes. Here only assigning aspectRatio calls this, and
        /// the mode comes only from the serialized field. Example: WidthControlsHeight with width
        /// 200 and ratio 2 sets height 100.
        /// </summary>
        private void UpdateRect()
        {
            RectTransform rect = transform as RectTransform;
            if (!IsActive() || rect == null)
            {
                return;
            }
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.rect.width / m_AspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.rect.height * m_AspectRatio);
                    break;
            }
        }
    }
}
