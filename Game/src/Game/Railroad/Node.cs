/*
 * Base model for every rail network element, holding the state that trains, routing, maintenance
 * and delayed construction read and write. Trains are registered through AddTrain and RemoveTrain,
 * which move AllocationState between Free, Occupied and Shunting. Each change of allocation or
 * activity refreshes the attached BoardNode so the board view follows the model. The BoardNode
 * link goes both ways: the setter clears the old board object's back-reference before wiring the
 * new one. Names built by SetName embed the repository type name and grid coordinates, and saved
 * references resolve by them; FriendlyName is only the display label.
 */
using System;
using System.Collections.Generic;
using Game.Board.Build;
using Game.Building;
using Game.Train;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game.Railroad
{
    public abstract class Node : IModelObject, IConstructible
    {
        /// <summary>
        /// Setting first detaches the previous board object by nulling its Node. It then attaches
        /// the new one and copies Name onto it. If the new value fails NotNull, the link stays
        /// cleared. Assigning the same object again detaches and re-attaches it.
        /// </summary>
        [CanBeNull]
        public BoardNode BoardNode
        {
            get => boardNode;
            set 
            {
                if(boardNode.NotNull())
                    boardNode.Node = null;
                
                boardNode = value;
                
                if(!value.NotNull())
                    return;
                
                boardNode.Node = this;
                boardNode.name = Name;
            }
        }
        public IBoardObject BoardObject => BoardNode;

        // Maintenance (Game/Maintenance): tracks, switches, signals, auto blocks and sensors wear
        // from 1 (new) towards 0 and may malfunction.
        public bool HasCondition => this is Track || this is Switch || this is Semaphore || this is AutoBlock
                                    || this is Sensor.AutoSignalSensor;
        public float Condition { get; set; } = 1f;
        public bool IsMalfunctioned { get; private set; }

        /// <summary>
        /// The malfunction flag overrides the wear level. Otherwise the balance profile maps
        /// Condition to a status. With no profile available the node counts as Healthy.
        /// </summary>
        public Maintenance.MaintenanceStatus MaintenanceStatus => IsMalfunctioned
            ? Maintenance.MaintenanceStatus.Malfunctioned
            : Context.Ctx.Deps.MaintenanceBalanceProfile?.GetStatus(Condition) ?? Maintenance.MaintenanceStatus.Healthy;

        /// <summary>
        /// Only the flag changes and Condition is left as it is, so clearing the flag falls
        /// straight back to the condition-based status.
        /// </summary>
        public void SetMalfunctioned(bool malfunctioned)
        {
            IsMalfunctioned = malfunctioned;
        }

        // Construction (Game/Building/DelayedConstruction): with construction time on, a node being
        // built or demolished is out of service until its duration has passed in game time.
        public ConstructionState ConstructionState { get; private set; }
        public float ConstructionDuration { get; private set; }
        public float ConstructionTimeRemaining { get; private set; }
        /// <summary>
        /// Any state other than None means building or demolishing. While that lasts the node is
        /// not operational and blocks traversal.
        /// </summary>
        public bool IsConstructionInProgress => ConstructionState != ConstructionState.None;
        public bool IsOperational => !IsConstructionInProgress;
        public bool ConstructionBlocksTraversal => IsConstructionInProgress;
        /// <summary>
        /// Fraction complete from 0 to 1: with a duration of 10 and 4 remaining, 1 - 4/10 = 0.6. A
        /// zero duration reports 1, so there is no division by zero.
        /// </summary>
        public float ConstructionProgress => ConstructionDuration > 0f
            ? 1f - ConstructionTimeRemaining / ConstructionDuration
            : 1f;

        /// <summary>
        /// Sets all three values exactly as given, with no checks, so a construction in progress
        /// can be reapplied.
        /// </summary>
        public void RestoreConstructionState(ConstructionState state, float remaining, float duration)
        {
            ConstructionState = state;
            ConstructionTimeRemaining = remaining;
            ConstructionDuration = duration;
        }

        /// <summary>
        /// Puts the node back in service by clearing the state and zeroing both timers, after which
        /// ConstructionProgress reports 1.
        /// </summary>
        public void CancelConstructionState()
        {
            ConstructionState = ConstructionState.None;
            ConstructionTimeRemaining = 0f;
            ConstructionDuration = 0f;
        }

        /// <summary>
        /// When the time runs out a building node comes into service and a demolishing node is
        /// bulldozed (or re-armed / cancelled by DelayedConstruction).
        /// </summary>
        public void TickConstructionTimer(float deltaTime)
        {
            if (!IsConstructionInProgress)
                return;
            // Clamped at 0 so an overshooting tick ends at 0 rather than going negative: 0.5
            // remaining minus 0.8 gives 0, not -0.3.
            ConstructionTimeRemaining = Mathf.Max(0f, ConstructionTimeRemaining - deltaTime);
            if (ConstructionTimeRemaining > 0f)
                return;
            // Demolition hands over to DelayedConstruction and returns without clearing the state
            // here.
            if (ConstructionState == ConstructionState.Demolishing)
            {
                DelayedConstruction.CompleteDemolition(this);
                return;
            }
            // A finished build clears the state before notifying the board node, so IsOperational
            // is already true when the board reacts.
            CancelConstructionState();
            BoardNode?.OnConstructionCompleted();
        }

        /// <summary>
        /// Switch, semaphore, auto block and auto signal sensor each map to their own malfunction
        /// kind. Tracks and every other node type fall through to TrackDefect.
        /// </summary>
        public Maintenance.DisruptionType GetDisruptionTypeForNode() => this switch
        {
            Switch => Maintenance.DisruptionType.SwitchMalfunction,
            Semaphore => Maintenance.DisruptionType.SignalMalfunction,
            AutoBlock => Maintenance.DisruptionType.AutoBlockMalfunction,
            Sensor.AutoSignalSensor => Maintenance.DisruptionType.SensorMalfunction,
            _ => Maintenance.DisruptionType.TrackDefect
        };

        public virtual float MaxSpeed => 55.555557f;
        /// <summary>
        /// Filled only through AddTrain and RemoveTrain; the list object is created once in the
        /// constructor.
        /// </summary>
        public List<Train.Train> Trains { get; private set; }

        public abstract float Length { get; }
        /// <summary>
        /// The first naming also generates a FriendlyName from the type prefix plus the first four
        /// characters of a new GUID, such as "Platform 3f9a". Later renames keep it, but the board
        /// node's name follows every change.
        /// </summary>
        public string Name
        {
            get => nodeName;
            private set
            {
                nodeName = value;
                if (FriendlyName == null)
                {
                    FriendlyName = GetNamePrefix() + " " + Guid.NewGuid().ToString().Substring(0, 4);
                }
                if (BoardNode != null)
                {
                    BoardNode.SetName(value);
                }
            }
        }
        public string FriendlyName;
        string IModelObject.FriendlyName => FriendlyName;
        public bool BuiltFromInventory { get; set; }

        /// <summary>
        /// Activate and Deactivate run only when the value actually flips. Setting the same value
        /// again just refreshes the board node.
        /// </summary>
        public bool Active
        {
            get => active;
            set
            {
                var wasActive = active;
                active = value;
                if (!wasActive && active) 
                    Activate();
                if (!active && wasActive)
                    Deactivate();
                if(BoardNode != null)
                    BoardNode.Refresh();
            }
        }
        private bool active;
        public bool Destroyed;
        
        /// <summary>
        /// Every assignment refreshes the board node, even when the value is unchanged.
        /// </summary>
        public virtual State AllocationState
        {
            get => allocationState;
            set
            {
                allocationState = value;
                if(BoardNode != null)
                    BoardNode.Refresh();
            }
        }

        /// <summary>
        /// Construction work is allowed only while the node is Free or Allocated, so not while it
        /// is Occupied, Shunting or Operational.
        /// </summary>
        public bool StatePermitsConstruction => AllocationState is State.Free or State.Allocated;

        /// <summary>
        /// Raised once per train added by the base AfterTrainAdded. An override that skips the base
        /// call leaves it unchanged.
        /// </summary>
        public int UsageCount;

        public enum State
        {
            Free,
            Allocated,
            Occupied,
            Shunting,
            Operational
        }

        public abstract string GetNamePrefix();
        public abstract ISavedRailNetworkData GetSavedRailNetworkData();
        public ISavedModelObjectData GetSavedModelObjectData() => GetSavedRailNetworkData();

        protected Node()
        {
            Trains = new List<Train.Train>();
        }

        protected virtual void AfterTrainAdded(Train.Train train)
        {
            UsageCount++;
        }

        protected virtual void AfterTrainRemoved(Train.Train train)
        {}
        public virtual void AfterTrainEntered(Train.Train train)
        {}
        public virtual void AfterTrainExited(Train.Train train)
        {}

        protected virtual void Activate() {}
        protected virtual void Deactivate() {}

        /// <summary>
        /// Shunting is kept so that a shunting move stays shunting. Any other state, Allocated
        /// included, becomes Occupied. AfterTrainAdded then runs with the train already in the
        /// list.
        /// </summary>
        public virtual void AddTrain(Train.Train train)
        {
            Trains.Add(train);
            AllocationState = AllocationState == State.Shunting ? State.Shunting : State.Occupied;
            AfterTrainAdded(train);
        }
        /// <summary>
        /// Allocated is kept. Otherwise the state holds while other trains remain and becomes Free
        /// when the last one leaves. For example, Occupied with two trains stays Occupied after one
        /// removal and becomes Free after the second.
        /// </summary>
        public void RemoveTrain(Train.Train train)
        {
            Trains.Remove(train);
            AllocationState =
                AllocationState == State.Allocated ? State.Allocated : 
                Trains.Count > 0 ? AllocationState : State.Free;
            AfterTrainRemoved(train);
        }
        public virtual void AfterTrainStopped(Train.Train train)
        {}
        
        /// <summary>
        /// The from node is not used here, though overrides may use it. With both flags false, only
        /// a Free, active node can be entered.
        /// </summary>
        public virtual bool CanEnter(Node from, bool allowNonFreeNodes, bool allowInactiveNodes)
        {
            return (allowNonFreeNodes || AllocationState == State.Free) && (allowInactiveNodes || Active);
        }

        private BoardNode boardNode;
        private State allocationState;
        private string nodeName;

        /// <summary>
        /// Produces names such as "Node:Platform:3:5" from the repository name and one grid point.
        /// </summary>
        public void SetName(float x, float y)
        {
            Name = $"Node:{GetNodeRepositoryName()}:{x}:{y}";
        }

        /// <summary>
        /// Goes through the Name setter, so a random FriendlyName is generated if none exists yet.
        /// SavedNodeFull.LoadState sets the real one afterwards.
        /// </summary>
        public void SetNameAfterLoad(string name)
        {
            Name = name;
        }

        public void SetFriendlyName(string friendlyName)
        {
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// Produces names such as "Node:Track:1,2-3,4:45" from both grid points and the first
        /// angle.
        /// </summary>
        public void SetName(float x, float y, float xx, float yy, int firstAngle)
        {
            Name = $"Node:{GetNodeRepositoryName()}:{x},{y}-{xx},{yy}:{firstAngle}";
        }

        protected virtual string GetNodeRepositoryName()
        {
            return GetType().Name;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Wires both directions, adding the point to the connection's neighbours and the
        /// connection to the point's list. If either side is null, nothing happens.
        /// </summary>
        public static void Connect(Point point, Connection connection)
        {
            if (point == null || connection == null)
                return;
            
            connection.AddNeighbour(point);
            point.AddConnection(connection);
        }
        
        public static void Disconnect(Point point, Connection connection)
        {
            if (point == null || connection == null)
                return;
            
            point.RemoveConnection(connection);
            connection.RemoveNeighbour(point);
        }

        /// <summary>
        /// Scans the track's two end slots for a TrackEnd at the given grid point. It empties the
        /// first matching slot and returns that end, or returns null when neither slot matches.
        /// </summary>
        public static TrackEnd RemoveTrackEnd(Track track, Vector2 at)
        {
            for (var i = 0; i < 2; ++i)
            {
                if (!(track.EndPoints[i] is TrackEnd trackEnd) || trackEnd.GridPoint != at)
                    continue;

                var pt = trackEnd;

                track.EndPoints[i] = null;

                return pt;
            }
            return null;
        }

        public virtual ISavedNodeState GetSavedState()
        {
            return new SavedNodeState(this);
        }
        /// <summary>
        /// Compares the private name fields by string equality, so two nodes that were never named
        /// compare equal.
        /// </summary>
        public bool EqualsByName(Node other)
        {
            if (other == null)
                return false;
            return string.Equals(nodeName, other.nodeName);
        }

        /// <summary>
        /// An inactive node stops trains as if it were a track end.
        /// </summary>
        public virtual StopReason ShallTrainStopHere(Train.Train train, Node previousNode)
        {
            if (!active)
                return StopReason.TrackEnd;
            
            return StopReason.NoStop;
        }

        public virtual bool ShallDisposeTrain(Train.Train train)
        {
            return false;
        }
        
        public virtual void Destroy()
        {
            Destroyed = true;
        }

        /// <summary>
        /// True only when no train is on the node but it still holds a non-Free state, such as an
        /// allocation left behind.
        /// </summary>
        public bool CanResetAllocationNode()
        {
            return Trains.Count == 0 && AllocationState != State.Free;
        }

        /// <summary>
        /// Puts every connection a broken-down train stands on into shunting, so a service loco may
        /// come onto it and couple.
        /// </summary>
        public static void MarkBrokenDownSpan(Train.Train train)
        {
            // Nodes that are not connections are skipped.
            foreach (Node node in train.OccupiedNodes)
            {
                (node as Connection)?.EnterBreakdownShunting();
            }
        }

        public void ResetAllocationState()
        {
            if (!CanResetAllocationNode())
                return;
            
            AllocationState = State.Free;
        }
    }
}
