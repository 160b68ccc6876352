/*
 * Base for construction actions that lay a connector: subclasses supply the connector's point
 * path, the point lists of connections to build, and existing connection points paired with their
 * grid direction.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Placeables;
using static Game.Score.Wallet;
using Game.Railroad;
using FMODUnity;
using UnityEngine;
using UnityEngine.InputSystem;
using static UnityEngine.InputSystem.InputAction;

namespace Game.Building
{
    public abstract class ConnectorConstructionAction : ConstructionAction
    {
        public abstract IList<Vector2> Connector { get; }
        public abstract IList<List<Vector2>> ConnectionsToBuild { get; }
        public abstract IList<Tuple<Vector2, GridDirection>> PreexistingConnectionPoints { get; }
    }
}
