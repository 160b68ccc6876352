/*
 * A points path placed with the dotted-path prefab instead of the default track path prefab, with
 * its grid points scaled exactly as PointsPathPlaceable does.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class DottedPathPlaceable : PointsPathPlaceable
    {
        public DottedPathPlaceable(List<Vector2> path, Color color, int sortOrder = DefaultSortOrder, float width = 18,
            bool animate = false)
            : base(path, color, sortOrder, width, false, "Assets/Prefabs/Placeables/Focus Views/Dotted Path View.prefab")
        {
        }
    }
}
