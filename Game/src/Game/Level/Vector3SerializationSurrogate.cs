using System.Runtime.Serialization;
using UnityEngine;

namespace Game.Level
{
    /// <summary>
    /// Lets BinaryFormatter read and write Vector3 (not serializable itself) in legacy saves as
    /// its three components.
    /// </summary>
    sealed class Vector3SerializationSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            var vector = (Vector3) obj;
            info.AddValue("x", vector.x);
            info.AddValue("y", vector.y);
            info.AddValue("z", vector.z);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            return new Vector3(info.GetSingle("x"), info.GetSingle("y"), info.GetSingle("z"));
        }
    }
}
