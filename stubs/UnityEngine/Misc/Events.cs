// Stand-in for Unity (UnityEngine.Events): UnityEvent with listeners that run in order, and the UnityAction delegates. Unity is not on these machines; see README.
using System;
using System.Collections.Generic;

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
        // Listeners wired in the editor; the stand-in builds no scenes from files, so only code adds calls.
        private readonly List<UnityEventCallState> persistentCalls = new List<UnityEventCallState>();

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
        private readonly List<TAction> listeners = new List<TAction>();

        public void AddListener(TAction call) => listeners.Add(call);

        public void RemoveListener(TAction call)
        {
            int index = listeners.LastIndexOf(call);
            if (index >= 0)
            {
                listeners.RemoveAt(index);
            }
        }

        protected TAction[] Calls() => listeners.ToArray();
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
