/*
 * Declares a placeable in a stacking group, with visibility, an offset and index within the group,
 * and sort orders; IComparable lets members of a group be sorted against each other.
 */
using System;
using UnityEngine;

namespace Game.Placeables
{
    public interface IStackingPlaceable : IPlaceable, IComparable<IStackingPlaceable>
    {
        PlaceableStackingGroup Group { get; set; }
        bool Visible { get; set; }
        Vector3 OffsetInGroup { get; set; }
        int OffsetInGroupIndex { get; set; }
        bool AlwaysExpanded { get; }
        Vector3 OffsetStep { get; }
        string GroupId { get; }
        bool RequiresGroupToBeExpanded { get; }
        long StackSortingOrder { get; }
        int SortingOrderByIndexInGroup { set; }
    }
}
