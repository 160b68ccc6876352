/*
 * A canvas-based base for office configuration panels, holding the placeables nested inside the
 * panel.
 */
using System.Collections.Generic;
using Game.Placeables;
using Game.Placeables.Items;

namespace Game.Building.Office.FocusView
{
    public abstract class OfficeConfigurationPlaceable : AddressablePlaceable, IPlaceableContainer
    {
        public override bool UsingCanvas => true;

        /// <summary>
        /// Subclasses add and remove entries here, such as the contract icons.
        /// </summary>
        public List<IPlaceable> NestedPlaceables { get; } = new();

        protected OfficeConfigurationPlaceable(string address) : base(address, null) { }
    }
}
