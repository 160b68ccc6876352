using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Game.Level
{
    /// <summary>
    /// Binds saved types to this build's assembly, so saves written by another game version
    /// still resolve their types.
    /// </summary>
    sealed class VersionDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return Type.GetType(string.Format("{0}, {1}", typeName, Assembly.GetExecutingAssembly().FullName));
        }
    }
}
