/*
 * HUD view that shows the game clock and the time-speed buttons, keeps the highlighted button and
 * an FMOD time_multiplier parameter in step with the time controller, and turns keyboard and
 * button input into controller calls with click sounds. Each UI update reads the controller:
 * rush-hour levels either run a countdown flip animation or show real play time, other levels show
 * the time of day. Whenever the multiplier changes, the matching button is re-highlighted and the
 * sound parameter updated. Input handlers and the Set button methods change the controller, while
 * the plain highlight methods only redraw, so the display follows the controller rather than the
 * click.
 */
using System;
using System.Globalization;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Game.Controller;
using Game.Hud.Score;
using Game.Level;
using UIElements;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Time
{
    public class TimePanel : AbstractUiView
    {
        [SerializeField] private BenchmarkTimePanel benchmarkTimePanel;
        [Header("Time Elements")]
        [SerializeField] private TextMeshProUGUI timeTextHHMM;
        [SerializeField] private TextMeshProUGUI timeTextSS;
        [SerializeField] private TextMeshProUGUI timeIcon;
        [Space]
        [SerializeField] private TimeFlipper timeFlipper;
        [Header("Time Buttons")]
        [SerializeField] private NormalButton pauseTimeButton;
        [SerializeField] private NormalButton normalTimeButton;
        [SerializeField] private NormalButton fast5TimeButton;
        [SerializeField] private TextMeshProUGUI fast5TimeButtonText;
        [SerializeField] private NormalButton fast15TimeButton;
        [SerializeField] private TextMeshProUGUI fast15TimeButtonText;
        [SerializeField] private NormalButton fast25TimeButton;
        [SerializeField] private TextMeshProUGUI fast25TimeButtonText;
        [Space]
        [SerializeField] private StudioEventEmitter pauseTimeButtonSound;
        [SerializeField] private StudioEventEmitter normalTimeButtonSound;
        [SerializeField] private StudioEventEmitter fast5TimeButtonSound;
        [SerializeField] private StudioEventEmitter fast15TimeButtonSound;
        [SerializeField] private StudioEventEmitter fast25TimeButtonSound;

        private const string StoppedTimeIcon = "\uF28D";
        private const string RunningTimeIcon = "\uF017";

        /// <summary>
        /// True while the rush-hour flip animation is on screen; lets the flipper setup and text
        /// swap happen only on the frame the state changes.
        /// </summary>
        private bool animatedTimeWasLastShown = false;
        private TimeSpan startOfTime = TimeSpan.Zero;
        /// <summary>
        /// Running pause fade of the sound parameter, if any; it is killed before any new write so
        /// two writers never overlap.
        /// </summary>
        private Sequence zeroTween;
        /// <summary>
        /// Resolved once in Awake from the parameter name and reused for every later get and set.
        /// </summary>
        private PARAMETER_ID timeMultiplierParamID;

        protected override void Awake()
        {
            base.Awake();

            // Gives the normal-speed button its initial highlight; later highlights follow the
            // controller's multiplier in OnUiUpdate.
            if (normalTimeButton != null)
            {
                TimeNormal(); // Should be safe with null check.
            }

            FMOD.Studio.PARAMETER_DESCRIPTION timeMultiplierDescription;
            RuntimeManager.StudioSystem.getParameterDescriptionByName("time_multiplier", out timeMultiplierDescription);
            timeMultiplierParamID = timeMultiplierDescription.id;

            // Fills the speed button labels at startup; later changes arrive through the
            // SettingsChanged event.
            SettingsChanged();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            Deps.InputActions.TimeControls.Time5.Enable();

            Deps.InputActions.TimeControls.CycleTimeSpeedForwards.performed += OnTimeCycleForwards;
            Deps.InputActions.TimeControls.CycleTimeSpeedBackwards.performed += OnTimeCycleBackwards;
            Deps.InputActions.TimeControls.TimeZeroToggle.performed += OnToggleTimeZero;
            Deps.EventManager.SettingsChanged += SettingsChanged;

            // Speed keys start detached in construction mode; OnInteractionModeChanged attaches or
            // detaches them afterwards.
            if (!Deps.ConstructionController.InConstructionMode)
            {
                ListenForTimeControls();
            }

            Deps.EventManager.InteractionModeChanged += OnInteractionModeChanged;
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            Deps.InputActions.TimeControls.Time5.Disable();

            Deps.InputActions.TimeControls.CycleTimeSpeedForwards.performed -= OnTimeCycleForwards;
            Deps.InputActions.TimeControls.CycleTimeSpeedBackwards.performed -= OnTimeCycleBackwards;
            Deps.InputActions.TimeControls.TimeZeroToggle.performed -= OnToggleTimeZero;
            Deps.EventManager.SettingsChanged -= SettingsChanged;

            StopListeningForTimeControls();

            Deps.EventManager.InteractionModeChanged -= OnInteractionModeChanged;
        }

        private void SettingsChanged()
        {
            // Labels show the configured multipliers in the current culture with an x suffix, e.g.
            // a multiplier of 5 reads 5x.
            fast5TimeButtonText.text = PlayerSettings.GetTimeSpeed2Multiplier().ToString(CultureInfo.CurrentCulture) + "x";
            fast15TimeButtonText.text = PlayerSettings.GetTimeSpeed3Multiplier().ToString(CultureInfo.CurrentCulture) + "x";
            fast25TimeButtonText.text = PlayerSettings.GetTimeSpeed4Multiplier().ToString(CultureInfo.CurrentCulture) + "x";
        }

        private void OnInteractionModeChanged()
        {
            GameController.GameMode gameMode = Deps.GameController.CurrentGameMode;

            // In building or buying modes only the direct speed keys are detached; the cycle and
            // pause-toggle keys stay attached.
            if (gameMode == GameController.GameMode.Building || gameMode == GameController.GameMode.Buying)
            {
                StopListeningForTimeControls();
            }
            else
            {
                // Detach then re-attach, so the speed keys end up attached once whatever the
                // previous mode was.
                StopListeningForTimeControls();
                ListenForTimeControls();
            }
        }

        private void ListenForTimeControls()
        {
            Deps.InputActions.TimeControls.TimeNormal.performed += OnTimeNormal;
            Deps.InputActions.TimeControls.Time5.performed += OnTime5;
            Deps.InputActions.TimeControls.Time15.performed += OnTime15;
            Deps.InputActions.TimeControls.Time25.performed += OnTime25;
        }

        private void StopListeningForTimeControls()
        {
            Deps.InputActions.TimeControls.TimeNormal.performed -= OnTimeNormal;
            Deps.InputActions.TimeControls.Time5.performed -= OnTime5;
            Deps.InputActions.TimeControls.Time15.performed -= OnTime15;
            Deps.InputActions.TimeControls.Time25.performed -= OnTime25;
        }

        /// <summary>
        /// Starts at -1 so the first update counts as a change for any non-negative multiplier and
        /// syncs highlight and sound parameter.
        /// </summary>
        private float lastMultiplier = -1;

        protected override void OnUiUpdate()
        {
            // With no current level the null-conditional comparison is false and the time-of-day
            // branch runs.
            if (Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                if (Deps.WavesScore.AnimationInProgress)
                {
                    if (!animatedTimeWasLastShown)
                    {
                        // The flipper is initialised with one hour minus the animated time
                        // (animated 00:20:00 gives 00:40:00), then flipped toward zero with the
                        // animated time as the custom start.
                        timeFlipper.InitTimeFlipper(TimeSpan.FromHours(1) - Deps.WavesScore.AnimatedTime);

                        timeTextHHMM.gameObject.SetActive(false);
                        timeTextSS.gameObject.SetActive(false);
                        timeFlipper.gameObject.SetActiveWithCheck(true);

                        // Started only on the first frame of the animation, while
                        // animatedTimeWasLastShown is still false.
                        StartCoroutine(timeFlipper.FlipToTime(TimeSpan.Zero, false, DigitFlipper.DigitAnimationStyle.EnumerateDown, customStartTime: Deps.WavesScore.AnimatedTime));
                    }

                    animatedTimeWasLastShown = true;
                }
                else
                {
                    // Outside the animation, rush-hour levels show real play time rather than time
                    // of day.
                    SetTime(Deps.GameControllers.TimeController.RealPlayTime);

                    // Text objects are restored only on the frame the animation ends.
                    if (animatedTimeWasLastShown)
                    {
                        timeTextHHMM.gameObject.SetActive(true);
                        timeTextSS.gameObject.SetActive(true);
                        timeFlipper.gameObject.SetActiveWithCheck(false);
                    }

                    animatedTimeWasLastShown = false;
                }
            }
            else
            {
                // Rebuilt from hours, minutes and seconds, so days and sub-second parts are
                // dropped; a negative result gets one day added. Example: -00:30:00 gives
                // TimeSpan(0, -30, 0), which becomes 23:30:00; 1.02:15:40 becomes 02:15:40.
                TimeSpan currentTime = new TimeSpan(Deps.GameControllers.TimeController.CurrentTime.Hours, Deps.GameControllers.TimeController.CurrentTime.Minutes, Deps.GameControllers.TimeController.CurrentTime.Seconds);
                currentTime = currentTime < TimeSpan.Zero ? currentTime.Add(TimeSpan.FromDays(1)) : currentTime;
                SetTime(currentTime);
            }

            // The icon reflects whether the controller reports time running, independent of the
            // multiplier handling below.
            timeIcon.text = Deps.GameControllers.TimeController.IsTimeRunning() ? RunningTimeIcon : StoppedTimeIcon;

            // Runs only when the multiplier changed since the last update, so highlight and sound
            // are not redone every frame.
            if (lastMultiplier != Deps.GameControllers.TimeController.TimeMultiplier)
            {
                if (Deps.GameControllers.TimeController.TimeMultiplier == 0.0f)
                {
                    TimePause();
                }
                else if (Deps.GameControllers.TimeController.TimeMultiplier == 1.0f)
                {
                    TimeNormal();
                }
                else if (Deps.GameControllers.TimeController.TimeMultiplier == TimeController.Time2Multiplier)
                {
                    Time5();
                }
                else if (Deps.GameControllers.TimeController.TimeMultiplier == TimeController.Time3Multiplier)
                {
                    Time15();
                }
                else if (Deps.GameControllers.TimeController.TimeMultiplier == TimeController.Time4Multiplier)
                {
                    Time25();
                }
                else
                {
                    // A multiplier matching none of the known speeds highlights the normal button.
                    TimeNormal();
                }

                const float fadeDuration = 0.2f;
                const float pauseDuration = 0.8f;

                float previous = lastMultiplier;
                lastMultiplier = Deps.GameControllers.TimeController.TimeMultiplier;

                // Only a drop from a running speed to zero fades: the parameter tweens to 1 over
                // 0.2 s, then eases (InQuad) to 0 over 0.8 s. The initial -1 is not above 0, so
                // starting paused sets 0 directly.
                if (previous > 0 && lastMultiplier == 0f)
                {
                    zeroTween?.Kill();
                    zeroTween = DOTween.Sequence()
                        .Append(DOTween.To(() =>
                        {
                            RuntimeManager.StudioSystem.getParameterByID(timeMultiplierParamID, out float value);
                            return value;
                        }, value =>
                        {
                            RuntimeManager.StudioSystem.setParameterByID(timeMultiplierParamID, value);
                        }, 1f, fadeDuration))
                        .Append(DOTween.To(() =>
                        {
                            RuntimeManager.StudioSystem.getParameterByID(timeMultiplierParamID, out float value);
                            return value;
                        }, value =>
                        {
                            RuntimeManager.StudioSystem.setParameterByID(timeMultiplierParamID, value);
                        }, 0, pauseDuration).SetEase(Ease.InQuad))
                        .SetLink(gameObject)
                        .OnKill(() => zeroTween = null)
                        .Play();
                }
                else
                {
                    // Any other change cancels a running fade first so it cannot overwrite the
                    // value written here.
                    zeroTween?.Kill();
                    RuntimeManager.StudioSystem.setParameterByID(timeMultiplierParamID, lastMultiplier);
                }
            }
        }

        /// <summary>
        /// Clears selection and highlight on all five buttons so each highlight method leaves
        /// exactly one lit.
        /// </summary>
        private void DeselectAll()
        {
            pauseTimeButton.OnDeselect(null);
            pauseTimeButton.ClearHighlight();

            normalTimeButton.OnDeselect(null);
            normalTimeButton.ClearHighlight();

            fast5TimeButton.OnDeselect(null);
            fast5TimeButton.ClearHighlight();

            fast15TimeButton.OnDeselect(null);
            fast15TimeButton.ClearHighlight();

            fast25TimeButton.OnDeselect(null);
            fast25TimeButton.ClearHighlight();
        }

        /// <summary>
        /// True while a text input box has focus; every key handler then returns early so typing
        /// does not change the speed.
        /// </summary>
        private bool CheckInput()
        {
            if (InputControl.InputController.IsInputBoxFocused())
            {
                return true;
            }

            return false;
        }

        private void OnTimeCycleForwards(InputAction.CallbackContext obj)
        {
            if (CheckInput())
            {
                return;
            }

            // The cycle keys always play the normal-speed sound, whichever speed the cycle lands
            // on.
            Deps.GameControllers.TimeController.CycleThroughTime(1);
            TimeNormalSound();
        }

        private void OnTimeCycleBackwards(InputAction.CallbackContext obj)
        {
            if (CheckInput())
            {
                return;
            }

            Deps.GameControllers.TimeController.CycleThroughTime(-1);
            TimeNormalSound();
        }

        private void OnToggleTimeZero(InputAction.CallbackContext callbackContext)
        {
            if (CheckInput())
            {
                return;
            }

            // The sound is chosen from the multiplier before the toggle: a running game plays the
            // pause sound, a paused one the normal sound.
            if (Deps.GameControllers.TimeController.TimeMultiplier != 0)
            {
                TimePauseSound();
            }
            else
            {
                TimeNormalSound();
            }

            Deps.GameControllers.TimeController.ToggleTimeZero();
        }

        private void OnTimeNormal(InputAction.CallbackContext callbackContext)
        {
            if (CheckInput())
            {
                return;
            }

            // Key handlers only change the controller and play a sound; the highlight follows on
            // the next UI update that sees the multiplier change.
            Deps.GameControllers.TimeController.TimeNormal();
            TimeNormalSound();
        }

        private void OnTime5(InputAction.CallbackContext callbackContext)
        {
            if (CheckInput())
            {
                return;
            }

            Deps.GameControllers.TimeController.Time5();
            Time5Sound();
        }

        private void OnTime15(InputAction.CallbackContext callbackContext)
        {
            if (CheckInput())
            {
                return;
            }

            Deps.GameControllers.TimeController.Time15();
            Time15Sound();
        }

        private void OnTime25(InputAction.CallbackContext callbackContext)
        {
            if (CheckInput())
            {
                return;
            }

            Deps.GameControllers.TimeController.Time25();
            Time25Sound();
        }

        public void SetTime(TimeSpan currentTimeOfDay)
        {
            // startOfTime takes the first time passed in; while it is still zero each call
            // overwrites it, so a first value of 00:00:00 does not stick.
            if (startOfTime.CompareTo(TimeSpan.Zero) == 0)
            {
                startOfTime = currentTimeOfDay;
            }

            // Text
            timeTextHHMM.text = Utils.StringUtils.TimeHHMM(currentTimeOfDay);
            // The custom TimeSpan format ss gives two-digit seconds, e.g. 07:05:09 yields 09.
            timeTextSS.text = string.Format("{0:ss}", currentTimeOfDay);
        }

        // Button methods

        public void TimePauseSet()
        {
            // Acts as a toggle: when paused it only resumes, with no sound; otherwise it sets zero
            // speed and plays the pause sound. The highlight is left to OnUiUpdate.
            if (Deps.GameControllers.TimeController.Paused)
            {
                Deps.GameControllers.TimeController.ResumeTime();
            }
            else
            {
                Deps.GameControllers.TimeController.TimeZero();
                TimePauseSound();
            }
        }

        public void TimePause()
        {
            DeselectAll();
            pauseTimeButton.Highlight();
        }

        public void TimeNormalSet()
        {
            // Unlike TimeNormal, which only redraws, this resumes time, sets the controller speed,
            // highlights and plays the click sound; the other Set methods follow the same steps.
            Deps.GameControllers.TimeController.ResumeTime();
            Deps.GameControllers.TimeController.TimeNormal();
            TimeNormal();
            TimeNormalSound();
        }

        public void TimeNormal()
        {
            // Highlight only; OnUiUpdate calls it for a multiplier of 1 or an unrecognised one.
            DeselectAll();
            normalTimeButton.Highlight();
        }

        public void Time5Set()
        {
            Deps.GameControllers.TimeController.ResumeTime();
            Deps.GameControllers.TimeController.Time5();
            Time5();
            Time5Sound();
        }

        public void Time5()
        {
            DeselectAll();
            fast5TimeButton.Highlight();
        }

        public void Time15Set()
        {
            Deps.GameControllers.TimeController.ResumeTime();
            Deps.GameControllers.TimeController.Time15();
            Time15();
            Time15Sound();
        }

        public void Time15()
        {
            DeselectAll();
            fast15TimeButton.Highlight();
        }

        public void Time25Set()
        {
            Deps.GameControllers.TimeController.ResumeTime();
            Deps.GameControllers.TimeController.Time25();
            Time25();
            Time25Sound();
        }

        public void Time25()
        {
            DeselectAll();
            fast25TimeButton.Highlight();
        }

        // Sound methods
        private void TimeNormalSound()
        {
            normalTimeButtonSound.Play();
        }

        private void TimePauseSound()
        {
            pauseTimeButtonSound.Play();
        }

        private void Time5Sound()
        {
            fast5TimeButtonSound.Play();
        }

        private void Time15Sound()
        {
            fast15TimeButtonSound.Play();
        }

        private void Time25Sound()
        {
            fast25TimeButtonSound.Play();
        }
    }
}
