// Stand-in for FMOD Studio API (FMOD.Studio): event instances, descriptions, buses and global parameters kept in memory; silent (a started event plays out after a fixed time). See README.
using System;
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    /// <summary>
    /// Only three states are kept: FMOD also has STARTING and SUSTAINING, so here a started
    /// instance reports PLAYING at once and never passes through a starting state.
    /// </summary>
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED,
        STOPPING,
    }

    public enum EVENT_PROPERTY
    {
        CHANNELPRIORITY,
        SCHEDULE_DELAY,
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        CREATED = 0x00000001,
        DESTROYED = 0x00000002,
        STARTING = 0x00000004,
        STARTED = 0x00000008,
        RESTARTED = 0x00000010,
        STOPPED = 0x00000020,
        START_FAILED = 0x00000040,
        CREATE_PROGRAMMER_SOUND = 0x00000080,
        DESTROY_PROGRAMMER_SOUND = 0x00000100,
        SOUND_PLAYED = 0x00002000,
        SOUND_STOPPED = 0x00004000,
        ALL = 0xFFFFFFFF,
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    public struct PARAMETER_ID : IEquatable<PARAMETER_ID>
    {
        public uint data1;
        public uint data2;

        public bool Equals(PARAMETER_ID other)
        {
            return data1 == other.data1 && data2 == other.data2;
        }

        public override bool Equals(object obj)
        {
            return obj is PARAMETER_ID other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(data1, data2);
        }
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
        public PARAMETER_ID id;
        public float minimum;
        public float maximum;
        public float defaultvalue;
    }

    public struct PROGRAMMER_SOUND_PROPERTIES
    {
        public IntPtr sound;
        public int subsoundIndex;
    }

    public struct SOUND_INFO
    {
        public IntPtr name_or_data;
        public MODE mode;
        public CREATESOUNDEXINFO exinfo;
        public int subsoundindex;
    }

    // Parameter names map to ids the first time they are described; values are kept by id.
    internal static class Parameters
    {
        static readonly Dictionary<string, PARAMETER_ID> ids = new Dictionary<string, PARAMETER_ID>();

        /// <summary>
        /// Any name is found and described with range 0 to 1 and default 0, where FMOD reads these
        /// from the loaded banks and returns an error for a name it does not know; ids come from
        /// one shared table, so a name has the same id on every event and on the system.
        /// </summary>
        public static PARAMETER_DESCRIPTION Describe(string name)
        {
            if (!ids.TryGetValue(name, out var id))
            {
                id = new PARAMETER_ID { data1 = (uint)(ids.Count + 1), data2 = 0 };
                ids[name] = id;
            }
            return new PARAMETER_DESCRIPTION { name = name, id = id, minimum = 0f, maximum = 1f, defaultvalue = 0f };
        }

        public static PARAMETER_ID IdOf(string name)
        {
            return Describe(name).id;
        }
    }

    internal class InstanceState
    {
        public string Path;
        public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
        public bool Paused;
        public float PlayedTime;
        public IntPtr UserData;
        public EVENT_CALLBACK Callback;
        public EVENT_CALLBACK_TYPE CallbackMask;
        public readonly Dictionary<PARAMETER_ID, float> Parameters = new Dictionary<PARAMETER_ID, float>();
        public readonly Dictionary<EVENT_PROPERTY, float> Properties = new Dictionary<EVENT_PROPERTY, float>();
    }

    public struct EventInstance
    {
        static readonly Dictionary<IntPtr, InstanceState> live = new Dictionary<IntPtr, InstanceState>();
        static long nextHandle;

        public IntPtr handle;

        public EventInstance(IntPtr ptr)
        {
            handle = ptr;
        }

        internal static EventInstance Create(string path)
        {
            var instance = new EventInstance(new IntPtr(++nextHandle));
            live[instance.handle] = new InstanceState { Path = path };
            return instance;
        }

        internal static int CountOf(string path)
        {
            int count = 0;
            foreach (var state in live.Values)
            {
                if (state.Path == path)
                {
                    count++;
                }
            }
            return count;
        }

        internal static List<EventInstance> AllOf(string pathPrefix)
        {
            var result = new List<EventInstance>();
            foreach (var pair in live)
            {
                if (pair.Value.Path != null && pair.Value.Path.StartsWith(pathPrefix, StringComparison.Ordinal))
                {
                    result.Add(new EventInstance(pair.Key));
                }
            }
            return result;
        }

        // Events are silent: a started event plays for this long (real time, not while paused); then its sound stops
        // and the event with it, as a sound that has played out.
        const float SilentPlayTime = 2f;

        internal static void Advance(float seconds)
        {
            foreach (var pair in new List<KeyValuePair<IntPtr, InstanceState>>(live))
            {
                var state = pair.Value;
                if (state.State != PLAYBACK_STATE.PLAYING || state.Paused)
                {
                    continue;
                }
                state.PlayedTime += seconds;
                if (state.PlayedTime >= SilentPlayTime)
                {
                    state.State = PLAYBACK_STATE.STOPPED;
                    var instance = new EventInstance(pair.Key);
                    instance.Raise(state, EVENT_CALLBACK_TYPE.SOUND_STOPPED);
                    instance.Raise(state, EVENT_CALLBACK_TYPE.STOPPED);
                }
            }
        }

        InstanceState State => live.TryGetValue(handle, out var state) ? state : null;

        void Raise(InstanceState state, EVENT_CALLBACK_TYPE type)
        {
            if (state.Callback != null && (state.CallbackMask & type) != 0)
            {
                state.Callback(type, handle, IntPtr.Zero);
            }
        }

        public bool isValid()
        {
            return State != null;
        }

        /// <summary>
        /// STARTED is raised inside this call, and the play time is reset even when the instance is
        /// already playing; FMOD moves through STARTING, reports STARTING and STARTED from its
        /// update, and raises RESTARTED when a playing instance is started again.
        /// </summary>
        public RESULT start()
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.State = PLAYBACK_STATE.PLAYING;
            state.PlayedTime = 0f;
            Raise(state, EVENT_CALLBACK_TYPE.STARTED);
            return RESULT.OK;
        }

        /// <summary>
        /// The mode is ignored: the instance goes straight to STOPPED and raises STOPPED inside
        /// this call, where FMOD lets ALLOWFADEOUT fade out through STOPPING first.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (state.State != PLAYBACK_STATE.STOPPED)
            {
                state.State = PLAYBACK_STATE.STOPPED;
                Raise(state, EVENT_CALLBACK_TYPE.STOPPED);
            }
            return RESULT.OK;
        }

        /// <summary>
        /// The instance is stopped at once and its handle dropped, so isValid turns false right
        /// after this call; FMOD only marks it for release and lets a playing instance finish
        /// before destroying it.
        /// </summary>
        public RESULT release()
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.State = PLAYBACK_STATE.STOPPED;
            // The instance still answers (its user data) during its last callback.
            Raise(state, EVENT_CALLBACK_TYPE.DESTROYED);
            live.Remove(handle);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            var s = State;
            state = s?.State ?? PLAYBACK_STATE.STOPPED;
            return s == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.Paused = paused;
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.Parameters[id] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value)
        {
            value = 0f;
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.Parameters.TryGetValue(id, out value);
            return RESULT.OK;
        }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            return setParameterByID(Studio.Parameters.IdOf(name), value);
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.Properties[index] = value;
            return RESULT.OK;
        }

        public RESULT setUserData(IntPtr userdata)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.UserData = userdata;
            return RESULT.OK;
        }

        public RESULT getUserData(out IntPtr userdata)
        {
            var state = State;
            userdata = state?.UserData ?? IntPtr.Zero;
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            var state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            state.Callback = callback;
            state.CallbackMask = callbackmask;
            return RESULT.OK;
        }

        public RESULT getDescription(out EventDescription description)
        {
            var state = State;
            description = new EventDescription(state?.Path);
            return state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    public struct EventDescription
    {
        public readonly string path;

        public EventDescription(string path)
        {
            this.path = path;
        }

        public RESULT getInstanceCount(out int count)
        {
            count = EventInstance.CountOf(path);
            return RESULT.OK;
        }

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = Parameters.Describe(name);
            return RESULT.OK;
        }
    }

    public struct Bus
    {
        class BusState
        {
            public float Volume = 1f;
            public bool Mute;
        }

        static readonly Dictionary<string, BusState> buses = new Dictionary<string, BusState>();

        public readonly string path;

        public Bus(string path)
        {
            this.path = path;
        }

        BusState State
        {
            get
            {
                if (!buses.TryGetValue(path ?? string.Empty, out var state))
                {
                    state = new BusState();
                    buses[path ?? string.Empty] = state;
                }
                return state;
            }
        }

        /// <summary>
        /// Volume and mute are only stored here and no event instance is affected by them, unlike
        /// FMOD, where they change what the bus plays.
        /// </summary>
        public RESULT setVolume(float volume)
        {
            State.Volume = volume;
            return RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            State.Mute = mute;
            return RESULT.OK;
        }

        // Events carry no bus routing here, so only the master bus reaches the live instances.
        public RESULT stopAllEvents(STOP_MODE mode)
        {
            if (path == "bus:/" || path == "bus:/Master")
            {
                foreach (var instance in EventInstance.AllOf(string.Empty))
                {
                    instance.stop(mode);
                }
            }
            return RESULT.OK;
        }
    }

    // The Studio system: global parameters by id, banks by name.
    public struct System
    {
        static readonly Dictionary<PARAMETER_ID, float> globals = new Dictionary<PARAMETER_ID, float>();

        public RESULT getParameterDescriptionByName(string name, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = Parameters.Describe(name);
            return RESULT.OK;
        }

        public RESULT setParameterByID(PARAMETER_ID id, float value, bool ignoreseekspeed = false)
        {
            globals[id] = value;
            return RESULT.OK;
        }

        public RESULT getParameterByID(PARAMETER_ID id, out float value)
        {
            globals.TryGetValue(id, out value);
            return RESULT.OK;
        }

        // No audio table is loaded, so no key is found.
        public RESULT getSoundInfo(string key, out SOUND_INFO info)
        {
            info = default;
            return RESULT.ERR_EVENT_NOTFOUND;
        }
    }
}
