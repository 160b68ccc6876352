/*
 * Queues voiceover narrations and plays them one at a time through an FMOD player, showing
 * localized subtitles as they go. Play enqueues a narration. Update starts the next one once the
 * game is loaded and the main menu is hidden, and StartPlaying sets it as current and applies its
 * time-speed constraint before a coroutine waits out the delay and starts audio and subtitles.
 * StopPlaying, or a matching StopPlayingAsync followed by the next Update, reaches
 * PlayingFinished, which clears state, lifts the constraint and raises the stopped event. Subtitle
 * timing is shared between Update, which counts down, and a coroutine that waits on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Game.Context;
using Game.Controller;
using Game.Hud.Notification;
using JetBrains.Annotations;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Game.Narrations {
    public class NarrationController : AbstractController, INarrationController {

        private const string SubtitlesKey = "subtitles_";
        
        /// <summary>
        /// Matches a timed subtitle line: leading digits (absolute milliseconds), a colon, then the
        /// text, e.g. "1500:Hello" gives 1500 and "Hello".
        /// </summary>
        private readonly Regex SubtitlesTiming = new Regex("([\\d]+):(.*)");
        private Notification subtitleNotification;
        private readonly Queue<Narration> narrationsToPlay = new Queue<Narration>();
        /// <summary>
        /// Every subtitle shown so far, kept until Clear; GetPlayedNarrationSubtitles returns this
        /// same list.
        /// </summary>
        private readonly List<string> playedNarrationSubtitles = new List<string>();
        [CanBeNull]
        private Narration playingNow;
        /// <summary>
        /// True from StartPlaying until StopPlaying or a matching StopPlayingAsync; Update treats
        /// it going false while a narration is current as the end of that narration.
        /// </summary>
        private bool fmodPlaying;

        public string SubtitlesForPlayingNow { get; private set; }

        protected override void Awake() {
            base.Awake();
            // Creates the player from the serialized event reference and looks up the narration
            // bus that StopAllSounds stops.
            fmodPlayer = new FmodNarrationPlayer(narrationEventName);
            soundsBus = FMODUnity.RuntimeManager.GetBus("bus:/Master/Sounds/Narration");
        }

        /// <summary>
        /// Returns null for a null definition. A PlayImmediately definition marks every queued
        /// narration as dequeued, empties the queue and ends the current one, so the new narration
        /// is the next to start.
        /// </summary>
        public Narration Play(NarrationDefinition narrationDefinition) {
            if (narrationDefinition == null) {
                return null;
            }
            if (narrationDefinition.PlayImmediately) {
                narrationsToPlay.ForEach(narration => { narration.Dequeued = true; });
                narrationsToPlay.Clear();
                StopPlaying();
            }
            Narration narration = new Narration(narrationDefinition.VoiceoverId, narrationDefinition.Delay, narrationDefinition.TimeSpeedConstraint, null);
            narrationsToPlay.Enqueue(narration);
            return narration;
        }

        /// <summary>
        /// Only checks the current narration, so if the queue is not empty the new one still waits
        /// behind it.
        /// </summary>
        public void PlayIfSilence(NarrationDefinition narrationDefinition) {
            if (playingNow != null) {
                return;
            }
            Play(narrationDefinition);
        }
        
        public void Stop(Narration narration) {
        }
        
        public bool IsPlaying(Narration narration) {
            return playingNow != null && playingNow == narration;
        }

        private void Update() {
            if (playingNow != null) {
                if (!Deps.MenuController.MainMenuShown) {
                    // Counts the subtitle wait down in milliseconds of frame time, paused while
                    // the main menu is shown; reaching zero releases DisplayMultipleSubtitles.
                    subtitleDuration = subtitleDuration - UnityEngine.Time.deltaTime * 1000f;
                    pauseSubtitle = subtitleDuration > 0;
                }
                
                // Audio has been stopped (see StopPlayingAsync), so the narration is finished on
                // this frame.
                if (!fmodPlaying) {
                    PlayingFinished();
                }
                return;
            }

            // Nothing is current but the flag is still set, so wait until it clears before
            // starting another.
            if (fmodPlaying) {
                return;
            }

            if (narrationsToPlay.Count == 0) {
                // nothing to play
                return;
            }
            
            //Start when ready.
            if (Deps.GameController == null
                || !Deps.GameController.Loaded
                || Deps.MenuController.MainMenuShown) {
                return;
            }

            StartPlaying(narrationsToPlay.Dequeue());
        }

        private void StartPlaying(Narration narration) {
            // Finished narrations are dropped without touching time speed or raising events.
            if (narration.Finished) {
                // nothing to play
                return;
            }
            if (narration.TimeSpeedConstraint != null) {
                Deps.GameControllers.TimeController.TimeSpeedConstraint = narration.TimeSpeedConstraint;
            }
            Debug.Log($"Playing narration: {narration.Voiceover}");

            Deps.EventManager.TriggerNarrationStarted(narration);

            // Set before the coroutine starts so Update neither finishes this narration nor starts
            // another during the delay.
            fmodPlaying = true;
            playingNow = narration;
            StartCoroutine(StartPlayingLate());
        }

        private IEnumerator StartPlayingLate() {
            // Delay is in seconds; WaitForSeconds counts scaled game time.
            if (playingNow.Delay > 0) {
                yield return new WaitForSeconds(playingNow.Delay);
            }
            fmodPlayer.PlayDialogue(playingNow.Voiceover);
            // Subtitles are looked up in the tutorial table under subtitles_ plus the voiceover id
            // and delivered to ShowSubtitles by callback.
            CachedLocalizedString cachedLocalizedString =
                new CachedLocalizedString((string)Ctx.Deps.LocalizationController.TutorialTableReference, SubtitlesKey + playingNow.Voiceover);
            cachedLocalizedString.FillLocalizedStringOnce(ShowSubtitles);
        }

        private void ShowSubtitles(string subtitles) {
            var lines = subtitles.Split('\n')
                .Select(line => line.Trim())
                .Where(line => !string.IsNullOrWhiteSpace(line))
                .ToList();
            
            // Lines are trimmed and blank ones dropped first; for empty or blank text All is true
            // on the empty list, so nothing is shown.
            if(lines.All(line => SubtitlesTiming.IsMatch(line))) {
                // every line carries its own timing
                StartCoroutine(DisplayMultipleSubtitles(lines));
                return;
            }
            
            // Otherwise the whole text, untrimmed, is shown at once.
            SubtitlesForPlayingNow = subtitles;
            playedNarrationSubtitles.Add(SubtitlesForPlayingNow);
        }

        public List<string> GetPlayedNarrationSubtitles() {
            return this.playedNarrationSubtitles;
        }

        /// <summary>
        /// Timings are absolute from the first line, so each wait is the difference from the
        /// previous one: "0:A", "2000:B", "3500:C" shows A at once, B after 2000 ms and C 1500 ms
        /// later. A timing lower than the previous one gives no wait.
        /// </summary>
        private IEnumerator DisplayMultipleSubtitles(List<string> lines) {
            int currentMilis = 0;

            foreach(var line in lines) {
                // A timing too large for int fails to parse and ends the sequence.
                if (!Int32.TryParse(SubtitlesTiming.Match(line).Groups[1].ToString(), out var absoluteDelay))
                    break;
                var text = SubtitlesTiming.Match(line).Groups[2].ToString();
                subtitleDuration = absoluteDelay - currentMilis;
                pauseSubtitle = subtitleDuration > 0;
                while(pauseSubtitle)//Now we graciously wait
                    yield return null;
                currentMilis = absoluteDelay;
                SubtitlesForPlayingNow = text;
                playedNarrationSubtitles.Add(SubtitlesForPlayingNow);
            }
        }

        public void StopPlaying()
        {
            // Stops audio and ends the narration at once instead of waiting for Update.
            fmodPlayer.StopDialogue();
            fmodPlaying = false;
            PlayingFinished();
        }
        
        private IEnumerator DisplaySubtitle(int delaySeconds, string text) {
            yield return new WaitForSeconds(delaySeconds);
        }

        /// <summary>
        /// Shared with Update: the coroutine sets the wait and spins until the countdown in Update
        /// clears pauseSubtitle.
        /// </summary>
        private bool pauseSubtitle;
        private float subtitleDuration;

        /// <summary>
        /// Only clears the flag when the key matches the current voiceover; the narration itself
        /// ends on the next Update.
        /// </summary>
        public void StopPlayingAsync(string key) {
            if (playingNow?.Voiceover == key) {
                fmodPlaying = false;
            }
        }

        /// <summary>
        /// Searches the current narration first, then the queue; returns null if neither matches.
        /// </summary>
        public Narration GetNarrationByUuid(string uuid) {
            if (playingNow != null && playingNow.Uuid == uuid) {
                return playingNow;
            }
            return narrationsToPlay.FirstOrDefault(narration => narration.Uuid == uuid);
        }
        
        private void PlayingFinished() {
            // Runs even when nothing is current; StopAllCoroutines also cancels a pending delay or
            // a timed subtitle sequence.
            SuppressAllSubtitles();
            if (playingNow == null) {
                // nothing to do
                return;
            }
            Narration playingFinished = playingNow;
            playingNow = null; //set this early to avoid callbacks changing this from playingFinished event.
            SubtitlesForPlayingNow = null;

            playingFinished.Finished = true;
            // Only lifts the time speed constraint when this narration applied one.
            if (playingFinished.TimeSpeedConstraint != null) {
                Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
            }
            Deps.EventManager.TriggerNarrationStopped(playingFinished);

        }

        private void SuppressAllSubtitles()
        {
            subtitleNotification?.Dismiss(0, playSuccessSound: false);
            StopAllCoroutines();
        }

        public void Clear() {
            // Stops everything on the narration bus, then ends the current narration and drops the
            // queue and the subtitle history.
            StopAllSounds();
            if (playingNow != null) {
                StopPlaying();
            }
            subtitleNotification?.Dismiss(0, playSuccessSound: false);
            narrationsToPlay.Clear();
            playedNarrationSubtitles.Clear();
        }

        private void OnDestroy() {
            this.StopAllSounds();
        }

        public void StopAllSounds() {
            // Lets events on the narration bus fade out rather than cutting them off.
            this.soundsBus.stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// Pauses audio only; the subtitle countdown in Update keeps running unless the main menu
        /// is shown.
        /// </summary>
        public void PausePlaying() {
            if (playingNow == null) {
                return;
            }
            fmodPlayer.PauseDialogue();
        }

        public void ResumePlaying() {
            if (playingNow == null) {
                return;
            }
            fmodPlayer.ResumeDialoge();
        }
        
        public FMODUnity.EventReference narrationEventName;
        private FmodNarrationPlayer fmodPlayer;
        private FMOD.Studio.Bus soundsBus;
        
        /// <summary>
        /// Snapshot in play order: the current narration first, then the queue, so an interrupted
        /// narration comes back as the first entry.
        /// </summary>
        [Serializable]
        public class SavedNarrationController {

            private readonly List<Narration.SavedNarration> narrationsToPlay = new List<Narration.SavedNarration>();
            private ISet<string> enqueuedNarrationDefinitions;

            private SavedNarrationController() { }

            public SavedNarrationController(INarrationController controller) {
                NarrationController narrationController = (NarrationController)controller;
                if (narrationController.playingNow != null) {
                    narrationsToPlay.Add(new Narration.SavedNarration(narrationController.playingNow));
                }
                foreach (Narration narration in narrationController.narrationsToPlay) {
                    narrationsToPlay.Add(new Narration.SavedNarration(narration));
                }
            }

            public void Load(INarrationController controller) {
                NarrationController narrationController = controller as NarrationController;
                // Appends the restored narrations behind anything already queued.
                narrationsToPlay.Select(savedNarration => savedNarration.Load()).ForEach(narrationController.narrationsToPlay.Enqueue);
            }
        }
    }
}
