// Stand-in for Unity Timeline playback (UnityEngine.Playables): PlayableDirector plays its asset's duration on the game clock, then holds, loops or stops. See README.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState
    {
        Paused,
        Playing,
    }

    public enum DirectorWrapMode
    {
        Hold,
        Loop,
        None,
    }

    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual,
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>
        /// Duration is 0 here, so a director with a plain asset reaches its end on its first
        /// update. Unity's base PlayableAsset reports an infinite duration.
        /// </summary>
        public virtual double duration => 0d;
    }

    public class PlayableDirector : Behaviour
    {
        public PlayableAsset playableAsset { get; set; }

        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.None;

        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;

        public bool playOnAwake { get; set; }

        public double time { get; set; }

        public double initialTime { get; set; }

        public double duration => playableAsset != null ? playableAsset.duration : 0d;

        public PlayState state { get; private set; } = PlayState.Paused;

        public event Action<PlayableDirector> played;

        public event Action<PlayableDirector> paused;

        public event Action<PlayableDirector> stopped;

        bool started;

        void Awake()
        {
            if (playOnAwake)
            {
                Play();
            }
        }

        public void Play()
        {
            if (!started)
            {
                started = true;
                time = initialTime;
            }
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Pause()
        {
            if (state != PlayState.Playing)
            {
                return;
            }
            state = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            if (started && state == PlayState.Paused)
            {
                state = PlayState.Playing;
                played?.Invoke(this);
            }
        }

        public void Stop()
        {
            if (!started)
            {
                return;
            }
            started = false;
            state = PlayState.Paused;
            time = initialTime;
            stopped?.Invoke(this);
        }

        void Update()
        {
            if (state != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual)
            {
                return;
            }
            // Here DSPClock advances on Time.deltaTime like GameTime, while Unity drives that mode
            // from the audio DSP clock.
            time += timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledDeltaTime : Time.deltaTime;
            if (time < duration)
            {
                return;
            }
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop:
                    time = duration > 0d ? time % duration : 0d;
                    break;
                case DirectorWrapMode.Hold:
                    time = duration;
                    break;
                default:
                    Stop();
                    break;
            }
        }
    }
}
