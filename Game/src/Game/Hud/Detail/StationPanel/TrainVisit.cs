/*
 * A hoverable, clickable HUD entry bound to one Train. Awake hides the popup, registers the entry
 * as its Blinker's Colorable and builds a reusable punch-scale tween. It also copies the timeline
 * colours from the context and subscribes to colour-preference changes; OnDestroy reverses the
 * subscription and kills the tween. Pointer enter plays the tween and hover sound, shows the popup
 * and highlights the train, and pointer exit undoes the popup and highlight. A click triggers the
 * train's primary action only in Play mode, and every pointer handler returns early while Train is
 * null.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Hud.Detail.StationPanel
{
    [Obsolete("Replaced by TimelineTrainVisit on info panel")]
    public class TrainVisit : AbstractUiView, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, Colorable
    {
        public RectTransform Rectangle;
        public GameObject MinSizer;
        public MultiTargetButton Background;
        public TMP_Text IconIncoming;

        public StudioEventEmitter HoverSound;

        public TrainPopup TrainPopup;
        public Train.Train Train;

        LayoutElement layoutElement;
        /// <summary>
        /// The getter reports AlternativeColor whenever Background is selected, otherwise
        /// currentColor. The setter only checks for an exact match with AlternativeColor: a match
        /// highlights the background and applies the highlight colour block, while any other value
        /// clears the highlight and restores the normal block.
        /// </summary>
        public Color CurrentColor { 
            get
            {
                return Background.IsSelected() ? AlternativeColor : currentColor;
            }
            set
            {
                if (value == AlternativeColor)
                {
                    Background.Highlight();
                    Background.colors = buttonColorsHighlight;
                }
                else
                {
                    Background.ClearHighlight();
                    Background.colors = buttonColors;
                }
            }
        }

        public Color AlternativeColor
        {
            get
            {
                return colors.UiHighlightColor;
            }
        }

        public Color DefaultColor
        {
            get
            {
                return colors.DefaultColor;
            }
        }

        public Color PassingColor;
        public Color StoppingColor;
        public Color PastColor;
        public Color BlinkingColor;

        Blinker blinker;

        Colors colors;

        private ColorBlock buttonColors;
        private ColorBlock buttonColorsHighlight;

        Color currentColor;

        Tweener overTween;
        /// <summary>
        /// Awake's order matters: AssignColors must run before the two ColorBlocks are built so
        /// that BlinkingColor already holds the theme value it copies into highlightedColor.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            TrainPopup.Hide();
            layoutElement = MinSizer.GetComponent<LayoutElement>();

            blinker = gameObject.AddComponent<Blinker>();
            // Replaces any inspector-assigned HoverSound with the emitter found on this same
            // GameObject.
            HoverSound = GetComponent<StudioEventEmitter>();

            blinker.Colorable = this;
            // Punch of 0.09 on x and y over 0.2 s with vibrato 10 and elasticity 1.
            // SetAutoKill(false) keeps the tween alive so OnPointerEnter can Restart it on every
            // hover, and OnKill nulls the field so OnDestroy's null-conditional Kill skips a tween
            // that is already gone.
            overTween = transform.DOPunchScale(new Vector3(.09f, .09f, 0), .2f, 10, 1.0f)
                .SetAutoKill(false)
                .OnKill(() => overTween = null);

            AssignColors();
            colors = Ctx.Deps.Colors;
            // ColorBlock is a struct, so both fields start as independent copies of the button's
            // colours and only their highlightedColor is changed. Later preference changes update
            // the four colour fields but not these blocks.
            buttonColors = Background.colors;
            buttonColorsHighlight = Background.colors;
            buttonColorsHighlight.highlightedColor = BlinkingColor;
            buttonColors.highlightedColor = BlinkingColor;
            // Paired with the removal in OnDestroy so the context event stops calling into this
            // component once it is destroyed.
            Ctx.Deps.EventManager.ColorPreferenceChanged += AssignColors;
        }
        
        private void AssignColors()
        {
            PassingColor = Ctx.Deps.Colors.TimelinePassingColor; 
            StoppingColor = Ctx.Deps.Colors.TimelineStoppingColor;
            PastColor = Ctx.Deps.Colors.TimelinePastColor;
            BlinkingColor = Ctx.Deps.Colors.TimelineBlinkingColor;
        }

        private void OnDestroy()
        {
            Ctx.Deps.EventManager.ColorPreferenceChanged -= AssignColors;
            overTween?.Kill(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Train == null)
            {
                return;
            }

            overTween.Restart();
            HoverSound.Play();
            TrainPopup.Display(Train);
            Train.IsHighlighted = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Train == null)
            {
                return;
            }


            TrainPopup.Hide();
            Train.IsHighlighted = false;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Train == null)
            {
                return;
            }

            // Clicks in any mode other than GameMode.Play are ignored.
            if (Ctx.Deps.CurrentMode == GameMode.Play)
            {
                Train.OnPrimaryAction();
            }
        }
    }
}
