/*
 * Plays full-screen story timelines one at a time, each bound to its own PlayableDirector. Every
 * Start method goes through StartIllustration, which records the active director, hides UI, blocks
 * input, stops game time and routes the camera to a render texture, then adds its own music and
 * sound. The matching Stop method undoes this through StopIllustration and winds down its tweens.
 * Skip, pause and resume act on whichever director is active. SavedIllustrationController stores
 * the active timeline's name and restarts that timeline on load.
 */
using System;
using System.Collections;
using Cinemachine;
using DG.Tweening;
using FMOD.Studio;
using FMODUnity;
using Game.Achievements;
using Game.Context;
using Game.Hud;
using Game.Narrations;
using Game.Story.Tutorial;
using Game.Story.Tutorial.EventBasedChapters;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Rendering.Universal;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

namespace Game
{
    public class IllustrationController : MonoBehaviour, IIllustrationController
    {
        [Header("Timelines")]
        public PlayableDirector OfficeIntroIllustrationTimeline;
        public PlayableDirector TrainArrivalIllustrationTimeline;
        public PlayableDirector JozicWatchIllustrationTimeline;
        public PlayableDirector JozicCreditsIllustrationTimeline;
        public PlayableDirector JozicOutIllustrationTimeline;
        public PlayableDirector FullTrainsIllustrationTimeline;
        public PlayableDirector JozicEndIllustrationTimeline;
        
        /// <summary>
        /// Target that BeforeAnyIllustration hands to the camera controller; OnDestroy releases it.
        /// </summary>
        public RenderTexture RenderTexture;

        public CinemachineVirtualCamera BlendCamera;
        public UiHider UiHider;
        public UnityEngine.GameObject SkipHintIcon;

        /// <summary>
        /// Intensity tween for the current illustration; each Start method overwrites it, so only
        /// the latest one can be completed or killed.
        /// </summary>
        private Tweener musicTween = null;
        private PlayableDirector activeDirector = null;
        /// <summary>
        /// Game time's stopped flag as it was before the illustration, restored afterwards so an
        /// already paused game stays paused.
        /// </summary>
        private bool beforeIllustrationTimeStoppedState = false;
        
        [SerializeField] private Transform trainForSound;
        [SerializeField] private EventReference trainSoundEvent;
        private Tweener trainTween;
        private EventInstance trainSoundInstance;
        
        private void Awake()
        {
            // Every timeline starts inactive; StartIllustration activates only the one being
            // played.
            OfficeIntroIllustrationTimeline.gameObject.SetActive(false);
            TrainArrivalIllustrationTimeline.gameObject.SetActive(false);
            JozicWatchIllustrationTimeline.gameObject.SetActive(false);
            JozicCreditsIllustrationTimeline.gameObject.SetActive(false);
            JozicOutIllustrationTimeline.gameObject.SetActive(false);
            FullTrainsIllustrationTimeline.gameObject.SetActive(false);
            JozicEndIllustrationTimeline.gameObject.SetActive(false);
        }

        public bool IsPlaying()
        {
            // Paused or stopped directors count as not playing.
            return activeDirector != null && activeDirector.state == PlayState.Playing;
        }

        private void BeforeAnyIllustration(string id)
        {
            Ctx.Deps.CameraController.EnableRenderTextureCamera(RenderTexture);
            // Cinemachine's brain follows the highest-priority live virtual camera, so 11 puts the
            // blend camera ahead of cameras with lower priority; AfterAnyIllustration drops it to
            // 0.
            BlendCamera.Priority = 11;
            UiHider?.HideAllUI();
            Ctx.Deps.InputController.DisableControls(true, true);
            if (Ctx.Deps.GameControllers != null)
            {
                // Reads StoppedInternal, not Stopped, and keeps it for AfterAnyIllustration; when
                // GameControllers is missing, time is left alone on both sides.
                beforeIllustrationTimeStoppedState = Ctx.Deps.GameControllers.TimeController.StoppedInternal;
                Ctx.Deps.GameControllers.TimeController.Stopped = true;
            }
            Ctx.Deps.EventManager.TriggerIllustrationStarted(id);
            Ctx.Deps.GameButtons?.CloseAll();
            Ctx.Deps.MenuController?.HideMainMenu();
        }
        
        /// <summary>
        /// Reverses BeforeAnyIllustration step by step, but does not reopen the game buttons or
        /// main menu it closed.
        /// </summary>
        public void AfterAnyIllustration(string id)
        {
            BlendCamera.Priority = 0;
            Ctx.Deps.CameraController.DisableRenderTextureCamera();
            UiHider?.ShowAllUI();
            Ctx.Deps.InputController.EnableControls();
            if (Ctx.Deps.GameControllers != null)
            {
                Ctx.Deps.GameControllers.TimeController.Stopped = beforeIllustrationTimeStoppedState;
            }
            Ctx.Deps.EventManager.TriggerIllustrationEnded(id);
        }

        private void StartIllustration(PlayableDirector director)
        {
            // activeDirector is set first; IsPlaying, skip, pause and the save snapshot all act on
            // it.
            activeDirector = director;
            // The director's GameObject name becomes the illustration ID sent with the started and
            // ended events.
            BeforeAnyIllustration(director.name);
            director.gameObject.SetActive(true);
            director.Play();
            SkipHintIcon.gameObject.SetActive(true);
            Ctx.Deps.CameraController.DisablePanning();
            Ctx.Deps.InputController.VibrateController(0.3f, 1000);
        }
        
        private void StopIllustration(PlayableDirector director)
        {
            // Restores UI, input and time before stopping the director and clearing
            // activeDirector.
            AfterAnyIllustration(director.name);
            director.Stop();
            director.gameObject.SetActive(false);
            activeDirector = null;
            SkipHintIcon.gameObject.SetActive(false);
            Ctx.Deps.CameraController.EnablePanning();
        }

        public void StopActiveIllustration()
        {
            if (activeDirector == null)
            {
                return;
            }

            StopIllustration(activeDirector);
        }

        public void SkipActiveIllustration()
        {
            if (activeDirector == null)
            {
                return;
            }

            // Moves the playhead to the end rather than stopping; StopIllustration is not called
            // here, so activeDirector stays set.
            activeDirector.time = activeDirector.duration;
        }

        public void PauseIllustration()
        {
            if (activeDirector == null)
            {
                return;
            }

            activeDirector.Pause();
            // UI comes back while paused and is hidden again in ResumeIllustration.
            UiHider?.ShowAllUI();
        }

        public void ResumeIllustration()
        {
            if (activeDirector == null)
            {
                return;
            }
            
            activeDirector.Resume();
            UiHider?.HideAllUI();
        }

        public void StartOfficeIntroIllustration()
        {
            StartIllustration(OfficeIntroIllustrationTimeline);
            Ctx.Deps.MusicController.StartOfficeAmbient();
            // The intro cuts instantly between cameras; StopOfficeIntroIllustration puts back a
            // one-second ease-in-out blend.
            Ctx.Deps.MainCamera.GetComponent<CinemachineBrain>().m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0);
        }

        public void StopOfficeIntroIllustration()
        {
            StopIllustration(OfficeIntroIllustrationTimeline);
            Ctx.Deps.MainCamera.GetComponent<CinemachineBrain>().m_DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.EaseInOut, 1f);
        }

        public void StartTrainArrivalIllustration()
        {
            StartIllustration(TrainArrivalIllustrationTimeline);
            Ctx.Deps.MusicController.EnsurePlaying();
            // The intensity override starts at 0.1, and the tween raises it to 5 over 12 seconds,
            // reading the current intensity as its start value.
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            Ctx.Deps.MusicController.StartOfficeAmbient();
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 12f).Play();
            
            trainSoundInstance = RuntimeManager.CreateInstance(trainSoundEvent);            
            // The speed parameter's ID is looked up once, so the tween can read and write it by ID
            // on each update.
            trainSoundInstance.getDescription(out FMOD.Studio.EventDescription eventDesc);
            eventDesc.getParameterDescriptionByName("speed", out FMOD.Studio.PARAMETER_DESCRIPTION param);
            PARAMETER_ID speedParamID = param.id;
            // Speed starts at 200, and the tween below brings it down to 5 over 20 seconds.
            trainSoundInstance.setParameterByName("speed", 200f);
            trainSoundInstance.setParameterByName("state", 2);
            trainSoundInstance.start();
            trainTween = DOTween.To(() =>
            {
                trainSoundInstance.getParameterByID(speedParamID, out var result);
                return result;
            }, value => trainSoundInstance.setParameterByID(speedParamID, value), 5f, 20f).Play();
        }

        public void StopTrainArrivalIllustration()
        {
            StopIllustration(TrainArrivalIllustrationTimeline);
            // Complete runs each tween to its end value before Kill discards it, so the last
            // setter calls land before the override is cleared at the end.
            musicTween?.Complete();
            musicTween?.Kill();
            trainTween?.Complete();
            Ctx.Deps.MusicController.StopStationAmbient();
            trainTween?.Kill();
            // isValid skips the stop and release when no sound instance exists; ALLOWFADEOUT lets
            // the event fade out, and release frees it once it has stopped.
            if (trainSoundInstance.isValid()) {
                trainSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                trainSoundInstance.release();
            }
            Ctx.Deps.MusicController.ClearIntensityOverride();
        }

        public void StartJozicWatchIllustration()
        {
            StartIllustration(JozicWatchIllustrationTimeline);
            Ctx.Deps.MusicController.EnsurePlaying();
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 12f).Play();
        }

        public void StopJozicWatchIllustration()
        {
            StopIllustration(JozicWatchIllustrationTimeline);
            musicTween?.Complete();
            musicTween?.Kill();
            Ctx.Deps.MusicController.ClearIntensityOverride();
            // Finishing this illustration unlocks its achievement.
            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryPocketWatch);
        }

        public void StartCreditsIllustration()
        {
            StartIllustration(JozicCreditsIllustrationTimeline);
            Ctx.Deps.MusicController.PlayByName("From Wanderlust to Dawn", 0f);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            Ctx.Deps.MusicController.StartOfficeAmbient();
            // Same ramp from 0.1 to 5 as the train arrival, but stretched over 70 seconds.
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 70f).Play();
        }

        public void StopCreditsIllustration()
        {
            StopIllustration(JozicCreditsIllustrationTimeline);
            musicTween?.Complete();
            musicTween?.Kill();
        }

        public void StartJozicOutIllustration()
        {
            StartIllustration(JozicOutIllustrationTimeline);
            Ctx.Deps.MusicController.PlayByName("Brittle Omens", 0f);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            Ctx.Deps.MusicController.StartOfficeAmbient();
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 70f).Play();
        }

        public void StopJozicOutIllustration()
        {
            StopIllustration(JozicOutIllustrationTimeline);
            musicTween?.Complete();
            musicTween?.Kill();
        }

        public void StartJozicEndIllustration()
        {
            StartIllustration(JozicEndIllustrationTimeline);
            Ctx.Deps.MusicController.PlayByName("A Heart Carried Homeward", 0f);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 70f).Play();
        }

        public void StopJozicEndIllustration()
        {
            StopIllustration(JozicEndIllustrationTimeline);
            musicTween?.Complete();
            musicTween?.Kill();
        }

        public void StartFullTrainsIllustration()
        {
            StartIllustration(FullTrainsIllustrationTimeline);
            Ctx.Deps.MusicController.PlayByName("Lower Locus", 0f);
            Ctx.Deps.MusicController.SetIntensityOverride(0.1f);
            // A 20-second ramp from 0.1 to 5.
            musicTween = DOTween.To(() => Ctx.Deps.MusicController.Intensity, value => Ctx.Deps.MusicController.SetIntensityOverride(value), 5f, 20f).Play();
        }

        public void StopFullTrainsIllustration()
        {
            // The chapter is told before the director stops; the null-conditional call lets this
            // run when that chapter isn't available.
            Ctx.Deps.StoryController.GetChapter<StoryS8P5Chapter>()?.IllustrationEnded();
            StopIllustration(FullTrainsIllustrationTimeline);
            musicTween?.Complete();
            musicTween?.Kill();
        }

        public void RushHour()
        {
            // Asks StoryS8P5Chapter to continue its story; GetChapter must find it, as the result
            // is used directly.
            Ctx.Deps.StoryController.GetChapter<StoryS8P5Chapter>().ContinueStory();
        }

        public void Hello()
        {
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("hello1"));
        }

        public void TrainArrivalCoffee()
        {
            // Like Contract below, relies on GetChapter returning the BeforeFirstTrainChapter.
            Ctx.Deps.StoryController.GetChapter<BeforeFirstTrainChapter>().Coffee();
        }

        public void Vibrate()
        {
            Ctx.Deps.InputController.VibrateController(0.3f, 100);
        }
        
        public void TrainBreaking()
        {
            StartCoroutine(BrakeVibration());
        }

        /// <summary>
        /// Rumbles the current gamepad in 14 pulses 0.3 seconds apart, about 4.2 seconds in all.
        /// Strength starts at 0.8 and drops 0.1 per pulse while above 0.2, so the later pulses stay
        /// near 0.2. Without a gamepad nothing happens.
        /// </summary>
        private IEnumerator BrakeVibration()
        {
            var vibrationCount = 0;
            var intensity = 0.8f;
            if (UnityEngine.InputSystem.Gamepad.current != null)
            {
                while (vibrationCount < 14)
                {
                    UnityEngine.InputSystem.Gamepad.current.SetMotorSpeeds(intensity, intensity);
                    yield return new WaitForSeconds(0.3f);
                    vibrationCount++;
                    if (intensity > 0.2f)
                    {
                        intensity -= 0.1f;
                    }
                }
            
                // Motors are stopped once all pulses have run.
                UnityEngine.InputSystem.Gamepad.current.ResetHaptics();
            }
        }
        
        public void TrainArrivalContract()
        {
            Ctx.Deps.StoryController.GetChapter<BeforeFirstTrainChapter>().Contract();
            // Ends the train arrival's music ramp early and hands intensity back to the music
            // controller.
            musicTween?.Complete();
            musicTween?.Kill();
            Ctx.Deps.MusicController.ClearIntensityOverride();
        }
        
        public void Stretch()
        {
            Ctx.Deps.NarrationController.Play(new NarrationDefinition("stretch2_end").Immediately());
        }

        private void OnDestroy()
        {
            // RenderTexture.active is the static, global active target. When one is set, the
            // camera is taken off the render texture, the active target is cleared and this
            // field's texture is released.
            if (RenderTexture.active != null)
            {
                Ctx.Deps.CameraController.DisableRenderTextureCamera();
                RenderTexture.active = null;
                RenderTexture.Release();
            }
        }

        [System.Serializable]
        public class SavedIllustrationController
        {
            /// <summary>
            /// GameObject name of the director playing at save time, or null when none is.
            /// </summary>
            private string currentlyPlayed;
            
            private SavedIllustrationController()
            {
            }
            
            public SavedIllustrationController(IllustrationController illustrationController)
            {
                currentlyPlayed = illustrationController.activeDirector?.name;
            }

            public void Load(IllustrationController illustrationController)
            {
                // Matches by timeline name in the order below and replays through the full Start
                // method, so music and sound are set up again. Only the name is stored, so no
                // playback time is restored, and a null or unknown name starts nothing.
                if (currentlyPlayed == illustrationController.OfficeIntroIllustrationTimeline.name)
                {
                    illustrationController.StartOfficeIntroIllustration();
                }
                else if (currentlyPlayed == illustrationController.TrainArrivalIllustrationTimeline.name)
                {
                    illustrationController.StartTrainArrivalIllustration();
                }
                else if (currentlyPlayed == illustrationController.JozicWatchIllustrationTimeline.name)
                {
                    illustrationController.StartJozicWatchIllustration();
                }
                else if (currentlyPlayed == illustrationController.JozicCreditsIllustrationTimeline.name)
                {
                    illustrationController.StartCreditsIllustration();
                }
                else if (currentlyPlayed == illustrationController.JozicOutIllustrationTimeline.name)
                {
                    illustrationController.StartJozicOutIllustration();
                }
                else if (currentlyPlayed == illustrationController.FullTrainsIllustrationTimeline.name)
                {
                    illustrationController.StartFullTrainsIllustration();
                }
                else if (currentlyPlayed == illustrationController.JozicEndIllustrationTimeline.name)
                {
                    illustrationController.StartJozicEndIllustration();
                }
            }
        }
    }
}
