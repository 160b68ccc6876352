/*
 * Named checkmark colour kinds, plus a serializable pair that maps one kind to a concrete Unity
 * Color.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements
{
    public enum CheckmarkColor
    {
        Default,
        Green,
        Red,
        Orange,
    }

    /// <summary>
    /// The Serializable attribute lets Unity store and edit these pairs in fields.
    /// </summary>
    [Serializable]
    public struct CheckmarkColorConfig
    {
        public CheckmarkColor ColorType;
        public Color Color;
    }
}
