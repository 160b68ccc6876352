// Stand-in for Unity (UnityEngine.Events): UnityEvent with listeners that run in order, and the UnityAction delegates. Unity is not on these machines; see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState
    {
        Off,
        RuntimeOnly
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners wired in the editor (a saved scene's calls, added by UnityEventTools); a state per call.
        private protected readonly List<UnityEventCallState> persistentCalls = new List<UnityEventCallState>();

        public void SetPersistentListenerState(int index, UnityEventCallState state)
        {
            if (index >= 0 && index < persistentCalls.Count)
            {
                persistentCalls[index] = state;
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase<TAction> : UnityEventBase where TAction : Delegate
    {
        private readonly List<TAction> persistentListeners = new List<TAction>();
        private readonly List<TAction> listeners = new List<TAction>();

        internal void AddPersistentListener(TAction call)
        {
            persistentListeners.Add(call);
            persistentCalls.Add(UnityEventCallState.RuntimeOnly);
        }

        public void AddListener(TAction call) => listeners.Add(call);

        // Removes the listeners added in code; the saved ones stay.
        public void RemoveAllListeners() => listeners.Clear();

        public void RemoveListener(TAction call)
        {
            int index = listeners.LastIndexOf(call);
            if (index >= 0)
            {
                listeners.RemoveAt(index);
            }
        }

        // The saved calls that are on run first, then the ones added in code.
        protected TAction[] Calls() =>
            persistentListeners.Where((call, i) => persistentCalls[i] != UnityEventCallState.Off).Concat(listeners).ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (UnityAction call in Calls())
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Calls())
            {
                call(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (UnityAction<T0, T1> call in Calls())
            {
                call(arg0, arg1);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase<UnityAction<T0, T1, T2, T3>>
    {
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
        {
            foreach (UnityAction<T0, T1, T2, T3> call in Calls())
            {
                call(arg0, arg1, arg2, arg3);
            }
        }
    }
}

namespace UnityEditor.Events
{
    using UnityEngine.Events;

    // Stand-in for the editor's UnityEventTools: what the editor saves in a scene as an event's calls.
    public static class UnityEventTools
    {
        public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call) => unityEvent.AddPersistentListener(call);
    }
}
