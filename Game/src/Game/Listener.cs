/*
 * Generic helpers that create a listener only when its reference is null, and dispose a listener
 * if there is one, always resetting the reference to its default.
 */
using System;
using UnityEngine;

namespace Game
{
    public class GogEncryptedAppTicketListener
    {
    }

    public class AuthenticationListener { }

    public class GogServicesConnectionStateListener { }

    public static class Listener
    {
        public static void Create<T>(ref T listener) where T : new()
        {
            if (listener == null)
                listener = new T();
        }

        public static void Dispose<T>(ref T listener) where T : IDisposable
        {
            if (listener != null)
                listener.Dispose();
            listener = default(T);
        }
    }
}
