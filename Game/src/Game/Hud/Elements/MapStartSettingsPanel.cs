/*
 * Slide-in panel holding the random generator seed field for a level start. It is visible while
 * the pointer is over the panel, over the play button, or the seed field has focus.
 * RefreshVisibility merges those three flags and drives one reusable DOTween sequence forward or
 * backward. Seed text is lowercased and checked with StringUtils.StringToSeed. Invalid input
 * reverts to the last valid value and flashes the field red. In the editor, the first show copies
 * the seed from the level controller's start settings.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Game.Context;
using Game.Controller;
using Game.Level;
using UIElements;
using Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using StringUtils = Utils.StringUtils;

namespace Game.Hud.Elements {
    public class MapStartSettingsPanel : AbstractUiView, IPointerEnterHandler, IPointerExitHandler {

        public bool editing { get; private set; }
        public TMPro.TMP_InputField RandomGeneratorSeed;
        
        private Color erroneousTextFieldBackground;
        private Sequence randomGeneratorSeedErrorSequence;
        private Sequence pullSequence;
        private bool mouseOverPlayButton;
        private bool mouseOverPanel;
        private bool isVisible;
        private string lastValidValue;
        private bool wasShown;

        protected override void Awake() {
            base.Awake();

            erroneousTextFieldBackground = Deps.Colors.UiRed;
            // Ease.Flash with an overshoot of 2 blinks the field colour to UiRed and back.
            // AutoKill is off so Restart can replay it, and OnKill clears the field.
            randomGeneratorSeedErrorSequence = DOTween.Sequence().Join(RandomGeneratorSeed.image.DOColor(erroneousTextFieldBackground, 0.2f).SetEase(Ease.Flash, 2f, 0f)).SetAutoKill(false).OnKill(() => { randomGeneratorSeedErrorSequence = null; });
            RandomGeneratorSeed.onValidateInput = OnValidateInputSeedField;
        }

        private void OnDestroy() {
            randomGeneratorSeedErrorSequence?.Kill();
            pullSequence?.Kill();
        }

        protected override void OnUiUpdate() {
            base.OnUiUpdate();
            DetectEditingChange();
        }

        private void DetectEditingChange() {
            // Focus is polled every UI update; only a change of focus updates editing and triggers
            // a visibility refresh.
            bool currentlyEditing = RandomGeneratorSeed.isFocused;
            if (currentlyEditing == editing) {
                return;
            }
            
            editing = currentlyEditing;
            RefreshVisibility();
        }

        /// <summary>
        /// Only rush hour levels use this panel.
        /// </summary>
        public bool IsRelevant(LevelDefinition levelToStart) {
            return levelToStart.ScoringModel == ScoringModel.RushHour;
        }

        /// <summary>
        /// An empty field clears lastValidValue. Lowercasing uses SetTextWithoutNotify, so this
        /// handler is not re-entered. Text that fails StringToSeed is replaced by lastValidValue,
        /// which is null if nothing valid was entered yet. The flash restarts only when it is not
        /// already playing.
        /// </summary>
        public void OnRandomGeneratorSeedChanged() {
            if (string.IsNullOrEmpty(RandomGeneratorSeed.text)) {
                lastValidValue = null;
                return;
            }
            
            RandomGeneratorSeed.SetTextWithoutNotify(RandomGeneratorSeed.text.ToLower());
            if (!StringUtils.StringToSeed(RandomGeneratorSeed.text, out _)) {
                RandomGeneratorSeed.SetTextWithoutNotify(lastValidValue);
                if (!randomGeneratorSeedErrorSequence.IsPlaying()) {
                    randomGeneratorSeedErrorSequence.Restart();
                }
                return;
            }
            
            lastValidValue = RandomGeneratorSeed.text;
        }

        private char OnValidateInputSeedField(string text, int charIndex, char addedChar) {
            // Typing at character index 6 starts the error flash, but the returned character is
            // always accepted.
            if (charIndex == 6 && !randomGeneratorSeedErrorSequence.IsPlaying()) {
                randomGeneratorSeedErrorSequence.Restart();
            }

            return addedChar;
        }

        protected override void OnShow() {
            base.OnShow();
            
            // Only the first show in the editor loads the stored seed, so later shows keep what
            // the user typed.
            if (Deps.CurrentMode == GameMode.Editor && !wasShown) {
                RandomGeneratorSeed.SetTextWithoutNotify(Deps.LevelController?.StartSettings?.RandomGeneratorSeed);
            }

            wasShown = true;
        }

        public void OnPointerEnter(PointerEventData eventData) {
            mouseOverPanel = true;
            RefreshVisibility();
        }

        public void OnPointerExit(PointerEventData eventData) {
            mouseOverPanel = false;
            RefreshVisibility();
        }

        public void OnPlayMouseEntered() {
            mouseOverPlayButton = true;
            RefreshVisibility();
        }
        
        public void OnPlayMouseExited() {
            mouseOverPlayButton = false;
            RefreshVisibility();
        }

        private void RefreshVisibility() {
            bool shouldBeVisible = mouseOverPanel || mouseOverPlayButton || editing;
            if (isVisible == shouldBeVisible) {
                return;
            }
            
            // Show runs before the slide-in so the panel is active while it animates; sliding out
            // plays backwards without calling Hide.
            if (shouldBeVisible && !IsShown()) {
                Show();
            }
            
            Animate(shouldBeVisible ? 1 : -1);
            isVisible = shouldBeVisible;
        }
        
        /// <summary>
        /// Direction -1 plays backwards when the sequence is running forward or idle. Direction 1
        /// reverses a backward run, or restarts from the beginning when idle. A forward run already
        /// in progress is left alone.
        /// </summary>
        private void Animate(int direction) {
            EnsureSequence();
            switch (direction) {
                case -1:
                    if (pullSequence.IsPlaying() && !pullSequence.isBackwards
                        || !pullSequence.IsPlaying()) {
                        pullSequence.PlayBackwards();
                    }
                    
                    break;
                
                case 1:
                    if (pullSequence.IsPlaying() && pullSequence.isBackwards) {
                        pullSequence.PlayForward();
                    } else if (!pullSequence.IsPlaying()) {
                        pullSequence.Restart();
                    }
                    
                    break;
            }
        }
        
        private void EnsureSequence() {
            if (pullSequence != null) {
                return;
            }

            // Built lazily and reused: it slides the RectTransform's anchored X to 0 over 0.5
            // seconds, starting from whatever X the panel has when the sequence is first created.
            pullSequence = DOTween.Sequence()
                .Join(RectTransform.DOAnchorPosX(0, 0.5f, false))
                .SetAutoKill(false)
                .OnKill(() => {
                    pullSequence = null;
                });
        }
    }
}
