/*
 * A worker for one building item that can be selected, re-evaluated and asked for the construction
 * actions at a grid point.
 */
using System.Collections.Generic;
using Game.Board;
using UnityEngine;

namespace Game.Building
{
    public interface IConstructionWorker
    {
        IBuildingItem BuildingItem { get; }

        void Reevaluate();

        void Select();

        void Deselect();

        IFocusable Focused { get; }

        IList<ConstructionAction> EvaluateConstructionActions(Vector2 gridPoint);
    }
}
