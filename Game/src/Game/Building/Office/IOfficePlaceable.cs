using Game.Placeables;
using UnityEngine;

namespace Game.Building.Office
{
    /// <summary>
    /// An office on the board that can hold other placeables.
    /// </summary>
    public interface IOfficePlaceable : IPlaceable, IPlaceableContainer
    {
        /// Whether the mouse is currently hovered over this item. Can be used for glowing highlight sprites if not selected so far.
        bool IsHovered { get; }
        
        /// Describes the absolute position of the office(Model). Usually colletion it straight in the middle
        /// of the assigned platform.
        Vector3 PlacingPosition { get; }

        /// Itself usually has a connector to its platform. This property is used for creating debug lines and for pathfinding.
        Vector3? ConnectorTo { get; }

        /// "Valid configuration" means "non-empty string and platform assigned" (ContractOffice) or platform only (PersonnelOffice)
        bool IsConfigurationValid { get; }

        /// Whether the given office is active (thus it can actually hook-up contracts to open interactions for example)
        bool Active { get; set; }

        /// <summary>
        /// The office model, untyped so that one interface serves every office kind.
        /// </summary>
        Office UntypedOffice { get; }
    }
}
