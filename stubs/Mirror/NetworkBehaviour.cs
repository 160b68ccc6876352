// Stand-in for Mirror (Mirror): base class of networked components: state flags, start/stop hooks, [SyncVar] state (read by reflection) and the senders of commands and RPCs. Own code; see README.
using System;
using System.Collections.Generic;
using System.Reflection;
using Mirror.RemoteCalls;
using UnityEngine;

namespace Mirror
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity identity;
        object[] syncVarsSeen;

        public NetworkIdentity netIdentity => identity ??= GetComponent<NetworkIdentity>();
        public uint netId => netIdentity.netId;
        public bool isServer => netIdentity.isServer;
        public bool isClient => netIdentity.isClient;
        public bool isLocalPlayer => netIdentity.isLocalPlayer;
        public bool isOwned => netIdentity.isOwned;
        public NetworkConnectionToClient connectionToClient => netIdentity.connectionToClient;
        public byte ComponentIndex => (byte)Array.IndexOf(netIdentity.NetworkBehaviours, this);

        public virtual bool Weaved()
        {
            return false;
        }

        public virtual void OnStartServer()
        {
        }

        public virtual void OnStopServer()
        {
        }

        public virtual void OnStartClient()
        {
        }

        public virtual void OnStopClient()
        {
        }

        public virtual void OnStartLocalPlayer()
        {
        }

        public virtual void OnStopLocalPlayer()
        {
        }

        // Default state: every [SyncVar] field in declaration order, each through its registered Writer<T>.
        public virtual void OnSerialize(NetworkWriter writer, bool initialState)
        {
            // initialState is not looked at: every [SyncVar] is written on each call. Mirror's
            // generated code writes only the dirty ones after the initial state. Here
            // NetworkIdentity.ChangedState compares whole byte arrays instead.
            foreach (SyncVarField field in SyncVarField.Of(GetType()))
            {
                field.write(writer, field.field.GetValue(this));
            }
        }

        // Reads the fields back; a changed field with a hook calls hook(oldValue, newValue).
        public virtual void OnDeserialize(NetworkReader reader, bool initialState)
        {
            foreach (SyncVarField field in SyncVarField.Of(GetType()))
            {
                object oldValue = field.field.GetValue(this);
                object newValue = field.read(reader);
                field.field.SetValue(this, newValue);
                if (field.hook != null && !Equals(oldValue, newValue))
                {
                    field.hook.Invoke(this, new[] { oldValue, newValue });
                }
            }
        }

        // The host's client shares the server's object, so no state message reaches it: it notes the [SyncVar]
        // values at spawn and calls the hooks itself when a value has changed since.
        internal void CaptureSyncVars()
        {
            List<SyncVarField> fields = SyncVarField.Of(GetType());
            syncVarsSeen = new object[fields.Count];
            for (int i = 0; i < fields.Count; i++)
            {
                syncVarsSeen[i] = fields[i].field.GetValue(this);
            }
        }

        internal void RunHostHooks()
        {
            List<SyncVarField> fields = SyncVarField.Of(GetType());
            // Hooks fire only when this method is called, and only for values that still differ.
            // Several changes between calls give one hook call with the first and the latest
            // value. Mirror's generated setter calls the host's hook at each assignment.
            if (syncVarsSeen == null)
            {
                return;
            }
            for (int i = 0; i < fields.Count; i++)
            {
                object value = fields[i].field.GetValue(this);
                if (!Equals(value, syncVarsSeen[i]))
                {
                    object oldValue = syncVarsSeen[i];
                    syncVarsSeen[i] = value;
                    fields[i].hook?.Invoke(this, new[] { oldValue, value });
                }
            }
        }
    }

    internal sealed class SyncVarField
    {
        static readonly Dictionary<Type, List<SyncVarField>> cache = new Dictionary<Type, List<SyncVarField>>();

        public FieldInfo field;
        public MethodInfo hook;
        public Action<NetworkWriter, object> write;
        public Func<NetworkReader, object> read;

        public static List<SyncVarField> Of(Type type)
        {
            if (cache.TryGetValue(type, out List<SyncVarField> fields))
            {
                return fields;
            }
            fields = type.BaseType != null && typeof(NetworkBehaviour).IsAssignableFrom(type.BaseType) ? new List<SyncVarField>(Of(type.BaseType)) : new List<SyncVarField>();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                SyncVarAttribute attribute = field.GetCustomAttribute<SyncVarAttribute>();
                if (attribute == null)
                {
                    continue;
                }
                ValueCodec codec = ValueCodec.For(field.FieldType);
                fields.Add(new SyncVarField
                {
                    field = field,
                    hook = attribute.hook == null ? null : type.GetMethod(attribute.hook, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                    write = codec.write,
                    read = codec.read
                });
            }
            cache[type] = fields;
            return fields;
        }
    }

    // Writer<T>/Reader<T> reached through object, for code that only knows the type at run time.
    internal sealed class ValueCodec
    {
        public Action<NetworkWriter, object> write;
        public Func<NetworkReader, object> read;

        public static ValueCodec For(Type type)
        {
            return (ValueCodec)typeof(ValueCodec).GetMethod(nameof(Make), BindingFlags.Static | BindingFlags.NonPublic).MakeGenericMethod(type).Invoke(null, null);
        }

        static ValueCodec Make<T>()
        {
            return new ValueCodec
            {
                write = (writer, value) => writer.Write((T)value),
                read = reader => reader.Read<T>()
            };
        }
    }
}
