/*
 * Runs background music, the two ambience loops and the bus volumes through FMOD, as a singleton
 * that survives scene changes. Update polls the current MusicTrack. When it ends, StopPlaying
 * remembers the track and the mix, and a time for the next check is set. ChooseRandomTrack then
 * either records the finished track, stays silent, or starts a random playable track under a
 * randomly chosen mix. ChangeMixTo decides which of the five numbered layers form mainLayer and
 * how loud they are; contract and schedule events, focus view and the intensity setters then
 * adjust those layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Game.Context;
using Game.Music;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Game
{
    public class MusicController : MonoBehaviour, IMusicController
    {
        public enum MixType
        {
            Default,
            SoloLayer,
            MultiLayer,
            Silent,
            Custom
        }

        /// <summary>
        /// Set by the first instance to wake. Later copies destroy themselves, and Update ignores
        /// any object that is not this one.
        /// </summary>
        public static MusicController Instance;

        public bool DoNotStopOnClear { get; set; }
        public string TrackName => currentTrack?.TrackName;
        /// <summary>
        /// Reads as 0 and drops writes while no track is current, so a mix change made before any
        /// track starts leaves nothing behind.
        /// </summary>
        public float Intensity
        {
            get => currentTrack?.Intensity ?? 0;
            private set
            {
                if (currentTrack == null)
                    return;
                currentTrack.Intensity = value;
            }
        }
        /// <summary>
        /// This also scales the random pauses: up to 60 s after a solo mix, 20 to 60 s otherwise,
        /// and up to 120 s for silence chosen after a non-solo mix.
        /// </summary>
        public int PauseBetweenTracks => 60; // in seconds
        public bool IsPlaying => playing;
        public bool IntensityOverride { get; private set; }
        public MixType CurrentMix { get; private set; }

        private const float InitialIntensity = 0.3f;
        private const float InitialForSolo = 0.55f;
        private const float InitialForMulti = 0.6f;
        /// <summary>
        /// A value of -1 means nothing is saved; otherwise it holds the focus layer's intensity
        /// from before focus view was enabled.
        /// </summary>
        private float beforeFocus = -1;

        public EventReference OfficeAmbient;
        private EventInstance officeAmbient;

        public EventReference StationAmbient;
        private EventInstance stationAmbient;

        public List<MusicTrack> AvailableTracks;
        private MusicTrack currentTrack;
        /// <summary>
        /// The track that just finished. The next ChooseRandomTrack call uses it up by recording
        /// its name and clearing it, instead of picking music.
        /// </summary>
        private MusicTrack lastTrack;

        private bool playing;
        /// <summary>
        /// The mix in force when the last track stopped or a pick was made; it selects which branch
        /// ChooseRandomTrack draws from.
        /// </summary>
        private MixType lastCustomMix;
        /// <summary>
        /// While nothing plays, Update asks for a new track once Time.time passes this value.
        /// </summary>
        private float nextCheckForTrack;
        private float cantEvolveBefore;
        private bool paused;
        private FMOD.Studio.PARAMETER_ID reverbParameterID;
        private string lastTrackName;
        public bool IsPaused => paused;
        public bool Looping { get; set; }

        /// <summary>
        /// Layers 1 to 5 that the current mix treats as its main voices; the default mix never
        /// assigns this array.
        /// </summary>
        int[] mainLayer;
        int randomLayer;
        /// <summary>
        /// Clear and the end of focus view set this to -1, and ContractAccepted does nothing while
        /// it holds that value.
        /// </summary>
        int focusLayer;

        protected void Awake()
        {
            if (Instance == null)
            {
                DontDestroyOnLoad(gameObject);
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            // The reverb parameter id is looked up once, so SetReverb can set it by id afterwards.
            RuntimeManager.StudioSystem.getParameterDescriptionByName("reverb", out var description);
            reverbParameterID = description.id;

            if (AvailableTracks == null) // null in tests
            {
                Debug.LogWarning("MusicController.AvailableTracks is null. Should be seen only in tests");
                return;
            }

            // Before the story starts, the named track plays under the current mix. Afterwards a
            // random pick is made and its mix is replaced by Default, while lastCustomMix keeps
            // the mix that was picked.
            if (!PlayerSettings.HasStoryStarted())
            {
                PlayByName("Recollection");
            }
            else
            {
                ChooseRandomTrack();
                ChangeMixTo(MixType.Default);
            }


            // The duplicate and test paths return before this point, so they create no ambient
            // instances; nothing here starts them.
            officeAmbient = RuntimeManager.CreateInstance(OfficeAmbient);
            stationAmbient = RuntimeManager.CreateInstance(StationAmbient);
        }

        private void OnEnable()
        {
            // These subscriptions mirror OnDisable exactly, so a disabled controller hears no
            // contract or schedule events.
            Ctx.Deps.EventManager.ContractAccepted += ContractAccepted;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.ContractAccepted -= ContractAccepted;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
        }

        private void ContractAccepted(Contract.Contract contract)
        {
            // Ignored until the game has loaded, and while focus state is cleared.
            if (!Ctx.Deps.GameController.Loaded || focusLayer == -1)
                return;

            if (CurrentMix is MixType.SoloLayer or MixType.MultiLayer)
            {
                // In layered mixes there is a 30% chance to add the focus layer to mainLayer at
                // solo level and cut the office ambience; in the default mix there is a 10% chance
                // to try Evolve, which is still subject to its cooldown.
                if (UnityEngine.Random.value > 0.7f)
                {
                    AddNewLayer(focusLayer, initialIntensity: InitialForSolo);
                    officeAmbient.stop(STOP_MODE.IMMEDIATE);
                }

                return;
            }
                
            if (CurrentMix == MixType.Default && UnityEngine.Random.value > 0.9f) Evolve();
        }

        public void MuteButMusic()
        {
            // Mutes every listed sound bus but leaves the music bus as it was.
            SetMute(true, silenceMusic: true);
        }

        public void UnMuteButMusic()
        {
            SetMute(false, silenceMusic: true);
        }

        public void EnsurePlaying(string trackName = null)
        {
            if (!playing)
            {
                // When idle without a name, ChooseRandomTrack may only record the last track or
                // choose silence, so music does not always start immediately.
                if (trackName != null) PlayByName(trackName);
                else ChooseRandomTrack();
            }
            else
            {
                // A running track is replaced only when a different name is given; an unknown name
                // falls back to the first track through PlayByName.
                if (trackName != null && currentTrack.TrackName != trackName)
                    PlayByName(trackName);
            }
        }

        /// <summary>
        /// Grows mainLayer by one by copying the array; for example, {2,4} plus 5 gives {2,4,5}. A
        /// layer that is already present keeps its current intensity.
        /// </summary>
        private void AddNewLayer(int layer, float initialIntensity = InitialForSolo)
        {
            if(mainLayer.Contains(layer))
                return;
            
            var newLayer = new int[mainLayer.Length + 1];
            mainLayer.CopyTo(newLayer,0);
            newLayer[^1] = layer;
            mainLayer = newLayer;
            SetLayerIntensity(layer, initialIntensity);
        }

        public void AddLayer(float intensity, int? newLayer = null)
        {
            // The upper bound of Random.Range is exclusive, so layers are 1 to 5 and a length of 5
            // leaves nothing to add; otherwise draws repeat until a layer not yet in mainLayer
            // comes up.
            if (mainLayer.Length == 5)
                return;

            if (!newLayer.HasValue)
            {
                newLayer = UnityEngine.Random.Range(1, 6);
                while (mainLayer.Contains(newLayer.Value))
                    newLayer = UnityEngine.Random.Range(1, 6);
            }
            
            AddNewLayer(newLayer.Value, intensity);
        }

        private void TrainScheduleFinished(object[] _)
        {
            // Acts only on levels scored by Score. The odds match ContractAccepted, but a random
            // layer is added at multi-layer level instead of the focus layer.
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != Level.ScoringModel.Score)
                return;
            
            if (CurrentMix is MixType.SoloLayer or MixType.MultiLayer)
            {
                if (UnityEngine.Random.value > 0.7f)
                {
                    AddLayer(InitialForMulti);
                }

                return;
            }
            
            if (CurrentMix == MixType.Default && UnityEngine.Random.value > 0.9f) Evolve();
        }

        public void SetLayerIntensity(int layer, float intensity)
        {
            if (currentTrack != null)
                currentTrack.SetLayerIntensity(layer, intensity);
        }

        public float GetLayerIntensity(int layer)
        {
            return currentTrack == null ? 0 : currentTrack.GetLayerIntensity(layer);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus mutes everything, music included, only when the player chose background
            // muting; regaining focus always unmutes.
            var muteOnFocusLost = !hasFocus && PlayerSettings.GetMuteOnBackground();
            SetMute(muteOnFocusLost);
        }

        private void SetMute(bool mute, bool silenceMusic = false)
        {
            var uiBus = RuntimeManager.GetBus("bus:/Master/Sounds/UI");
            uiBus.setMute(mute);

            // With silenceMusic set, the music bus is skipped entirely and keeps its own mute
            // state.
            if (!silenceMusic)
                RuntimeManager.GetBus("bus:/Master/Music").setMute(mute);

            var alertsBus = RuntimeManager.GetBus("bus:/Master/Sounds/Alerts");
            alertsBus.setMute(mute);

            var ambientBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ambient");
            ambientBus.setMute(mute);
            
            var dispatcherBus = RuntimeManager.GetBus("bus:/Master/Sounds/Dispatcher");
            dispatcherBus.setMute(mute);

            var narrationBus = RuntimeManager.GetBus("bus:/Master/Sounds/Narration");
            narrationBus.setMute(mute);
        }

        private void Start()
        {
            UpdateVolumes();
        }

        /// <summary>
        /// Each stored setting is in decibels and is converted to FMOD's linear volume; Start
        /// applies them once, and calling again reapplies them.
        /// </summary>
        public void UpdateVolumes()
        {
            // Set bus volumes
            var masterBus = RuntimeManager.GetBus("bus:/Master");
            masterBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetMasterVolume()));

            var uiBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ui");
            uiBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetSoundVolume()));

            var musicBus = RuntimeManager.GetBus("bus:/Master/Music");
            musicBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetMusicVolume()));

            var alertsBus = RuntimeManager.GetBus("bus:/Master/Sounds/Alerts");
            alertsBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetAlertsVolume()));

            var ambientBus = RuntimeManager.GetBus("bus:/Master/Sounds/Ambient");
            ambientBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetAmbientVolume()));

            var narrationBus = RuntimeManager.GetBus("bus:/Master/Sounds/Narration");
            narrationBus.setVolume(MathUtils.DecibelToLinear(PlayerSettings.GetVoiceVolume()));
        }

        private void Update()
        {
            // Work is skipped until dependencies exist, while paused, and on duplicate instances.
            if (Ctx.Deps == null)
                return;
            if (paused)
                return;
            if (Instance != this)
                return;

            if (playing)
            {
                // The end of a track is found by polling. With Looping, the next check is set to
                // 0, so the following frame calls ChooseRandomTrack, which first records the
                // finished track and schedules an immediate recheck; the actual pick happens on
                // the call after that.
                if (!currentTrack.IsPlaying())
                {
                    StopPlaying();
                    nextCheckForTrack = Looping ? 0 : NextCheckForTrack();
                }
            }
            else
            {
                //check if we should start playing next track
                if (UnityEngine.Time.time > nextCheckForTrack)
                {
                    ChooseRandomTrack();
                }
            }
        }

        /// <summary>
        /// Returns an absolute Time.time deadline; for example, at time 100 under Default a draw of
        /// 35.2 gives 135.2. A result of 0 under Silent lets the next check pass at once.
        /// </summary>
        private float NextCheckForTrack()
        {
            if (CurrentMix == MixType.Silent)
                return 0;
            if (CurrentMix == MixType.SoloLayer)
                return UnityEngine.Time.time + UnityEngine.Random.Range(0, PauseBetweenTracks);

            
            var time = UnityEngine.Random.Range(PauseBetweenTracks / 3f, PauseBetweenTracks);
            Debug.Log("Next check for music in:" + time);
            return UnityEngine.Time.time + time;
        }

        private void ChooseRandomTrack()
        {
            // This branch starts no track; it only records the finished track's name for the
            // replay choices below and clears it, so the pick happens on the next Update.
            if (lastTrack != null) // Replay last track
            {
                nextCheckForTrack = UnityEngine.Time.time;
                lastTrackName = lastTrack.TrackName;
                lastTrack.Clear();
                lastTrack = null;
                return;
            }

            var availableTracks = AvailableTracks.Where(track => track.CanBePlayed).ToList();
            var track = UnityEngine.Random.Range(0, availableTracks.Count);
            // The index is drawn before this check; when no track can play, the method only
            // schedules another check.
            if (availableTracks.Count == 0)
            {
                nextCheckForTrack = NextCheckForTrack();
                return;
            }

            if (Looping)
            {
                Play(track);
                return;
            }

            Debug.Log("Playing new track, last mix: " + lastCustomMix);

            // The branch depends on the mix that was in force when the previous track stopped.
            switch (lastCustomMix)
            {
                // Chance for layer track or stop after layer track
                case MixType.SoloLayer: 
                    // Weights of 0.6, 0.3 and 0.1 select the returned index: go back to the
                    // default mix, move to another layered mix, or stay silent.
                    var random = RandomUtils.RouletteWheel(new[] { 0.6, 0.3, 0.1 });
                    switch (random)
                    {
                        // Stop
                        case 0:
                            // With three or more main layers a random track starts; with fewer,
                            // the recorded track restarts at InitialIntensity (0.3).
                            if(mainLayer.Length >= 3)
                                Play(track);
                            else
                                PlayByName(lastTrackName, InitialIntensity);
                            
                            ChangeMixTo(MixType.Default);
                            break;
                        // Next layer
                        case 1:
                            if(mainLayer.Length >= 3)
                            {
                                Play(track);
                                ChangeMixTo(MixType.SoloLayer);
                            }
                            else
                            {
                                PlayByName(lastTrackName, InitialIntensity);
                                ChangeMixTo(MixType.MultiLayer);
                            }

                            break;
                        // Or silence
                        default:
                            var silentTime = UnityEngine.Random.Range(0, PauseBetweenTracks);
                            Debug.Log("Silent for " + silentTime + "s.");
                            nextCheckForTrack = UnityEngine.Time.time + silentTime;
                            ChangeMixTo(MixType.Silent);
                            break;
                    }

                    break;
                // Almost always stop to take a break after track
                default:
                    // A 20% chance of silence lasting up to 120 s; otherwise a random track starts
                    // under a new solo layer.
                    var chosenMix = RandomUtils.RouletteWheel(new double[] { 0.2f, 0.8f });
                    switch (chosenMix)
                    {
                        case 0:
                            var silentTime = UnityEngine.Random.Range(0, PauseBetweenTracks * 2);
                            Debug.Log("Silent for " + silentTime + "s.");
                            nextCheckForTrack = UnityEngine.Time.time + silentTime;
                            ChangeMixTo(MixType.Silent);
                            break;
                        default:
                            Play(track);
                            ChangeMixTo(MixType.SoloLayer);
                            break;
                    }

                    break;
            }

            // Recorded so a later focus change sees the mix this call chose; StopPlaying
            // overwrites it again when the track ends.
            lastCustomMix = CurrentMix;
        }

        public void ChangeMixTo(MixType newMix, bool usePreviousConfigs = false)
        {
            Debug.Log("Change mix to: " + newMix);
            CurrentMix = newMix;
            switch (newMix)
            {
                // Solo lowers all layers to 0.15 and then raises one layer to 0.55.
                // usePreviousConfigs keeps the existing mainLayer instead of drawing a new one.
                case MixType.SoloLayer:
                    Intensity = 5;
                    SetLayerIntensities(0.15f); // Everything else is mute
                    if (!usePreviousConfigs)
                        mainLayer = new int[] { UnityEngine.Random.Range(1, 6) };

                    SetLayerIntensity(mainLayer[0], InitialForSolo);
                    break;
                case MixType.MultiLayer:
                    Intensity = 5;
                    if (!usePreviousConfigs)
                    {
                        // Each pass flips a coin for every layer from 1 to 5 and sets its
                        // intensity at once. Passes repeat until at least two layers have been
                        // accepted, and Distinct removes repeats; for example, {3} then {1,3}
                        // gives the list {3,1,3}, which becomes {3,1}.
                        List<int> acceptedLayer = new();
                        while (acceptedLayer.Count < 2)
                        {
                            for (int l = 1; l <= 5; l++)
                            {
                                var value = UnityEngine.Random.value > 0.5f;
                                SetLayerIntensity(l, value ? InitialForMulti : 0.15f); // Others keep playing intensity / yell
                                if (value)
                                    acceptedLayer.Add(l);
                            }
                        }

                        mainLayer = acceptedLayer.Distinct().ToArray();
                    }

                    break;
                case MixType.Custom:
                    Intensity = 5;
                    // Custom starts with no main layers, so later additions start from an empty
                    // array and the layer loop in SetIntensity does nothing.
                    mainLayer = Array.Empty<int>();
                    break;
                case MixType.Default:
                    SetLayerIntensities(0.8f); // Intensities for the default mix go back to 80% at the start of the track
                    Intensity = InitialIntensity;
                    break;
            }
            
            // Office ambience plays only under the solo mix.
            if(CurrentMix != MixType.SoloLayer)
                officeAmbient.stop(STOP_MODE.IMMEDIATE);
            else
                officeAmbient.start();
        }

        public void Evolve()
        {
            // Calls made inside the cooldown return without changing the mix; the window starts
            // only when an evolve actually happens.
            if (UnityEngine.Time.time < cantEvolveBefore)
                return;
            Debug.Log("Music evolve.");
            ChangeMixTo(MixType.Custom);
            SetLayerIntensities(1);
            cantEvolveBefore = UnityEngine.Time.time + 600; // Can evolve only once per 10 minutes
        }

        public void SetFocusView(bool enabled) // Change mix focus actions when enabled.
        {
            if (enabled)
            {
                if (CurrentMix is MixType.SoloLayer or MixType.MultiLayer)
                {
                    // The random pick stands only when every layer is in mainLayer; otherwise the
                    // highest-numbered missing layer wins, so mainLayer {2,5} gives 4. Non-layered
                    // mixes always use layer 5.
                    focusLayer = UnityEngine.Random.Range(1, 6);
                    if (mainLayer != null) // Find layer that is the lowest and is not played.
                        for (int l = 5; l > 0; l--)
                        {
                            if (!mainLayer.Contains(l))
                            {
                                focusLayer = l;
                                break;
                            }
                        }

                    Debug.Log("Focus view layer: " + focusLayer);
                    lastCustomMix = CurrentMix;
                }
                else
                {
                    focusLayer = 5;
                }

                // The earlier intensity is saved so that turning focus off can restore it;
                // enabling twice in a row saves the raised value of 1.
                beforeFocus = GetLayerIntensity(focusLayer);
                SetLayerIntensity(focusLayer, 1);
                SetReverb(0.8f);
                StartStationAmbient();
            }
            else
            {
                SetReverb(0);
                StopStationAmbient();
                // The level is restored only when one was saved. Focus is then marked off with -1,
                // so ContractAccepted stops reacting.
                if (beforeFocus > -1)
                    SetLayerIntensity(focusLayer, beforeFocus);
                beforeFocus = -1;
                focusLayer = -1;
            }
        }
        
        public string GetRandomTrackName()
        {
            // Draws from every track, whether or not it can be played.
            return AvailableTracks[UnityEngine.Random.Range(0, AvailableTracks.Count)].TrackName;
        }

        /// <summary>
        /// An unknown name falls back to index 0, the first track. A level is always passed on, so
        /// the mix-dependent reset to 0.3 in Play never applies here.
        /// </summary>
        public void PlayByName(string trackName, float trackLevel = 0.9f)
        {
            var musicTrack =
                AvailableTracks.FirstOrDefault(track => track.TrackName.Equals(trackName));
            Play(musicTrack == null ? 0 : AvailableTracks.IndexOf(musicTrack), trackLevel);
        }
        
        public void StartOfficeAmbient() => officeAmbient.start();
        public void StartStationAmbient() => stationAmbient.start();
        public void StopStationAmbient() => stationAmbient.stop(STOP_MODE.IMMEDIATE);

        public void Prev()
        {
            // Wraps around: from index 0, Prev goes to the last track, and with 4 tracks Next goes
            // from index 3 to 0. A current track that is not in the list does nothing.
            if (!playing && currentTrack == null) return;

            var index = AvailableTracks.IndexOf(currentTrack);
            if (index == -1) return;

            Play(index == 0 ? AvailableTracks.Count - 1 : index - 1);
        }

        public void Next()
        {
            if (!playing && currentTrack == null) return;

            var index = AvailableTracks.IndexOf(currentTrack);
            if (index == -1) return;
            Play((index + 1) % AvailableTracks.Count);
        }

        /// <summary>
        /// Stops the track, clears the pause and schedules the next automatic pick from the current
        /// mix. Because StopPlaying sets lastTrack, the next pick only records that track.
        /// </summary>
        public void Stop()
        {
            currentTrack?.StopAll();
            StopPlaying();
            paused = false;
            nextCheckForTrack = NextCheckForTrack();
        }

        private void Play(int trackIndex, float? trackLevel = null)
        {
            // Indexes past the end are ignored.
            if (trackIndex >= AvailableTracks.Count)
                return;

            var newTrack = AvailableTracks[trackIndex];

            if (playing)
            {
                // If we want to play the same track, just set level
                if (currentTrack.Equals(newTrack) &&
                    trackLevel.HasValue)
                {
                    // When the same track is requested with a level, it is not stopped first; only
                    // its intensity is set before the calls below.
                    currentTrack.Intensity = (float)trackLevel;
                }
                else
                {
                    currentTrack.StopAll();
                    StopPlaying();
                }
            }

            SetPlaying(newTrack);

            // An explicit level always wins. Without one, only the default mix resets intensity to
            // 0.3, and other mixes keep what ChangeMixTo set.
            if (trackLevel.HasValue)
            {
                newTrack.Play();
                Intensity = (float)trackLevel;
            }
            else
            {
                newTrack.Play();
                if (CurrentMix == MixType.Default)
                    Intensity = InitialIntensity;
            }
        }

        private void SetPlaying(MusicTrack musicTrack)
        {
            playing = true;
            // The previous track is expected to be stopped already; if it still reports playing,
            // it is stopped here and an error is logged.
            if (currentTrack?.IsPlayingInternal() == true)
            {
                Debug.LogError("SetPlaying called while currentTrack still playing");
                currentTrack?.StopAll();
            }

            currentTrack = musicTrack;
        }

        private void StopPlaying()
        {
            Debug.Log("Stopping the music track: " + currentTrack?.TrackName);
            // The track and mix are remembered for ChooseRandomTrack. Any intensity override is
            // cleared, and the office ambience restarts between tracks.
            lastTrack = currentTrack;
            lastCustomMix = CurrentMix;
            if (currentTrack?.IsPlayingInternal() == true)
            {
                Debug.LogError("StopPlaying called while currentTrack still playing");
                currentTrack?.StopAll();
            }

            currentTrack = null;
            IntensityOverride = false;
            playing = false;
            officeAmbient.start();
        }

        private void OnDestroy()
        {
            // Drops the focus reverb and pauses the current track, then stops and releases both
            // ambient instances created in Awake.
            Clear();
            PauseMusic();
            officeAmbient.stop(STOP_MODE.IMMEDIATE);
            officeAmbient.release();
            stationAmbient.stop(STOP_MODE.IMMEDIATE);
            stationAmbient.release();
        }

        /// <summary>
        /// Resets the focus state without restoring the saved layer intensity, unlike
        /// SetFocusView(false).
        /// </summary>
        public void Clear()
        {
            SetReverb(0); // Drop focus effect
            beforeFocus = -1;
            focusLayer = -1;
        }

        #region Getters and setters

        public void PauseMusic()
        {
            if (currentTrack == null) return;
            paused = true;
            currentTrack.Pause();
        }

        public void ResumeMusic()
        {
            if (currentTrack == null) return;
            paused = false;
            currentTrack.Resume();
        }

        public void SetIntensity(float intensity) //used by train starting sound
        {
            // Ignored while nothing plays or an override holds. Mixes other than layered and
            // default ignore the value.
            if (!playing || IntensityOverride) return;
            if (CurrentMix is MixType.SoloLayer or MixType.MultiLayer)
            {
                if (mainLayer != null)
                {
                    // Each main layer gets 0.55 + intensity/10, capped at 0.8; intensity 2 gives
                    // 0.75, and 3 gives 0.85, which is capped to 0.8.
                    var layerIntensity = InitialForSolo + intensity / 10;
                    for (int l = 0; l < mainLayer.Length; l++)
                    {
                        SetLayerIntensity(mainLayer[l], Math.Min(0.8f, layerIntensity));
                    }
                }
            }
            else if (CurrentMix == MixType.Default)
            {
                currentTrack.Intensity = intensity;
            }
        }

        public void SetReverb(float reverb)
        {
            RuntimeManager.StudioSystem.setParameterByID(reverbParameterID, reverb);
        }

        public void IncreaseIntensity()
        {
            if (currentTrack == null) return;
            // Changes intensity in steps of 1, routed through SetIntensity so overrides and mix
            // rules still apply. Under layered mixes the track sits at 5, so an increase gives 6
            // and the layers are capped at 0.8.
            SetIntensity(currentTrack.Intensity + 1);
        }
        public void DecreaseIntensity()
        {
            if (currentTrack == null) return;
            SetIntensity(currentTrack.Intensity - 1);
        }

        public void SetIntensityOverride(float intensity, bool changeToDefault = true)
        {
            // Blocks SetIntensity until cleared or until the track stops. With changeToDefault,
            // the default mix is applied and every layer is then forced to full, replacing its
            // 0.8.
            if (!playing) return;
            if (changeToDefault) // Because tutorial needs specific mix
            {
                ChangeMixTo(MixType.Default);
                SetLayerIntensities(1);
            }

            IntensityOverride = true;
            currentTrack.Intensity = intensity;
        }

        public void ClearIntensityOverride()
        {
            Debug.Log("ClearIntensityOverride.");
            IntensityOverride = false;
            // Layered mixes keep whatever layer levels they had.
            if (CurrentMix == MixType.Default) // Mix frequently changed this overrides it.
                SetLayerIntensities(0.8f);
        }

        public void SetLayerIntensities(float value)
        {
            Debug.Log("Setting intensities to: " + value);
            // Layers are numbered 1 to 5, and nothing is sent while no track is current.
            for (var i = 1; i <= 5; i++) SetLayerIntensity(i, value);
        }

        private void ResetLayerIntensityToMax()
        {
            SetLayerIntensities(1);
        }

        #endregion
    }
}
