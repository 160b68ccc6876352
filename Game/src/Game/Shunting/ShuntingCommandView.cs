/*
 * Shows one shunting command placeable as UI and passes pointer input back to it. Each frame
 * Update fetches the placeable from the BoardPlaceable on the same object if it has none yet,
 * applies sibling reordering deferred from a parent change, and copies phase, colour, ordinal,
 * validity and advance-panel state onto the panels. Pointer enter and exit pass highlight to the
 * placeable, toggle horizontal scrolling of an enclosing ScrollRect, and play a hover sound and
 * shake tween. Clicks map the left, right and middle buttons to the primary, secondary and
 * configure actions.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Placeables.Items;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game.Shunting
{
    public class ShuntingCommandView : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, IInteractable
    {
        [SerializeField] private StudioEventEmitter clickSound;
        [SerializeField] private StudioEventEmitter hoverSound;

        [Header("Panels")]
        [SerializeField] private GameObject candidatePanel;

        [SerializeField] private Image candidatePanelBorder;
        [SerializeField] private GameObject queuedPanel;
        [SerializeField] private Image queuedPanelBorder;
        
        [Header("Ordinal number")]
        [SerializeField] private TextMeshProUGUI ordinalNumber;
        
        [Header("Time Panel")] [SerializeField]
        private GameObject timePanel;

        [SerializeField] private Image timePanelBorder;
        [SerializeField] private TextMeshProUGUI timeText;

        [Header("Icons")] 
        [SerializeField] private RectTransform iconRect;
        [Space]
        [SerializeField] private GameObject warningIcon;
        
        [Header("Configuration")]
        [Tooltip("When enabled and contained withing a scroll rect, the scrollrect scrolling will be disabled on hovering this element")]
        [SerializeField] private bool disableScrollRectOnHover;

        private Sequence currentAnimation;

        private IShuntingCommandPlaceable placeable;
        
        private ScrollRect parentScrollRect;
        
        /// <summary>
        /// Set by OnTransformParentChanged and consumed once by the next Update.
        /// </summary>
        private bool processParentChange = false;

        public bool HasConfiguration => placeable != null && placeable.HasConfiguration;

        private void Awake()
        {
            timePanel.SetActiveWithCheck(false);
            candidatePanel.SetActiveWithCheck(true);
            queuedPanel.SetActiveWithCheck(false);
            warningIcon.SetActiveWithCheck(false);
        }

        private void Update()
        {
            // The placeable is looked up every frame until the BoardPlaceable holds one of the
            // right type; until then Update does nothing.
            if (placeable == null)
                placeable = GetComponent<BoardPlaceable>().Placeable as IShuntingCommandPlaceable;
            
            if (placeable == null)
                return;

            // Processing of the parent change lazily, so the panel is not forced to the first/last in the loading visitor (causes dislocation there)
            if (processParentChange)
            {
                processParentChange = false;
                if (placeable.InLinearQueueView)
                {
                    // The scroll rect is looked for three levels up; if any level is missing this
                    // stays null and hovering leaves scrolling alone.
                    parentScrollRect = transform.parent?.parent?.parent?.GetComponent<ScrollRect>();
                }
                else if (placeable.Phase == IShuntingCommandPlaceable.EPhase.Candidate)
                {
                    // Outside the linear queue, candidates are moved to the end of their siblings
                    // and every other phase to the front.
                    transform.SetAsLastSibling();
                }
                else
                {
                    transform.SetAsFirstSibling();
                }
            }

            candidatePanelBorder.color = queuedPanelBorder.color = timePanelBorder.color = placeable.Color;

            // Panels are switched only when the wrong one is active, so frames without a phase
            // change do no activation work.
            if (placeable.Phase == IShuntingCommandPlaceable.EPhase.Candidate && !candidatePanel.activeSelf)
            {
                candidatePanel.SetActiveWithCheck(true);
                queuedPanel.SetActiveWithCheck(false);
            }
            else if (placeable.Phase != IShuntingCommandPlaceable.EPhase.Candidate && !queuedPanel.activeSelf)
            {
                candidatePanel.SetActiveWithCheck(false);
                queuedPanel.SetActiveWithCheck(true);
            }
            
            // Ordinal number
            if (placeable.OrdinalNumber != null)
            {
                ordinalNumber.text = placeable.OrdinalNumber.ToString();
                ordinalNumber.gameObject.SetActiveWithCheck(true);
            }
            else
                ordinalNumber.gameObject.SetActiveWithCheck(false);

            // Warning
            if (placeable.Phase != IShuntingCommandPlaceable.EPhase.Candidate && !placeable.Valid)
            {
                // An invalid command that is not a candidate shows the warning and hides the time
                // panel, and the early return keeps AdvancePanelShown from re-enabling it;
                // candidates never show the warning.
                warningIcon.SetActiveWithCheck(true);
                timePanel.SetActiveWithCheck(false);
                return;
            }
            warningIcon.SetActiveWithCheck(false);
            
            // Time
            timePanel.SetActiveWithCheck(placeable.AdvancePanelShown);
        }
        
        private void OnTransformParentChanged() => processParentChange = true;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (placeable == null)
                return;

            if (disableScrollRectOnHover && parentScrollRect != null)
            {
                parentScrollRect.horizontal = false;
            }
            placeable.OnHighlight();
            hoverSound.Play();
            
            // Completing the previous shake first leaves both panels at full scale before the new
            // one starts.
            currentAnimation?.Complete(true);
            // Both panels shake in parallel for 0.13 s and are then snapped back to scale one. The
            // tween is linked to this game object, and the field is cleared when it ends.
            currentAnimation = DOTween.Sequence()
                .Join(candidatePanel.transform.DOShakeScale(0.13f, 0.05f, 2, 10f))
                .Join(queuedPanel.transform.DOShakeScale(0.13f, 0.05f, 2, 10f))
                .Append(candidatePanel.transform.DOScale(Vector3.one, 0f))
                .Append(queuedPanel.transform.DOScale(Vector3.one, 0f))
                .SetLink(gameObject)
                .OnComplete(() => currentAnimation = null);

            currentAnimation.Restart();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (placeable == null)
                return;

            if (disableScrollRectOnHover && parentScrollRect != null)
            {
                parentScrollRect.horizontal = true;
            }
            placeable.OnHighlightEnd();

            currentAnimation?.Complete(true);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Any button other than left, right or middle throws.
            var processed = eventData.button switch
            {
                PointerEventData.InputButton.Left => OnPrimaryAction(),
                PointerEventData.InputButton.Right => OnSecondaryAction(),
                PointerEventData.InputButton.Middle => OnConfigureAction(),
                _ => throw new ArgumentOutOfRangeException()
            };

            // The action methods return the inverse of the placeable's result. For example, a left
            // click on a placeable with a PrimaryAction subscriber yields true, inverted to false,
            // so the sound plays.
            if (!processed)
                PlayClickSound();
        }

        public string Name => GetType().Name;

        /// <summary>
        /// Placeable must be set; unlike the pointer handlers this does no null check.
        /// </summary>
        public bool OnPrimaryAction() => !placeable.OnPrimaryAction();

        public bool OnSecondaryAction() => !placeable.OnSecondaryAction();

        public bool OnConfigureAction() => !placeable.OnConfigureAction();
        
        public bool InteractableInFocusView => true;

        public void PlayClickSound() => clickSound.Play();
    }
}
