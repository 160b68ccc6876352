using UnityEngine;

namespace Game.FocusViews.Placeables
{
    /// Used in FocusViews for track pathes.
    public interface ITrackPathPlaceable
    {
        /// <summary>
        /// World points along the path, already scaled for the view.
        /// </summary>
        Vector3[] ScaledGridPoints { get; }
        Color Color { get; }

        /// Sort order relative to <see cref="BoardTrackPlaceable"/>
        int SortOrder { get; }

        /// <summary>
        /// Line width of the drawn path.
        /// </summary>
        float Width { get; }

        /// <summary>
        /// Whether the path is drawn with animation.
        /// </summary>
        bool Animate { get; }
    }
}
