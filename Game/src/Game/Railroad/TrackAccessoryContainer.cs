/*
 * A zero-length point on a connection that groups track accessories, at most one of each concrete
 * type, kept sorted by ExecutionOrder. Tracks look containers up by position and call the trigger
 * methods. Each trigger passes the train to every accessory that implements the matching handler
 * interface, in that order, until one reports it handled the train. Trains in shunting mode
 * trigger nothing. Save data records the connection and accessories by name and, when linked,
 * registers the container with its holder at its grid point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board.Build;
using Game.Railroad.Sensor;
using UnityEngine;
using Utils;

namespace Game.Railroad {
  public class TrackAccessoryContainer : Point {
    [Serializable]
    public class SavedRailNetworkData : Point.SavedRailNetworkData<TrackAccessoryContainer> {
      private SavedNodeNameReference connection;
      private List<SavedNodeNameReference> trackAccessories;

      private SavedRailNetworkData() {}

      public SavedRailNetworkData(TrackAccessoryContainer trackAccessoryContainer) : base(trackAccessoryContainer) {
        connection = new SavedNodeNameReference(trackAccessoryContainer.Connection);
        trackAccessories = trackAccessoryContainer.TrackAccessories.Select(t => new SavedNodeNameReference(t)).ToList();
      }

      public override Node Create() => new TrackAccessoryContainer(gridPoint);

      /// <summary>
      /// Saved accessory references that don't resolve to a TrackAccessory become null entries. If
      /// the connection is not an accessory holder, the container is logged and left unregistered.
      /// </summary>
      public override void LinkPass1(TrackAccessoryContainer container) {
        base.LinkPass1(container);
        container.Connection = connection.GetNode() as Connection;
        container.TrackAccessories = trackAccessories.Select(t => t.GetNode() as TrackAccessory).ToList();
        if (!(container.Connection is INodeAccessoryHolder target)) {
          Debug.Log($"Connection [{container.Connection}] is not a INodeAccessoryHolder");
          return;
        }
        target.AssignTrackAccessoryContainer(container, gridPoint);
      }
    }

    public override EMaxConnectionsCount MaxConnectionsCount => EMaxConnectionsCount.Two;
    public override float Length => 0f;

    public Connection Connection { get; private set; }

    public List<TrackAccessory> TrackAccessories = new List<TrackAccessory>();

    public TrackAccessoryContainer(Vector2 gridPoint, Connection connection = null) : base(gridPoint)
      => Connection = connection;

    public override string GetNamePrefix() => "Track accessory container";

    public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

    public override void AfterTrainEntered(Train.Train train) {
      TriggerContactAutomation(train);
    }

    /// <summary>
    /// After a split or join the container moves to the given track and is registered there under
    /// its position on that track.
    /// </summary>
    public void UpdateAfterTrackSplitOrJoin(Track track) {
      Connection = track;
      track.AssignTrackAccessoryContainer(this, GridPoint);
    }

    /// <summary>
    /// Invoked by approximately middle of the train (but not temporarily stopped).
    /// </summary>
    public virtual void TriggerContactAutomation(Train.Train train) {
      if (train.OperationMode == Train.OperationMode.Shunting)
        return;

      // The first handler that returns true ends the loop, so accessories later in ExecutionOrder
      // are skipped.
      foreach (var contactAutomation in TrackAccessories.OfType<IContactAutomationHandler>()) {
        if (contactAutomation.TriggerContactAutomation(train))
          return;
      }
    }

    /// <summary>
    /// Invoked by approximately middle of the train or automatically during platform departure
    /// </summary>
    public virtual void TriggerArrivalAutomation(Train.Train train) {
      if (train.OperationMode == Train.OperationMode.Shunting)
        return;

      foreach (var arrivalAutomation in
        TrackAccessories.OfType<IArrivalAutomationHandler>()) {
        if (arrivalAutomation.TriggerArrivalAutomation(train))
          return;
      }
    }

    /// <summary>
    /// Invoked automatically when train leaves platform
    /// </summary>
    public virtual void TriggerDepartureAutomation(Train.Train train) {
      if (train.OperationMode == Train.OperationMode.Shunting)
        return;

      foreach (var departureAutomation in
        TrackAccessories.OfType<IDepartureAutomationHandler>()) {
        if (departureAutomation.TriggerDepartureAutomation(train))
          return;
      }
    }

    /// <summary>
    /// With no connection the base directions apply. At an end point of the connection it offers
    /// the track's direction there plus the non-sharp turns from the opposite direction. Mid-track
    /// it offers the two directions along the track.
    /// </summary>
    public override IEnumerable<GridDirection> PossibleTrackDirections() {
      if (Connection == null) {
        foreach (var gridDirection in base.PossibleTrackDirections()) {
          yield return gridDirection;
        }
      }
      else if (Connection.EndPointGridPoints.Contains(GridPoint)) {
        var connectionDirection = Connection.GridDirectionAt(GridPoint);
        yield return connectionDirection;
        foreach (var nonSharpTurn in connectionDirection.Opposite().NonSharpTurns()) {
          yield return nonSharpTurn;
        }
      } else {
        yield return Connection.GridDirectionAt(GridPoint);
        yield return Connection.GridDirectionAt(GridPoint, true);
      }
    }

    public TTrackAccessory GetTrackAccessoryOfType<TTrackAccessory>() where TTrackAccessory : TrackAccessory =>
      TrackAccessories.OfType<TTrackAccessory>().FirstOrDefault();

    /// <summary>
    /// Rejects a second accessory of the same exact type. It then replaces the list with one sorted
    /// by ExecutionOrder, which sets the order the triggers visit, and attaches the new accessory
    /// to the connection when there is one.
    /// </summary>
    public void AddTrackAccessory(TrackAccessory trackAccessory) {
      if (TrackAccessories.Any(t => t.GetType() == trackAccessory.GetType())) {
        throw new ArgumentException($"{trackAccessory.GetType()} already added");
      }
      TrackAccessories.Add(trackAccessory);
      TrackAccessories = TrackAccessories.OrderBy(t => t.ExecutionOrder).ToList();
      if (Connection != null) trackAccessory.AssignToConnection(Connection);
    }

    public void RemoveTrackAccessory(TrackAccessory trackAccessory) {
      TrackAccessories.Remove(trackAccessory);
    }

    /// <summary>
    /// Refreshes only AutoSignalSensor accessories, and only when the container sits on a
    /// connection.
    /// </summary>
    public void RefreshSignals() {
      if (Connection == null) return;
      TrackAccessories.OfType<AutoSignalSensor>().ForEach(sensor => sensor.AssignSignals());
    }

    public bool IsEmpty() => TrackAccessories.Count == 0;
  }
}
