/*
 * Base for UI views that show and hide in one of two ways. By default they toggle the GameObject's
 * active state; when ControlVisibilityByCanvas is set, they switch a Canvas and its CanvasGroup
 * while the object stays active. Awake finds or creates these components and links the view to the
 * nearest AbstractUiView above it. A view counts as shown only if every ancestor view in that
 * chain is shown too. Update, Show, Hide, OnEnable and OnDisable pass control to the virtual hooks
 * that subclasses override, and Update does so only while the view is shown.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Controller
{
    using Time = UnityEngine.Time;

    // ReSharper disable once InconsistentNaming
    /// <summary>
    /// Base for a MonoBehaviour including visibility GUI canvases.
    /// Subclasses should not extend <b>Awake</b>, <b>OnEnable</b>, <b>Update</b> or <b>OnDisable</b>.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class AbstractUiView : AbstractController
    {
        public bool                ControlVisibilityByCanvas;
        [Header("Assign to override")]
        public Canvas              Canvas;
        public CanvasGroup         CanvasGroup;
        public RectTransform       RectTransform;
        
        private AbstractUiView     parent;
        
        private bool hasOwnCanvas => Canvas != null;

        protected override void Awake()
        {
            base.Awake();
            if (Canvas == null)
            {
                Canvas = GetComponent<Canvas>();
            }
            if (CanvasGroup == null)
            {
                CanvasGroup = GetComponent<CanvasGroup>();
            }
            // In canvas mode a missing Canvas is added disabled, so the view starts hidden until
            // Show is called; the GraphicRaycaster lets its controls receive clicks.
            if (ControlVisibilityByCanvas && Canvas == null)
            {
                Canvas = gameObject.AddComponent<Canvas>();
                Canvas.enabled = false;
                Canvas.additionalShaderChannels = AdditionalCanvasShaderChannels.TexCoord1 | AdditionalCanvasShaderChannels.Normal | AdditionalCanvasShaderChannels.Tangent;
                gameObject.AddComponent<GraphicRaycaster>();
            }
            if (ControlVisibilityByCanvas && CanvasGroup == null)
            {
                CanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
            // Input blocking is set to match the canvas state, so a canvas that starts disabled
            // takes no clicks.
            if (hasOwnCanvas && CanvasGroup != null)
            {
                CanvasGroup.blocksRaycasts = Canvas.enabled;
                CanvasGroup.interactable = Canvas.enabled;
            }
            if (transform.parent != null)
            {
                FindParent();
            }
            if (RectTransform == null)
            {
                RectTransform = transform as RectTransform;
            }
        }

        public void FindParent()
        {
            // The search starts at the parent because GetComponentInParent also checks the object
            // itself; Awake runs it only once, so call it again after reparenting.
            parent = transform.parent.GetComponentInParent<AbstractUiView>();
        }

        protected void Update()
        {
            if (!IsShown()) {
                return;
            }
            
            OnUiUpdate();

            // The sparse update runs on one frame in ten, the one whose frame count remainder
            // equals sparseUpdateFrameReminder.
            if (Time.frameCount % 10 == sparseUpdateFrameReminder) {
                OnSparseUiUpdate();
            }
        }

        protected virtual void OnEnable()
        {
            // This checks the whole parent chain, so a view enabled under a hidden parent view
            // gets no OnShow.
            if (IsShown()) {
                OnShow();
            }
        }

        protected virtual void OnDisable()
        { 
            OnHide();
        }

        protected virtual void OnUiUpdate()
        {
        }

        protected virtual void OnSparseUiUpdate()
        {
        }

        protected virtual void OnShow()
        {
        }

        protected virtual void OnHide()
        {
        }

        public void Show()
        {
            if (IsShownSelf()) { return; }
            // Awake adds a CanvasGroup whenever canvas mode is on, which is what lets this branch
            // and Hide use it without a null check.
            if (ControlVisibilityByCanvas && hasOwnCanvas)
            {
                CanvasGroup.blocksRaycasts = true; // in case this disables in Awake
                CanvasGroup.interactable = true;
                Canvas.enabled = true;
            }
            else
            {
                // Outside canvas mode, OnShow comes from OnEnable and not from the coroutine
                // below.
                gameObject.SetActive(true);
                return;
            }
            // The canvas is already enabled by this point, so the view becomes visible even though
            // OnShow is skipped.
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Game Object " + string.Join("/", gameObject.GetComponentsInParent<Transform>().Select(t => t.name).Reverse().ToArray()) +
                    " Show() called but not active in hierarchy. OnShow will not be called", gameObject);
                return;
            }
            // Delay by one frame because list selection is applied after the first frame
            StartCoroutine(OnShowLate());
        }

        private IEnumerator OnShowLate()
        {
            yield return null;
            OnShow();
        }

        public void Hide()
        {
            if (!IsShownSelf()) { return; }
            if (ControlVisibilityByCanvas && hasOwnCanvas)
            {
                CanvasGroup.blocksRaycasts = false;
                CanvasGroup.interactable = false;
                Canvas.enabled = false;
            }
            else
            {
                gameObject.SetActive(false);
            }
            OnHide();
        }

        public void ToggleVisibility()
        {
            // This decides by the whole parent chain while Show checks only this view, so a view
            // that is shown itself under a hidden parent stays unchanged.
            if (IsShown()) { Hide(); } else { Show(); }
        }

        public bool IsShown()
        {
            return IsShownSelf() && (!Utils.ObjectUtils.NotNull(parent) || parent.IsShown());
        }

        public bool IsShownSelf()
        {
            // In canvas mode, a view with no Canvas reference counts as hidden even when its
            // GameObject is active.
            return gameObject.activeSelf && (!ControlVisibilityByCanvas || Canvas is object && Canvas.enabled);
        }
    }
}
