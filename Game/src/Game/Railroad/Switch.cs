/*
 * Models a rail switch as a board point joining many connections. Each pair of connections more
 * than 90 degrees apart forms a possible link, and exactly one link, or none, is the current
 * setting. Any change to the connection set calls UpdateLinks, which rebuilds the links and keeps
 * or re-chooses the setting. Trains ask GetNextInPath for their route, and HandleRunThrough
 * realigns the switch when a train takes another route. Players cycle the setting only while the
 * switch is free. A diverging setting caps MaxSpeed. Saved data recreates the switch bare and
 * rebuilds its links in LinkPass2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Train;
using Newtonsoft.Json;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public class Switch : Point, IFocusViewModel
    {
        public override EMaxConnectionsCount MaxConnectionsCount => EMaxConnectionsCount.Many;

        /// <summary>
        /// Speed caps for a diverging setting; the higher one applies once the SwitchSpeed research
        /// is done.
        /// </summary>
        private const float MaxSpeedToBranchTrackDefault = Units.KilometersPerHour * 80f;
        private const float MaxSpeedToBranchTrackUpgraded = Units.KilometersPerHour * 120;

        /// <summary>
        /// Only a diverging setting caps the speed; a straight setting or an unset switch uses the
        /// base point speed.
        /// </summary>
        public override float MaxSpeed
        {
            get
            {
                if (setToDivergingBranch)
                {
                    if (!Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.SwitchSpeed))
                    {
                        return MaxSpeedToBranchTrackDefault;
                    }
                    else
                        return MaxSpeedToBranchTrackUpgraded;
                }
                else
                {
                    return base.MaxSpeed;
                }
            }
        }

        /// <summary>
        /// Null until UpdateLinks first runs with a connection count other than one. Ordered by the
        /// source connection's azimuth, which sets the cycling order.
        /// </summary>
        private List<Link> possibleLinks;

        /// <summary>
        /// Holds the current link's two ends, or two nulls when unset; a new array is assigned on
        /// every change.
        /// </summary>
        public Connection[] Connected { get; private set; } = new Connection[2];
        bool setToDivergingBranch;

        private Link linkedInternal;

        /// <summary>
        /// Assigning here also refreshes Connected and the diverging flag, so the setting must
        /// change through this property. An angle of 180 or -180 counts as straight; anything else
        /// is diverging.
        /// </summary>
        private Link linked
        {
            get => linkedInternal;
            set
            {
                linkedInternal = value;
                if (value == null)
                {
                    Connected = new Connection[2];
                    setToDivergingBranch = false;
                    return;
                }

                Connected = new[] {value.LinkedConnections[0], value.LinkedConnections[1]};
                setToDivergingBranch = Math.Abs(value.Angle) != 180f;
            }
        }

        public BoardSwitch BoardSwitch => (BoardSwitch) BoardNode;

        public override float Length => 0f;

        private Switch(Vector2 gridPoint) : base(gridPoint)
        {
        }

        /// <summary>
        /// Without a board switch, BoardNode and Active keep their defaults.
        /// </summary>
        public Switch(Vector2 gridPoint, BoardSwitch boardSwitch) : this(gridPoint)
        {
            if (boardSwitch == null) return;

            BoardNode = boardSwitch;
            Active = true;
        }

        /// <summary>
        /// Yields the far end of every possible link that contains from, so a trunk with two
        /// branches gives both branches.
        /// </summary>
        public override IEnumerable<Connection> GetDirections(Connection from)
        {
            foreach (var link in possibleLinks)
            {
                if (link.LinkedConnections.Contains(from))
                {
                    yield return link.OppositeConnection(from);
                }
            }
        }

        public override string GetNamePrefix() => "Switch";

        /// <summary>
        /// Single throws unless exactly one possible link joins the two connections.
        /// </summary>
        public float Angle(Connection from, Connection to)
        {
            return possibleLinks
                .Single(link => link.LinkedConnections.Contains(from) && link.LinkedConnections.Contains(to)).Angle;
        }

        public bool HasConnection(Connection connection) => connection != null && Connections.Contains(connection);

        /// <summary>
        /// True when the two connections lead to the same far point.
        /// </summary>
        private bool IsPreventingLoop(List<Connection> connections) =>
            connections.Count == 2 &&
            connections[0].OppositePoint(this) == connections[1].OppositePoint(this);

        private bool IsConnectingAutoBlocks(List<Connection> connections) =>
            connections.Count > 1 && connections.All(connection => connection is AutoBlock);

        /// <summary>
        /// A crossing passes through its own link regardless of setting, and an unset switch gives
        /// null. A train coming from either end of the current link leaves by the other end.
        /// Otherwise the possible link from that connection with the largest angle is taken.
        /// </summary>
        public override Connection GetNextInPath(Connection from)
        {
            if (Crossing)
            {
                return GetDirections(from).Single();
            }

            if (linked == null)
                return null;

            if (linked.LinkedConnections[0] == from)
                return linked.LinkedConnections[1];

            if (linked.LinkedConnections[1] == from)
                return linked.LinkedConnections[0];

            // Example: if from belongs to links with angles 120 and 170, the 170 link wins.
            Link result = null;
            foreach (var link in possibleLinks)
            {
                if (link.LinkedConnections.Contains(from))
                {
                    if (null == result || link.Angle > result.Angle)
                        result = link;
                }
            }

            if (result != null)
                return result.OppositeConnection(from);


            return null;
        }

        /// <summary>
        /// The train goes on only if the node it came from is an end of some possible link;
        /// otherwise the switch acts as a track end.
        /// </summary>
        public override StopReason ShallTrainStopHere(global::Game.Train.Train train, Node previousNode)
        {
            foreach (var link in possibleLinks)
            {
                if (link.LinkedConnections[0] == previousNode)
                    return StopReason.NoStop;
                if (link.LinkedConnections[1] == previousNode)
                    return StopReason.NoStop;
            }

            return StopReason.TrackEnd;
        }

        /// <summary>
        /// Realigns the switch to the route a passing train takes, treating the train's first
        /// occupied node as the connection it came from. Crossings have no setting to change.
        /// </summary>
        public void HandleRunThrough(global::Game.Train.Train train)
        {
            if (Crossing)
                return;

            if (!(train?.OccupiedNodes?.First() is Connection))
            {
                Debug.LogError($"HandleRunThrough: Connection expected {train} {train?.OccupiedNodes} {train?.OccupiedNodes?.First()}");
                if (!Ctx.Deps.NodeRepository.Contains(this))
                {
                    Debug.LogError($"HandleRunThrough on {this} no longer in NodeRepository");
                }
                return;
            }

            Connection previousConnection = (Connection) train.OccupiedNodes.First();
            Connection nextConnection = GetNextInPath(previousConnection);
            // An unset switch is set to the train's route without raising RunThrough.
            if (linked == null)
            {
                Debug.LogError($"HandleRunThrough: not linked");
                if (!Ctx.Deps.NodeRepository.Contains(this))
                {
                    Debug.LogError($"HandleRunThrough on {this} no longer in NodeRepository");
                }
                SetConnected(previousConnection, nextConnection);

                return;
            }

            // The current link matches the route in either orientation, so nothing changes.
            if (linked.LinkedConnections[0] == previousConnection &&
                linked.LinkedConnections[1] == nextConnection)
                return;

            if (linked.LinkedConnections[1] == previousConnection &&
                linked.LinkedConnections[0] == nextConnection)
                return;

            Debug.Log($"Switch {this} run-through!");

            // RunThrough is raised only when the current link differs from the route taken.
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.RunThrough, this, train);

            SetConnected(previousConnection, nextConnection);
        }

        /// <summary>
        /// Null ends are ignored. A pair that no possible link joins makes SingleOrDefault yield
        /// null, which leaves the switch unset. The board view is refreshed after every accepted
        /// call.
        /// </summary>
        public void SetConnected(Connection connection1, Connection connection2)
        {
            if (connection1 == null || connection2 == null)
                return;

            Link link = possibleLinks.SingleOrDefault(l =>
                l.LinkedConnections.Contains(connection1) && l.LinkedConnections.Contains(connection2));
            linked = link;

            BoardSwitch?.UpdateConnections();
            BoardSwitch?.Refresh();
        }

        public void UpdateLinks()
        {
            // A single connection has nothing to link to.
            if (Connections.Count == 1)
            {
                possibleLinks?.Clear();
                linked = null;
                return;
            }

            // Link equality ignores order and angle, so Contains keeps a setting that still joins
            // the same two connections in the new list.
            possibleLinks = PossibleLinks(Connections);

            if (!possibleLinks.Contains(linked))
                linked = null;

            // default to a straight connection
            if (linked == null)
                linked = possibleLinks.FirstOrDefault(link => 180f == link.Angle);

            // If by any chance there is no link with such an angle, set up the switch to the first link
            if (linked == null)
                linked = possibleLinks.FirstOrDefault();

            // The board switch redraws its connections before the board node refreshes.
            BoardSwitch?.UpdateConnections();

            BoardNode?.Refresh();
        }

        /// <summary>
        /// Measures each connection's azimuth from this switch, sorts by it, and pairs every
        /// connection with every one, itself included. MathUtils.SmallerAngleDifference gives each
        /// link's angle. Pairs at 90 degrees or less are dropped, and Distinct collapses a pair met
        /// in both orders.
        /// </summary>
        private List<Link> PossibleLinks(IEnumerable<Connection> connections)
        {
            List<AngledConnection> angledConnections = connections
                .Select(connection => new AngledConnection(connection.AzimuthFrom(this), connection))
                .OrderBy(angledConnection => angledConnection.angle).ToList();

            return angledConnections.SelectMany(source => angledConnections.Select(destination =>
                    new Link(source.connection, destination.connection,
                        MathUtils.SmallerAngleDifference(source.angle, destination.angle))))
                .Where(link => link.Angle > 90f).Distinct().ToList();
        }

        /// <summary>
        /// Every change to the connection set rebuilds the links so the setting stays among them.
        /// </summary>
        public override void AddConnection(Connection connection)
        {
            base.AddConnection(connection);
            UpdateLinks();
        }

        public override void RemoveConnection(Connection connection)
        {
            base.RemoveConnection(connection);
            UpdateLinks();
        }

        public override void ReplaceConnection(Connection oldConnection, Connection newConnection)
        {
            base.ReplaceConnection(oldConnection, newConnection);
            UpdateLinks();
        }

        public bool CanBeSwitched() => AllocationState == Node.State.Free;

        public bool ChangeConnectionForward()
        {
            // The setting can only be changed while no train holds the switch and it has a link
            // to change to.
            if (AllocationState != Node.State.Free || possibleLinks.Count == 0) return false;

            // If the current link is not in the list IndexOf gives -1, so forward stepping lands
            // on index 0. Both methods divide by possibleLinks.Count, which is not zero here.
            int indexOfLink = possibleLinks.IndexOf(linked);
            indexOfLink++;

            // Example with three links: index 2 steps to 3, which wraps to 0.
            indexOfLink %= possibleLinks.Count;

            Link link = possibleLinks[indexOfLink];
            SetConnected(link.LinkedConnections[0], link.LinkedConnections[1]);

            return true;
        }

        public bool ChangeConnectionBackward()
        {
            // Adding Count before the modulo keeps the index non-negative: with three links, index
            // 0 steps to -1, then to 2, and an unset switch (-1) lands on index 1.
            if (AllocationState != Node.State.Free || possibleLinks.Count == 0) return false;

            int indexOfLink = possibleLinks.IndexOf(linked);
            indexOfLink--;
            indexOfLink += possibleLinks.Count;

            indexOfLink %= possibleLinks.Count;

            Link link = possibleLinks[indexOfLink];
            SetConnected(link.LinkedConnections[0], link.LinkedConnections[1]);

            return true;
        }

        public override ISavedNodeState GetSavedState()
        {
            return new SavedSwitchState(this);
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

        /// <summary>
        /// Two connections joined by one link, a plain pass-through.
        /// </summary>
        public bool Trivial => Connections.Count == 2 && possibleLinks.Count == 1;
        public bool Homogenous => AreConnectionsHomogenous(Connections);
        public bool PreventingLoop => IsPreventingLoop(Connections);
        public bool ConnectingAutoBlocks => IsConnectingAutoBlocks(Connections);
        /// <summary>
        /// No pair of connections is more than 90 degrees apart, or the list was cleared.
        /// </summary>
        public bool Incomplete => possibleLinks.Count == 0;

        /// <summary>
        /// Exactly two links that share no connection, so each train path through the switch is
        /// fixed.
        /// </summary>
        public bool Crossing =>
            possibleLinks?.Count == 2 &&
            possibleLinks[0].LinkedConnections[0] != possibleLinks[1].LinkedConnections[0] &&
            possibleLinks[0].LinkedConnections[0] != possibleLinks[1].LinkedConnections[1] &&
            possibleLinks[0].LinkedConnections[1] != possibleLinks[1].LinkedConnections[0] &&
            possibleLinks[0].LinkedConnections[1] != possibleLinks[1].LinkedConnections[1];

        /// <summary>
        /// All connections must agree on type, speed index, inventory origin and platform, with
        /// null standing for non-platform connections. An empty set counts zero distinct values and
        /// is not homogeneous.
        /// </summary>
        private bool AreConnectionsHomogenous(IEnumerable<Connection> connections)
        {
            return connections.Select(a => a.GetType()).Distinct().Count() == 1 &&
                   connections.Select(connection => connection.MaxSpeedIdx).Distinct().Count() == 1 &&
                   connections.Select(connection => connection.BuiltFromInventory).Distinct().Count() == 1 &&
                   connections.Select(connection => (connection as IPlatformConnection)?.Platform).Distinct().Count() ==
                   1;
        }

        private class AngledConnection
        {
            public readonly float angle;
            public readonly Connection connection;

            public AngledConnection(float angle, Connection connection)
            {
                this.angle = angle;
                this.connection = connection;
            }
        }

        /// <summary>
        /// An unordered pair of connections with the angle between them; equality and hashing
        /// ignore the angle and the order.
        /// </summary>
        private class Link
        {
            public readonly Connection[] LinkedConnections = new Connection[2];
            public readonly float Angle;


            public Link(Connection connection1, Connection connection2, float angle)
            {
                LinkedConnections[0] = connection1;
                LinkedConnections[1] = connection2;
                Angle = angle;
            }

            /// <summary>
            /// Returns the first end that is not from, or null if both ends are from.
            /// </summary>
            public Connection OppositeConnection(Connection from)
            {
                foreach (var connection in LinkedConnections)
                {
                    if (connection != from)
                        return connection;
                }

                return null;
            }


            protected bool Equals(Link other)
            {
                if (Equals(LinkedConnections[0], other.LinkedConnections[0]) &&
                    Equals(LinkedConnections[1], other.LinkedConnections[1]))
                    return true;

                if (Equals(LinkedConnections[0], other.LinkedConnections[1]) &&
                    Equals(LinkedConnections[1], other.LinkedConnections[0]))
                    return true;

                return false;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((Link) obj);
            }

            public override int GetHashCode()
            {
                // The product of the two hashes does not depend on order, matching Equals; a null
                // end counts as 1.
                return (LinkedConnections[0] != null ? LinkedConnections[0].GetHashCode() : 1) *
                       (LinkedConnections[1] != null ? LinkedConnections[1].GetHashCode() : 1);
            }
        }

        [Serializable]
        public class SavedRailNetworkData : Point.SavedRailNetworkData<Switch>
        {
            private SavedRailNetworkData()
            {
            }

            public SavedRailNetworkData(Switch @switch) : base(@switch)
            {
            }

            /// <summary>
            /// Recreates only the bare switch at its grid point, with no board switch attached.
            /// </summary>
            public override Node Create() => new Switch(gridPoint);

            public override void LinkPass2(Switch swič)
            {
                base.LinkPass2(swič);
                // Links can only be built once base linking has attached the connections.
                swič.UpdateLinks();
            }
        }
    }
}
