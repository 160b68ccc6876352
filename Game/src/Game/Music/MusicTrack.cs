/*
 * Wraps one FMOD Studio event as a Unity component that plays a music track, tracks whether it is
 * running, and exposes a global intensity parameter and five layer parameters. Awake resolves the
 * parameter IDs by name once. Intensity, SetLayerIntensity and GetLayerIntensity then write or
 * read those parameters through the Studio system, not through the event instance. Play creates
 * and starts a fresh instance, and Update watches it until FMOD reports it stopped, then releases
 * it and starts a cooldown that CanBePlayed checks. The stopped flag is shared by Play, Pause,
 * Resume, StopAll and Update, and it is what IsPlaying reports.
 */
using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Game.Music
{
    using Time = UnityEngine.Time;


    public class MusicTrack : MonoBehaviour
    {
        public const int MaxLevel = 5;

        public EventReference FmodTrackDefinition;
        public EventInstance FmodTrack;
        public string TrackName;

        /// <summary>
        /// Cooldown in seconds, added to Time.time once a track has finished on its own.
        /// </summary>
        private const float DoNotPlayConstant = 60f;

        private float intensity;

        private bool stopped;

        private float canPlayAgain;

        private int timesPlayed;

        /// <summary>
        /// Becomes true once the cooldown set in Update has passed; canPlayAgain starts at zero, so
        /// a track that has never finished is playable as soon as Time.time is above zero.
        /// </summary>
        public bool CanBePlayed
        {
            get { return Time.time > canPlayAgain; }
        }
        private PARAMETER_ID intensityParamID;
        private PLAYBACK_STATE playbackState;
        private PARAMETER_ID layer1ParameterID;
        private PARAMETER_ID layer2ParameterID;
        private PARAMETER_ID layer3ParameterID;
        private PARAMETER_ID layer4ParameterID;
        private PARAMETER_ID layer5ParameterID;

        public float Intensity
        {
            get
            {
                return intensity;
            }
            // Clamps to 0..MaxLevel before sending to FMOD, so 7 becomes 5 and -2 becomes 0, and
            // the stored value matches what was sent.
            set
            {
                if (value > MaxLevel) value = MaxLevel;
                if (value < 0) value = 0;
                RuntimeManager.StudioSystem.setParameterByID(intensityParamID, value);
                intensity = value;
            }
        }

        /// <summary>
        /// Must run before any parameter setter or getter, since the IDs hold default values until
        /// they are resolved here; one description variable is reused for every lookup.
        /// </summary>
        void Awake()
        {
            stopped = true;

            PARAMETER_DESCRIPTION parameterDescription;
            RuntimeManager.StudioSystem.getParameterDescriptionByName("music_intensity", out parameterDescription);
            intensityParamID = parameterDescription.id;

            RuntimeManager.StudioSystem.getParameterDescriptionByName("layer_01", out parameterDescription);
            layer1ParameterID = parameterDescription.id;
            RuntimeManager.StudioSystem.getParameterDescriptionByName("layer_02", out parameterDescription);
            layer2ParameterID = parameterDescription.id;
            RuntimeManager.StudioSystem.getParameterDescriptionByName("layer_03", out parameterDescription);
            layer3ParameterID = parameterDescription.id;
            RuntimeManager.StudioSystem.getParameterDescriptionByName("layer_04", out parameterDescription);
            layer4ParameterID = parameterDescription.id;
            RuntimeManager.StudioSystem.getParameterDescriptionByName("layer_05", out parameterDescription);
            layer5ParameterID = parameterDescription.id;

        }

        void Update()
        {
            // Skipped while paused or stopped, and before Play has created an instance.
            if (stopped || !FmodTrack.isValid())
            {
                return;
            }

            FmodTrack.getPlaybackState(out playbackState);
            // Only reached when the instance ends by itself; it is then released and the cooldown
            // starts, so a track ending at 100 s can play again after 160 s.
            if (playbackState == PLAYBACK_STATE.STOPPED)
            {
                StopAll();
                canPlayAgain = Time.time + DoNotPlayConstant;
            }
        }

        public void SetLayerIntensity(int layer, float intensity)
        {
            var parameterID = GetLayerParameterID(layer);

            RuntimeManager.StudioSystem.setParameterByID(parameterID, intensity);
        }

        public float GetLayerIntensity(int layer)
        {
            float value;
            var parameterID = GetLayerParameterID(layer);

            RuntimeManager.StudioSystem.getParameterByID(parameterID, out value);
            return value;
        }

        /// <summary>
        /// Maps layers 1 to 5 to their resolved IDs; any other number, such as 0 or 6, falls back
        /// to layer 1.
        /// </summary>
        private PARAMETER_ID GetLayerParameterID(int layer)
        {
            PARAMETER_ID result;
            switch (layer)
            {
                case 1:
                    result = layer1ParameterID;
                    break;
                case 2:
                    result = layer2ParameterID;
                    break;
                case 3:
                    result = layer3ParameterID;
                    break;
                case 4:
                    result = layer4ParameterID;
                    break;
                case 5:
                    result = layer5ParameterID;
                    break;
                default:
                    result = layer1ParameterID;
                    break;
            }

            return result;
        }

        public void StopAll()
        {
            // Lets the event fade out, then releases the handle so FMOD frees the instance once it
            // has finished.
            FmodTrack.stop(STOP_MODE.ALLOWFADEOUT);
            FmodTrack.release();
            stopped = true;
        }

        public bool IsPlaying()
        {
            return !stopped;
        }

        /// <summary>
        /// Asks FMOD directly and counts STOPPING as not playing; it logs an error whenever this
        /// result disagrees with the stopped flag.
        /// </summary>
        public bool IsPlayingInternal()
        {
            FmodTrack.getPlaybackState(out playbackState);
            var isPlaying = !(playbackState == PLAYBACK_STATE.STOPPED || playbackState == PLAYBACK_STATE.STOPPING);

            if (isPlaying == stopped)
            {
                Debug.LogError($"Stopped property set to {stopped} but playbackState is {playbackState}");
            }

            return isPlaying;
        }

        /// <summary>
        /// Setting stopped here makes Update skip the paused instance, so a pause is not treated as
        /// the track ending.
        /// </summary>
        public void Pause()
        {
            stopped = true;
            FmodTrack.setPaused(true);

        }

        public void Resume()
        {
            stopped = false;
            FmodTrack.setPaused(false);
        }

        /// <summary>
        /// Each call creates a new instance and overwrites FmodTrack; timesPlayed counts these
        /// starts until Clear resets it.
        /// </summary>
        public void Play()
        {
            Debug.Log("Playing track " + TrackName);

            FmodTrack = RuntimeManager.CreateInstance(FmodTrackDefinition);
            FmodTrack.setProperty(EVENT_PROPERTY.SCHEDULE_DELAY, 150000f);
            FmodTrack.start();
            timesPlayed++;
            stopped = false;
        }

        /// <summary>
        /// Draws a random level with the upper bound capped at MaxLevel, so (2, 8) draws from 2 to
        /// 5.
        /// </summary>
        private float GetLevelByRandom(float minLevel, float maxLevel)
        {
            return UnityEngine.Random.Range(minLevel, maxLevel > MaxLevel ? MaxLevel : maxLevel);
        }


        /// <summary>
        /// Stops and releases the instance and resets the play counter, but leaves any running
        /// cooldown unchanged.
        /// </summary>
        public void Clear()
        {
            StopAll();
            timesPlayed = 0;
        }

        /// <summary>
        /// Requires base equality as well as an equal TrackName.
        /// </summary>
        protected bool Equals(MusicTrack other)
        {
            return base.Equals(other) && string.Equals(TrackName, other.TrackName);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((MusicTrack)obj);
        }

        /// <summary>
        /// Combines the base hash with the TrackName hash using the multiplier 397; unchecked lets
        /// the product wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ (TrackName != null ? TrackName.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Static object.Equals handles null operands first, then calls the virtual Equals
        /// override.
        /// </summary>
        public static bool operator ==(MusicTrack left, MusicTrack right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(MusicTrack left, MusicTrack right)
        {
            return !Equals(left, right);
        }
    }

}
