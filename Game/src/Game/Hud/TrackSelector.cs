/*
 * Shows one button for each of track numbers 1 to 11 of the assigned Station and hides buttons for
 * tracks the station lacks. Each frame, it decides whether each shown button is clickable from the
 * Interactable flag and the trackInteractable callback. It also switches on the explanatory
 * tooltip of disabled buttons and attaches the blinker to a highlighted clickable button. Init
 * supplies the three callbacks and must run before Update meets a non-null Station. ChooseTrack
 * maps a pressed button back to its track number and reports it through trackClicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Train;
using Game.Board;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using JetBrains.Annotations;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud {
    public class TrackSelector : MonoBehaviour {
        /// <summary>
        /// Track number, not list index, of the button the blinker is attached to; -1 means no
        /// button blinks.
        /// </summary>
        private int blinkingButton = -1;
        private Blinker blinker;
        private Func<Track, int, bool> trackInteractable;
        public Colors Colors;
        private Tooltip[] disabledButtonsTooltips;

        public bool Interactable = true;
        private Predicate<int> trackHighlighted;

        [HideInInspector]
        public List<MultiTargetButton> TrackButtons;
        private Action<int> trackClicked;

        public Station Station { get; set; }

        void Awake() {
            blinker = gameObject.AddComponent<Blinker>();
            // List order defines track numbers: index i is track i+1, as both Update and
            // ChooseTrack assume.
            TrackButtons = GetComponentsInChildren<MultiTargetButton>().ToList();
            // Tooltips are paired with buttons by the same index, so their child order must follow
            // the buttons.
            disabledButtonsTooltips = GetComponentsInChildren<Tooltip>();
        }

        void OnEnable() {
            // Read from the shared context on each enable; Update hands it to ColorableButton for
            // the blink colours.
            Colors = Ctx.Deps.Colors;
        }

        void OnDisable() {
            // Detaches the blink so a disabled selector leaves blinkingButton reset to -1.
            EnsureNotBlinking();
        }

        public void Init(Func<Track, int, bool> trackInteractable, Predicate<int> trackHighlighted, Action<int> trackClicked) {
            this.trackInteractable = trackInteractable;
            this.trackHighlighted = trackHighlighted;
            this.trackClicked = trackClicked;
        }

        void Update() {
            var anyTrackHighlighted = false;
            // Always walks 11 slots, so TrackButtons and disabledButtonsTooltips need at least 11
            // entries each. Example: a station with tracks 1, 2 and 4 shows buttons 0, 1 and 3 and
            // hides the other eight.
            for (var i = 0; i < 11; i++) {
                var trackNr = i + 1;
                if (Station != null && Station.Tracks.ContainsKey(trackNr)) {
                    var track = Station.Tracks[trackNr];
                    TrackButtons[i].interactable = Interactable && trackInteractable(track, trackNr);
                    // The tooltip is on exactly when the button is not clickable, so it only
                    // explains disabled tracks.
                    disabledButtonsTooltips[i].enabled = !Interactable || !trackInteractable(track, trackNr);
                    SetButtonVisibility(TrackButtons[i], true);
                    if (TrackButtons[i].interactable && trackHighlighted(trackNr)) {
                        anyTrackHighlighted = true;
                        // The blinker is only re-targeted when the highlighted track changes, so a
                        // steady highlight keeps its animation instead of restarting it every
                        // frame.
                        if (blinkingButton != trackNr) {
                            EnsureNotBlinking();
                            blinker.Colorable = new ColorableButton(TrackButtons[i], Colors);
                            blinker.TargetGraphic = TrackButtons[i].image;
                            blinker.EnsureBlinking();
                            blinkingButton = trackNr;
                        }
                    }
                } else {
                    SetButtonVisibility(TrackButtons[i], false);
                }
            }

            // No clickable highlighted button this frame, so any blink left from an earlier frame
            // is stopped.
            if(!anyTrackHighlighted) {
                EnsureNotBlinking();
            }
        }

        [UsedImplicitly]
        public void ChooseTrack(MultiTargetButton button) {
            // Reverse of the index mapping: the button at index 2 gives track 3, and a button not
            // in the list gives 0.
            int trackNr = TrackButtons.IndexOf(button) + 1;
            trackClicked(trackNr);
        }

        void SetButtonVisibility(Component button, bool visible) {
            // Checking activeSelf first avoids calling SetActive every frame for buttons whose
            // state is unchanged.
            if (button.gameObject.activeSelf != visible)
                button.gameObject.SetActive(visible);
        }

        public void EnsureNotBlinking() {
            // Guards calls made before Awake has added the blinker.
            if (blinker == null) {
                return;
            }



            blinker.EnsureNotBlinking();
            blinkingButton = -1;
        }
    }
}
