// Stand-in for the FMOD for Unity integration (FMODUnity): RuntimeManager, EventReference, StudioEventEmitter, Settings; silent. See README.
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [Serializable]
    public struct EventReference
    {
        public string Path;

        public bool IsNull => string.IsNullOrEmpty(Path);

        public override string ToString()
        {
            return Path ?? string.Empty;
        }
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : Attribute
    {
    }

    public class Settings
    {
        static Settings instance;

        public static Settings Instance => instance ??= new Settings();

        public bool StopEventsOutsideMaxDistance;
    }

    public static class RuntimeManager
    {
        static readonly HashSet<string> loadedBanks = new HashSet<string>();
        static readonly Dictionary<IntPtr, Transform> attached = new Dictionary<IntPtr, Transform>();

        /// <summary>
        /// Each read builds a new value here, whereas the real integration returns the one Studio
        /// system it created at start-up.
        /// </summary>
        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System();

        public static FMOD.System CoreSystem => new FMOD.System();

        public static EventReference PathToEventReference(string path)
        {
            return new EventReference { Path = path };
        }

        /// <summary>
        /// Only an empty path throws here, and any other path gets a description; the real call
        /// also throws for a path that no loaded bank holds.
        /// </summary>
        public static EventDescription GetEventDescription(EventReference eventReference)
        {
            if (eventReference.IsNull)
            {
                throw new EventNotFoundException(eventReference.ToString());
            }
            return new EventDescription(eventReference.Path);
        }

        // A reference to no event gives an invalid instance, whose calls answer ERR_INVALID_HANDLE.
        public static EventInstance CreateInstance(EventReference eventReference)
        {
            return eventReference.IsNull ? default : EventInstance.Create(eventReference.Path);
        }

        /// <summary>
        /// The position is ignored here; the real call sets the instance's 3D attributes to it
        /// before starting.
        /// </summary>
        public static void PlayOneShot(EventReference eventReference, Vector3 position = default)
        {
            if (eventReference.IsNull)
            {
                return;
            }
            var instance = EventInstance.Create(eventReference.Path);
            instance.start();
            instance.release();
        }

        /// <summary>
        /// This only records the pairing; the real integration also moves the instance's 3D
        /// position with the transform each frame.
        /// </summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
            attached[instance.handle] = transform;
        }

        public static Bus GetBus(string path)
        {
            return new Bus(path);
        }

        /// <summary>
        /// This only records the name, so no file is read and nothing can fail; the real call loads
        /// the bank file and throws if it cannot.
        /// </summary>
        public static void LoadBank(string bankName, bool loadSamples = false)
        {
            loadedBanks.Add(bankName);
        }

        // Once a frame, as the integration's own object does: the Studio system advances its events by the frame's real time.
        internal static void Update()
        {
            EventInstance.Advance(Time.unscaledDeltaTime);
        }

        // Banks load at once here, so no sample data is ever still loading.
        public static bool AnySampleDataLoading()
        {
            return false;
        }
    }

    public class StudioEventEmitter : MonoBehaviour
    {
        public EventReference EventReference;

        EventInstance instance;
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        public void Play()
        {
            if (EventReference.IsNull)
            {
                return;
            }
            if (!instance.isValid())
            {
                instance = RuntimeManager.CreateInstance(EventReference);
            }
            foreach (var parameter in parameters)
            {
                instance.setParameterByName(parameter.Key, parameter.Value);
            }
            instance.start();
        }

        public void Stop()
        {
            if (instance.isValid())
            {
                instance.stop(STOP_MODE.ALLOWFADEOUT);
                instance.release();
                instance = default;
            }
        }

        public void SetParameter(string name, float value, bool ignoreseekspeed = false)
        {
            parameters[name] = value;
            if (instance.isValid())
            {
                instance.setParameterByName(name, value, ignoreseekspeed);
            }
        }
    }
}
