using System.Collections.Generic;
using UnityEngine;

namespace Game.Building
{
    /// <summary>
    /// A bulldozer that removes a connector section dragged from an origin to a destination cell.
    /// </summary>
    public interface IConnectorBulldozer : IBulldozer
    {
        IList<ConstructionAction> EvaluateConstructionActions(Vector2 originGridPoint, Vector2 destinationGridPoint);
    }
}
