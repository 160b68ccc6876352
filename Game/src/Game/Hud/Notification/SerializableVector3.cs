using System;
using UnityEngine;

namespace Game.Hud.Notification
{
    /// <summary>
    /// Vector3 as three plain floats so saved notifications can be serialized; converts both ways
    /// implicitly.
    /// </summary>
    [Serializable]
    public struct SerializableVector3
    {
        public float x;
        public float y;
        public float z;

        public SerializableVector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator Vector3(SerializableVector3 value) => new Vector3(value.x, value.y, value.z);

        public static implicit operator SerializableVector3(Vector3 value) => new SerializableVector3(value.x, value.y, value.z);
    }
}
