using System;
using System.Collections.Generic;
using Game.Building.Connector;
using Utils;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Building
{
    /// <summary>
    /// A construction worker that removes a model object and reports its refund.
    /// </summary>
    public interface IBulldozer : IConstructionWorker
    {
        /// IBuilder callback. Obsolete since we do not stack ConstructionWorkers anymore so far.
        /// Bulldozer: Whether this bulldozer can bulldoze at the same time, e.g. for the new bulldozer implementations
        /// which handle multiple simultaneous posibilities.
        /// Builder: Whether this bulldozer is focused and hence has to close the configuration panel when evaluating gridpoints with other bulldozers.
        [Obsolete("Use PrimaryAction")]
        bool CanBulldoze { get; }

        /// <summary>
        /// Whether bulldozing passes down to objects beneath this one.
        /// </summary>
        bool ShallDescend { get; }

        /// Bulldozer: Whether this bulldozer has a context action e.g. locating the model via searching.
        /// Builder: Whether this bulldozer can be configured (e.g. keyboard dialog for stations)
        bool HasConfigurationContextAction { get; }

        /// <summary>
        /// True when this bulldozer modifies, rather than removes, objects of the given building
        /// item.
        /// </summary>
        bool AmendsBuilding(IBuildingItem buildingItem);

        [Obsolete("Use PrimaryAction")]
        int? AmountToRefund { get; }

        [Obsolete("Use PrimaryAction")]
        CachedLocalizedString BulldozingMessage { get; }
        
        /// Returns a list of tuples with item and amount of items to refund
        [Obsolete("Use PrimaryAction")]
        IList<Tuple<IBuildingItem, int>> ItemsToRefund { get; }

        /// <summary>
        /// True once the bulldozed object has been removed.
        /// </summary>
        bool IsCleared { get; }

        /// <summary>
        /// The object removed by the last Bulldoze call.
        /// </summary>
        IModelObject Bulldozed { get; }

        /// <summary>
        /// Removes the object and returns it, so that it can be refunded or grabbed.
        /// </summary>
        IModelObject Bulldoze();
        
        void PlayBulldozingAnimation();

        void PlayGrabbingAnimation();
    }
}
