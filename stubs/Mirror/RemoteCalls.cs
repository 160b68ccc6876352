// Stand-in for Mirror (Mirror.RemoteCalls): the registry of [Command]/[ClientRpc]/[TargetRpc] methods by function hash, filled by reflection, and their dispatch. Own code; see README.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Mirror.RemoteCalls
{
    public enum RemoteCallType
    {
        Command,
        ClientRpc,
        TargetRpc
    }

    public delegate void RemoteCallDelegate(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection);

    public sealed class RemoteCall
    {
        public RemoteCallType kind;
        public Type componentType;
        public string fullName;
        public ushort hash;
        public bool requiresAuthority;
        public RemoteCallDelegate function;
        internal ValueCodec[] parameters = new ValueCodec[0];
    }

    public static class RemoteProcedureCalls
    {
        static readonly Dictionary<ushort, RemoteCall> calls = new Dictionary<ushort, RemoteCall>();
        static readonly Dictionary<(Type, string), RemoteCall> byName = new Dictionary<(Type, string), RemoteCall>();
        static readonly HashSet<Type> scanned = new HashSet<Type>();

        public static ushort Hash(string functionFullName)
        {
            return NetworkMessages.StableHash(functionFullName);
        }

        static RemoteCall Register(Type componentType, string functionFullName, RemoteCallDelegate func, RemoteCallType kind, bool requiresAuthority)
        {
            ushort hash = Hash(functionFullName);
            if (calls.TryGetValue(hash, out RemoteCall existing) && existing.fullName != functionFullName)
            {
                throw new InvalidOperationException("Function hash clash: " + functionFullName + " and " + existing.fullName);
            }
            RemoteCall call = new RemoteCall
            {
                kind = kind,
                componentType = componentType,
                fullName = functionFullName,
                hash = hash,
                requiresAuthority = requiresAuthority,
                function = func
            };
            calls[hash] = call;
            return call;
        }

        public static bool Invoke(ushort functionHash, RemoteCallType remoteCallType, NetworkReader reader, NetworkBehaviour component, NetworkConnectionToClient senderConnection = null)
        {
            // Mirror's weaver registers every remote call at build time. This stub instead fills
            // the registry here, by reflection over the component's type and its bases, on the
            // first Invoke that reaches that type.
            Scan(component.GetType());
            if (!calls.TryGetValue(functionHash, out RemoteCall call) || !call.componentType.IsInstanceOfType(component))
            {
                return false;
            }
            bool isCommand = call.kind == RemoteCallType.Command;
            // Only Command versus non-Command is compared. A ClientRpc hash invoked as TargetRpc,
            // or the reverse, still runs here, while Mirror requires the registered kind to match
            // exactly.
            if (isCommand != (remoteCallType == RemoteCallType.Command))
            {
                return false;
            }
            // Here the authority check runs inside Invoke, and a refused command still returns
            // true. Mirror makes this check in NetworkServer, before it calls Invoke.
            if (isCommand && call.requiresAuthority && component.connectionToClient != senderConnection)
            {
                UnityEngine.Debug.LogWarning("Command " + call.fullName + " refused: sender does not own " + component.name);
                return true;
            }
            call.function(component, reader, senderConnection);
            return true;
        }

        // Registers every marked method of the type and its bases (what the weaver does at build time).
        public static void Scan(Type type)
        {
            for (; type != null && type != typeof(NetworkBehaviour); type = type.BaseType)
            {
                if (!scanned.Add(type))
                {
                    continue;
                }
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    CommandAttribute command = method.GetCustomAttribute<CommandAttribute>();
                    RemoteCallType kind;
                    if (command != null)
                    {
                        kind = RemoteCallType.Command;
                    }
                    else if (method.GetCustomAttribute<ClientRpcAttribute>() != null)
                    {
                        kind = RemoteCallType.ClientRpc;
                    }
                    else if (method.GetCustomAttribute<TargetRpcAttribute>() != null)
                    {
                        kind = RemoteCallType.TargetRpc;
                    }
                    else
                    {
                        continue;
                    }
                    RegisterMethod(type, method, kind, command?.requiresAuthority ?? false);
                }
            }
        }

        static void RegisterMethod(Type type, MethodInfo method, RemoteCallType kind, bool requiresAuthority)
        {
            ParameterInfo[] all = method.GetParameters();
            int first = kind == RemoteCallType.TargetRpc && all.Length > 0 && typeof(NetworkConnection).IsAssignableFrom(all[0].ParameterType) ? 1 : 0;
            bool hasTarget = first == 1;
            int last = all.Length;
            bool takesSender = kind == RemoteCallType.Command && last > 0 && all[last - 1].ParameterType == typeof(NetworkConnectionToClient);
            if (takesSender)
            {
                last--;
            }
            ValueCodec[] codecs = all.Skip(first).Take(last - first).Select(p => ValueCodec.For(p.ParameterType)).ToArray();
            string fullName = type.FullName + "::" + method.Name + "(" + string.Join(",", all.Select(p => p.ParameterType.Name)) + ")";
            RemoteCallDelegate function = (obj, reader, sender) =>
            {
                object[] args = new object[all.Length];
                if (hasTarget)
                {
                    args[0] = NetworkClient.connection;
                }
                for (int i = 0; i < codecs.Length; i++)
                {
                    args[first + i] = codecs[i].read(reader);
                }
                if (takesSender)
                {
                    args[all.Length - 1] = sender;
                }
                method.Invoke(obj, args);
            };
            RemoteCall call = Register(type, fullName, function, kind, requiresAuthority);
            call.parameters = codecs;
            byName[(type, method.Name)] = call;
        }
    }
}
