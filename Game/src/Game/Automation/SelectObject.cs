/*
 * A UI picker lets the player choose a semaphore node, a station or a custom target, and shows the
 * choice as text or a station sign. Select announces itself through the EventManager so that any
 * other SelectObject that is selecting stops, then registers OnNodeSelected or OnStationSelected
 * with the SelectionController. When the controller reports a pick, those callbacks store it, set
 * the label, leave selecting mode through DeselectFromCallback and raise OnSelection. Clicks on
 * empty space cancel the selection, and hovering the widget highlights what was selected.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.EventSystems;
using Game.Hud;
using Game.FocusViews.Placeables;
using Game.Railroad;
using TMPro;
using Utils;

namespace Game.Automation
{
    public class SelectObject : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Configuration")]
        public bool AllowHighlighting = true;
        public string Text = "";
        [Header("UI Elements")]
        public TextMeshProUGUI Name;
        [SerializeField] private StationSignUi stationSignUI;
        /// <summary>
        /// Interactable on this button also gates OnPointerClick.
        /// </summary>
        public UIElements.ToggleButton Button;                  //Click on this button to toggle select on/off
        [SerializeField] private UIElements.NormalButton ClearButton;
        [SerializeField] private UIElements.Blinker Blinker;
        [SerializeField] private bool ClearWithRightClick;
        [SerializeField] private bool ShowClearButton;
        public SelectType Type;
        [SerializeField] private LocalizedString LocalizedSelectingText;
        /// <summary>
        /// Set only by the StringChanged handler, so it stays unset if the localized string is
        /// empty or has not yet delivered a value.
        /// </summary>
        private string SelectingText;
        public UnityEvent OnCustomSelect;
        public UnityEvent OnCustomDeselect;
        public UnityEvent OnCustomReset;
        public UnityEvent OnSelection;
        /// <summary>
        /// True between Select and the next Deselect or DeselectFromCallback; ToggleSelect uses it
        /// to choose which of the two to call.
        /// </summary>
        private bool selecting;
        /// <summary>
        /// At most one of highlighter and trackPathPlaceable is set by each OnPointerEnter, and
        /// OnPointerExit releases both.
        /// </summary>
        private Highlighter highlighter;
        public Node SelectedNode { get; private set; }
        public Station SelectedStation { get; private set; }
        private TrackPathPlaceable trackPathPlaceable;

        void Awake()
        {
            // The blinker flashes the name label while selecting is active.
            Blinker.TargetGraphic = Name;
        }

        private void OnEnable()
        {
            // The guard matches the unsubscribe in OnDisable, so the handler is only added and
            // removed when a localized string is set.
            if (!LocalizedSelectingText.IsEmpty)
            {
                LocalizedSelectingText.StringChanged += UpdateSelectingText;
            }

            Context.Ctx.Deps.EventManager.SelectStarted += OnSelectStarted;
            Context.Ctx.Deps.EventManager.EmptyPrimaryAction += NothingClicked;
            Context.Ctx.Deps.EventManager.EmptySecondaryAction += NothingClicked;
            Context.Ctx.Deps.EventManager.FocusViewStateChanged += FocusViewStateChanged;
        }

        private void OnDisable()
        {
            // Ends an open selection before the handlers are removed, so the SelectionController
            // callback is released and does not reach a disabled object.
            if (selecting)
            {
                Deselect();
            }

            if (!LocalizedSelectingText.IsEmpty)
            {
                LocalizedSelectingText.StringChanged -= UpdateSelectingText;
            }

            Context.Ctx.Deps.EventManager.SelectStarted -= OnSelectStarted;
            Context.Ctx.Deps.EventManager.EmptyPrimaryAction -= NothingClicked;
            Context.Ctx.Deps.EventManager.EmptySecondaryAction -= NothingClicked;
            Context.Ctx.Deps.EventManager.FocusViewStateChanged -= FocusViewStateChanged;
        }

        private void FocusViewStateChanged(bool focusviewactive)
        {
            // Passing null is fine because OnPointerExit never reads its argument; it removes
            // hover highlights when the focus view opens or closes.
            OnPointerExit(null);
        }

        private void NothingClicked()
        {
            // A station selection stays open when empty space is clicked; the other types are
            // cancelled.
            if (selecting && Type != SelectType.Station)
            {
                
                Deselect();
            }
        }

        #region External Events

        private void OnSelectStarted(SelectObject objectStartingSelection)
        {
            if (objectStartingSelection != this && selecting)
            {
                //Another SelectObject started selecting, lets clear our state
                Deselect();
            }
        }

        private void UpdateSelectingText(string value)
        {
            SelectingText = value;
        }

        private void EnsureBlinking()
        {
            Blinker.EnsureBlinking();
        }

        private void EnsureNotBlinking()
        {
            Blinker.EnsureNotBlinking();
        }

        #endregion

        #region Events

        [UsedImplicitly]
        public void SelectButtonClicked()
        {
             ToggleSelect();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Both mouse buttons are ignored while the toggle button is not interactable.
            if (!Button.Interactable)
            {
                return;
            }

            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ToggleSelect();
            }
            else if (ClearWithRightClick == true && eventData.button == PointerEventData.InputButton.Right)
            {
                ClearSelection();
            }
        }

        public void ClearSelection()
        {
            // Passing null with the force flag clears the stored selection and sets the label back
            // to SelectingText, rather than being treated as a cancelled pick.
            if (Type == SelectType.Semaphore)
            {
                Context.Ctx.Deps.SelectionController.SetSelectingSemaphore(null, true);
                OnNodeSelected(null, true);
            }
            else if (Type == SelectType.Station)
            {
                Context.Ctx.Deps.SelectionController.SetSelectingStation(null, true);
                OnStationSelected(null, true);
            }
            else if (Type == SelectType.Custom)
            {
                OnCustomReset?.Invoke();
            }

            // Hiding the clear button here matches DeselectFromCallback, which shows it only while
            // something is selected.
            ClearButton.gameObject.SetActiveWithCheck(false);
        }

        public void ToggleSelect()
        {
            if (selecting)
            {
                Deselect();
            }
            else
            {
                Select();
            }
        }

        public void Select()
        {
            // The sign is hidden and the name shown so that the blinking selecting text is visible
            // even when a station is displayed.
            stationSignUI.gameObject.SetActiveWithCheck(false);
            Name.gameObject.SetActiveWithCheck(true);
            // The announcement comes before this object registers its callback, so another
            // SelectObject's Deselect, which passes null to the SelectionController, runs first.
            Context.Ctx.Deps.EventManager.TriggerSelectStarted(this);
            if (Type == SelectType.Semaphore)
            {
                Context.Ctx.Deps.SelectionController.SetSelectingSemaphore(OnNodeSelected, true);
            }
            else if (Type == SelectType.Station)
            {
                Context.Ctx.Deps.SelectionController.SetSelectingStation(OnStationSelected, true);
            }
            else if (Type == SelectType.Custom)
            {
                OnCustomSelect?.Invoke();
            }

            Button.Highlight();
            Name.text = SelectingText;
            EnsureBlinking();
            selecting = true;
        }

        //Used when logic need deselect without SelectableObject stopping logic. All customs deselect logic.
        public void Deselect()
        {
            stationSignUI.gameObject.SetActiveWithCheck(false);
            Name.gameObject.SetActiveWithCheck(true);
            if (Type == SelectType.Semaphore)
            {
                Context.Ctx.Deps.SelectionController.SetSelectingSemaphore(null, true);
            }
            else if (Type == SelectType.Station)
            {
                Context.Ctx.Deps.SelectionController.SetSelectingStation(null, true);
            }
            else if (Type == SelectType.Custom)
            {
                OnCustomDeselect?.Invoke();
            }
            // Unlike DeselectFromCallback, this path also tells the SelectionController and the
            // EventManager that selection ended.
            Context.Ctx.Deps.EventManager.TriggerSelectionFinished(null);
            DeselectFromCallback();
        }

        /// <summary>
        /// Resets only the widget's own state without calling the SelectionController, so the
        /// SelectionController's result callbacks can end selection through it.
        /// </summary>
        public void DeselectFromCallback()
        {
            Button.SetIsOnWithoutNotify(false);
            Button.ClearHighlight();
            // Example: with Text blank, the label shows SelectingText; after picking a node whose
            // FriendlyName is set, Text holds that name and the label shows it.
            Name.text = Text.IsNullEmptyOrWhiteSpace() ? SelectingText : Text;
            EnsureNotBlinking();
            selecting = false;
            if (ShowClearButton)
            {
                // The clear button is only shown here and is not hidden when nothing is selected;
                // ClearSelection hides it.
                if (SelectedNode != null || SelectedStation != null)
                {
                    ClearButton.gameObject.SetActiveWithCheck(true);
                }
            }
        }
        #endregion
        #region External Calls

        public void OnNodeSelected(Node node, bool useNull = false)
        {
            OnNodeSelected(node, null, useNull);
        }

        /// <summary>
        /// When name is null the node's FriendlyName is used as the label.
        /// </summary>
        public void OnNodeSelected(Node node, string name, bool forceNull = false)
        {
            // OnNodeSelected(null) only ends selecting and keeps the previous node, while
            // OnNodeSelected(null, true) clears it.
            if (forceNull == false && node == null)
            {
                //Didnt force null and node is null, so we cancelled the selection prematurely
                DeselectFromCallback();
                return;
            }

            SelectedNode = node;
            Text = node == null ? SelectingText : (name == null ? node.FriendlyName : name);
            DeselectFromCallback();
            OnSelection?.Invoke();
        }

        public void OnStationSelected(Station station, bool useNull = false)
        {
            if (useNull == false && station == null)
            {
                //Didnt force null and station is null, so we cancelled the selection prematurely
                DeselectFromCallback();
                return;
            }

            // The sign is sized to the widget only when it already has a positive MaxWidth; for
            // example, a width of 300 gives a MaxWidth of 180.
            if (Type == SelectType.Station && stationSignUI.MaxWidth > 0f)
            {
                float width = ((RectTransform)transform).sizeDelta.x;
                if (width > 0f)
                {
                    stationSignUI.MaxWidth = width - 120f;
                }
            }

            SelectedStation = station;
            if (station == null)
            {
                Text = SelectingText;
                stationSignUI.gameObject.SetActiveWithCheck(false);
                Name.gameObject.SetActiveWithCheck(true);
            }
            else
            {
                Text = station.LocalizedName;
                Name.gameObject.SetActiveWithCheck(false);
                stationSignUI.SetStation(SelectedStation);
                stationSignUI.gameObject.SetActiveWithCheck(true);
            }

            DeselectFromCallback();
            OnSelection?.Invoke();
        }

        /// <summary>
        /// Deselect also runs, so the SelectionController callback is released and custom deselect
        /// and SelectionFinished fire as well.
        /// </summary>
        public void Reset()
        {
            SelectedNode = null;
            SelectedStation = null;
            Text = SelectingText;
            Deselect();
        }

        public bool IsSelecting()
        {
            return selecting;
        }

        public enum SelectType
        {
            Semaphore,
            Station,
            Custom
        }

        #endregion

        #region Block path highlighting

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (AllowHighlighting == false)
            {
                return;
            }

            // A node selection takes precedence over a station; nothing is highlighted when the
            // selected object has no board node or station sign.
            if (SelectedNode != null && SelectedNode.BoardNode != null)
            {
                // Track and AutoBlock nodes show a placed path preview instead of a bounds
                // highlight.
                if (SelectedNode is Track or AutoBlock)
                {
                    trackPathPlaceable = new TrackPathPlaceable(new() {SelectedNode}, 70, 10f);
                    Context.Ctx.Deps.PlaceableController.PlaceCoroutine(trackPathPlaceable,
                        SelectedNode.BoardNode.Position);
                    return;
                }
                highlighter = Context.Ctx.Deps.HighlightController.Highlight(SelectedNode.BoardNode.GetBounds());
            }
            else if (SelectedStation != null && SelectedStation.StationSign != null)
            {
                highlighter = Context.Ctx.Deps.HighlightController.Highlight(SelectedStation.StationSign.GetBounds());
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Each handle is cleared after release, so repeated exits, including those from
            // FocusViewStateChanged, do nothing.
            if (trackPathPlaceable != null)
            {
                trackPathPlaceable.Destroy();
                trackPathPlaceable = null;
            }

            if (highlighter != null)
            {
                Context.Ctx.Deps.HighlightController.ClearHighlight(highlighter);
                highlighter = null;
            }
        }
        #endregion
    }
}
