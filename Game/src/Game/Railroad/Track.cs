/*
 * Models a rail track as a connection whose shape is a BendingLine of grid points. Its two end
 * points are the first and last of those points. Accessory containers are kept in a dictionary
 * keyed by distance along the line: GetOrCreateTrackAccessoryContainer fills it, and
 * AfterTrainMoved and AfterTrainEntered scan it to fire contact automation as trains pass. Whether
 * the track serves a station is worked out on each read by searching those containers for a
 * Platform, and the stop, entry, exit, activation and disposal logic all branch on that. The
 * nested save data stores the bending points and rebuilds a Platform accessory from saved station
 * fields when a platform number is present.
 */
using Game.Board;
using Game.Board.Build;
using Game.Context;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace Game.Railroad {
  public sealed class Track : Connection, IPlatformConnection, INodeAccessoryHolder, IBendingConnection, IFocusViewModel {
    [Serializable]
    public class SavedRailNetworkData : Connection.SavedRailNetworkData<Track> {
      private readonly List<Vector2> bendingGridPoints;

      [Obsolete("For loading old saves. Platform is a TrackAccessory and saves itself")]
      private readonly SavedStationReference stationReference;
      [Obsolete("For loading old saves. Platform is a TrackAccessory and saves itself")]
      private readonly int? platformNumber;
      [Obsolete("For loading old saves. Platform is a TrackAccessory and saves itself")]
      private Vector2? platformPosition;

      private SavedRailNetworkData() {}

      public SavedRailNetworkData(Track track) : base(track) => bendingGridPoints = track.BendingGridPoints;

      public override Node Create() => new Track(bendingGridPoints);

      /// <summary>
      /// Base linking runs first. A platform is rebuilt only when a platform number was saved.
      /// </summary>
      public override void AfterLinked(Track connection) {
        base.AfterLinked(connection);
        if(platformNumber.HasValue) BackwardCompatibility(connection);
      }

      private void BackwardCompatibility(Track track) {
        if(!platformNumber.HasValue) return;

        var station = stationReference?.Load();
        if(station == null) return;

        // With no saved position the platform goes at the midpoint of the two end points; for
        // example, ends (0,0) and (4,2) give (2,1).
        var position = platformPosition ?? Vector2.Lerp(track.EndPointGridPoints[0], track.EndPointGridPoints[1], 0.5f);
        // SingleOrDefault throws if the track already holds more than one container. With none, a
        // new container is created at the position.
        var container = track.TrackAccessoryContainers.Values.SingleOrDefault() ?? track.GetOrCreateTrackAccessoryContainer(position);
        var platform = new Platform(position) {
            Station = station,
            StationNumber = platformNumber.Value,
            Active = track.Active,
            BelongsTo = container
        };
        platform.SetName(position.x, position.y);
        container.AddTrackAccessory(platform);
        Ctx.Deps.NodeRepository.AddNode(platform);

        // Registers this track in the station's track table under the saved platform number.
        station.Tracks[(int) platformNumber] = track;
      }
    }

    /// <summary>
    /// Tracks that also gate entry here: CanEnter refuses entry when any of them fails its own base
    /// check.
    /// </summary>
    public readonly HashSet<Track> ConflictingTracks = new HashSet<Track>();

    public Board.BoardTrack BoardTrack => (Board.BoardTrack) BoardNode;
    public override BoardConnection BoardConnection => BoardTrack;

    public BendingLine BendingLine { get; } = new BendingLine();

    /// <summary>
    /// Keys are the floats returned by GetPositionOnTrack, so a container is found again only
    /// through a grid point that maps to the same value.
    /// </summary>
    public Dictionary<float, TrackAccessoryContainer> TrackAccessoryContainers { get; private set; } = new Dictionary<float, TrackAccessoryContainer>();
    public Shunting.Shunting Shunting { get; private set; }
    public Connection AccessoryConnection => this;
    public Connection PlatformConnection => this;
    /// <summary>
    /// Searches every container's accessories and returns the first Platform. It is recomputed on
    /// every read, including each use of IsAssignedAsPlatform.
    /// </summary>
    public Platform Platform {
      get {
        foreach (var container in TrackAccessoryContainers.Values)
        foreach (var accessory in container.TrackAccessories) {
          if(accessory is Platform platform) return platform;
        }

        return null;
      }
    }
    public bool IsAssignedAsPlatform => Platform != null;
    public bool HasSink => EndPoints[0] is SinkEntry || EndPoints[1] is SinkEntry;
    public List<Vector2> BendingGridPoints => BendingLine.BendingGridPoints;

    public override float Length => BendingLine.Length;
    public int GridLength => BendingLine.GridLength;

    /// <summary>
    /// Returns the bending point at whichever end has no end point attached, checking the first end
    /// before the second. Throws when both ends are connected.
    /// </summary>
    public Vector2 FreeEndGridPoint {
      get {
        if (EndPoints[0] == null) return BendingGridPoints.First();
        if (EndPoints[1] == null) return BendingGridPoints.Last();
        throw new InvalidOperationException("No free end");
      }
    }

    /// <summary>
    /// Used by save loading; no board track is attached at this point.
    /// </summary>
    private Track(List<Vector2> bendingGridPoints) : this(bendingGridPoints, null) {}

    /// <summary>
    /// The base receives only the first and last grid points. UpdatePoints then stores the whole
    /// line, and the name is built last because CreateName reads BendingGridPoints.
    /// </summary>
    public Track(List<Vector2> bendingGridPoints, BoardTrack boardTrack, bool active = true, int speedIndex = 0) : base(new [] { bendingGridPoints.First(), bendingGridPoints.Last() }) {
      UpdatePoints(bendingGridPoints);
      MaxSpeedIdx = speedIndex;
      Active = active;

      BoardNode = boardTrack;

      CreateName();
    }

    /// <summary>
    /// Keeps the BendingLine, both end grid points and the board view in step. The board refresh is
    /// skipped when no board track is attached.
    /// </summary>
    public void UpdatePoints(List<Vector2> bendingGridPoints) {
      BendingLine.BendingGridPoints = bendingGridPoints;

      EndPointGridPoints[0] = bendingGridPoints.First();
      EndPointGridPoints[1] = bendingGridPoints.Last();

      BoardTrack?.RefreshTrackPoints(BendingGridPoints);
    }

    /// <summary>
    /// A single split point is passed as both ends of the split range.
    /// </summary>
    public void SplitBendingGridPoints(Vector2 splitPoint, out List<Vector2> bendingGridPoints1, out List<Vector2> bendingGridPoints2) => BendingLine.SplitBendingGridPoints(splitPoint, splitPoint, out bendingGridPoints1, out bendingGridPoints2);
    public void SplitBendingGridPoints(Vector2 splitPoint1, Vector2 splitPoint2, out List<Vector2> bendingGridPoints1, out List<Vector2> bendingGridPoints2) => BendingLine.SplitBendingGridPoints(splitPoint1, splitPoint2, out bendingGridPoints1, out bendingGridPoints2);

    public int FindSegmentContaining(Vector2 gridPoint) => BendingLine.FindSegmentContaining(gridPoint);

    /// <summary>
    /// Names the track from its left end (or its lower end when both x values are equal), its other
    /// end and its first heading in 45-degree steps. The cast binds before the division, so the
    /// angle is truncated to an int and then divided with truncation toward zero. A first segment
    /// from (0,0) to (1,1) gives 45 and index 1, to (1,0) gives 0, to (0,1) gives 2, and to (1,-1)
    /// gives -1. With fewer than two points no name is set.
    /// </summary>
    private void CreateName() {
      if (BendingGridPoints == null || BendingGridPoints.Count < 2) {
        return;
      }
      var point1 = BendingGridPoints.First();
      var point2 = BendingGridPoints.Last();
      Vector2 from, toPrev, to;
      if (point1.x < point2.x) {
        from = point1;
        toPrev = BendingGridPoints[1];
        to = point2;
      }
      else if (point1.x > point2.x) {
        from = point2;
        toPrev = BendingGridPoints[BendingGridPoints.Count - 2];
        to = point1;
      }
      else if (point1.y < point2.y) {
        from = point1;
        toPrev = BendingGridPoints[1];
        to = point2;
      }
      else {
        from = point2;
        toPrev = BendingGridPoints[BendingGridPoints.Count - 2];
        to = point1;
      }
      var atan2 = Mathf.Atan2(toPrev.y - from.y, toPrev.x - from.x) * Mathf.Rad2Deg;
      SetName(from.x, from.y, to.x, to.y, (int) atan2 / 45);
    }

    public float GetPositionOnTrack(Vector2 gridPoint) => BendingLine.GetPositionOnLine(gridPoint);

    public Vector3 GetWorldPositionEnRoute(Vector2 startFrom, float worldDistance) => BendingLine.GetWorldPositionEnRoute(startFrom, worldDistance);

    /// <summary>
    /// A platform track exposes only the platform's own container, ignoring the dictionary.
    /// </summary>
    IEnumerable<TrackAccessoryContainer> INodeAccessoryHolder.TrackAccessoryContainers => IsAssignedAsPlatform ? new List<TrackAccessoryContainer> { Platform.BelongsTo } : TrackAccessoryContainers.Values;

    /// <summary>
    /// On a platform track every point maps to the platform's container. Otherwise a result of -1
    /// means the point is off the line, and the method throws. A board container is created only
    /// when none sits at that exact position, so repeated calls for one point share a container.
    /// </summary>
    public TrackAccessoryContainer GetOrCreateTrackAccessoryContainer(Vector2 gridPoint) {
      if (IsAssignedAsPlatform)
        return Platform.BelongsTo;

      var positionOnTrack = GetPositionOnTrack(gridPoint);
      if (positionOnTrack == -1f)
        throw new ArgumentException("Point " + gridPoint + " does not lay on the track.");

      if (!TrackAccessoryContainers.ContainsKey(positionOnTrack)) {
        TrackAccessoryContainers.Add(positionOnTrack, Ctx.Deps.GameBoard.CreateTrackAccessoryContainer(gridPoint, this));
      }
      return TrackAccessoryContainers[positionOnTrack];
    }

    /// <summary>
    /// Used when linking saves and after splits or joins. Dictionary.Add throws if a container is
    /// already registered at that position.
    /// </summary>
    public void AssignTrackAccessoryContainer(TrackAccessoryContainer container, Vector2 gridPoint) {
      TrackAccessoryContainers.Add(GetPositionOnTrack(gridPoint), container);
    }

    /// <summary>
    /// Returns null instead of creating a container; an off-track point simply matches no key.
    /// </summary>
    public TrackAccessoryContainer GetTrackAccessoryContainer(Vector2 gridPoint) {
      if (IsAssignedAsPlatform)
        return Platform.BelongsTo;

      var positionOnTrack = GetPositionOnTrack(gridPoint);
      if (!TrackAccessoryContainers.ContainsKey(positionOnTrack))
        return null;
      return TrackAccessoryContainers[positionOnTrack];
    }

    public void RemoveTrackAccessoryContainer(Vector2 gridPoint) {
      TrackAccessoryContainers.Remove(GetPositionOnTrack(gridPoint));
    }

    /// <summary>
    /// Accessories may go anywhere on the line except the two end grid points.
    /// </summary>
    public bool CanAccessoryBeBuild(Vector2 gridPoint) {
      return gridPoint != BendingGridPoints.First() && gridPoint != BendingGridPoints.Last();
    }

    /// <summary>
    /// Runs only on the head track of a train, and only when the track is not a platform. The step
    /// covers (HeadPosition - stepLength, HeadPosition], and both bounds become Length minus the
    /// value when the train heads toward EndPoints[0]. For example, Length 10, head 4 and step 1
    /// heading to EndPoints[0] give head 6 and back 7: a container keyed 7 fires and one keyed 6
    /// does not. Because the range is half-open, a key on the boundary between two consecutive
    /// steps fires in only one of them.
    /// </summary>
    public override void AfterTrainMoved(Train.Train train, float stepLength) {
      base.AfterTrainMoved(train, stepLength);
      if (IsAssignedAsPlatform) return;
      if (train.Head != this) return;
      float headPosition = train.HeadPosition;
      float backPosition = headPosition - stepLength;
      if (train.HeadsTowards == EndPoints[0]) {
        headPosition = Length - headPosition;
        backPosition = Length - backPosition;
      }
      foreach ((float position, TrackAccessoryContainer taContainer) in TrackAccessoryContainers) {
        float fromPosition = Math.Min(headPosition, backPosition);
        float toPosition = Math.Max(headPosition, backPosition);
        if (position > fromPosition && position <= toPosition) {
          taContainer.TriggerContactAutomation(train);
        }
      }
    }

    /// <summary>
    /// After the base check, each conflicting track must also pass the base check with no source
    /// node and the same flags.
    /// </summary>
    public override bool CanEnter(Node from, bool allowNonFreeNodes, bool allowInactiveNodes) {
      if (!base.CanEnter(from, allowNonFreeNodes, allowInactiveNodes)) return false;

      foreach (var conflictTrack in ConflictingTracks) {
        if (!conflictTrack.CanEnter(allowNonFreeNodes, allowInactiveNodes))
          return false;
      }
      return true;
    }

    private bool CanEnter(bool allowNonFreeNodes, bool allowInactiveNodes) => base.CanEnter(null, allowNonFreeNodes, allowInactiveNodes);

    public override string GetNamePrefix() => "Track";

    public override ISavedRailNetworkData GetSavedRailNetworkData() => new SavedRailNetworkData(this);

    protected override void AfterTrainAdded(Train.Train train) {
      base.AfterTrainAdded(train);
      UpdateShunting();
    }

    protected override void AfterTrainRemoved(Train.Train train) {
      base.AfterTrainRemoved(train);
      UpdateShunting();
    }

    /// <summary>
    /// Creates a Shunting object when the allocation state becomes Shunting and drops it when the
    /// state leaves Shunting. It runs after every train is added or removed.
    /// </summary>
    public void UpdateShunting() {
      if (AllocationState == State.Shunting && Shunting == null) Shunting = new Shunting.Shunting(this);
      if (AllocationState != State.Shunting && Shunting != null) Shunting = null;
    }

    /// <summary>
    /// Stops happen only on platform tracks, and only for trains still on schedule. The stop point
    /// is the smaller of Length minus the safety margin and the point where a centred train's head
    /// would be. With Length 100, train length 40 and a margin of 10 that is min(90, 70) = 70, so a
    /// train whose head is on this track stops once HeadPosition plus its lookahead reaches 70.
    /// </summary>
    public override Train.StopReason ShallTrainStopHere(Train.Train train, Node previousNode) {
      if (train.FinishedSchedule)
        return Train.StopReason.NoStop;

      if (!IsAssignedAsPlatform)
        return Train.StopReason.NoStop;

      var safetyPosition = Math.Min(Length - TrainMetrics.SafetyMargin, (Length + train.Length) / 2);
      if (train.Head == this) {
        if (train.HeadPosition + train.NecessaryLookahead >= safetyPosition)
          return Train.StopReason.Station;
        else
          return Train.StopReason.NoStop;
      }
      else {
        // For a train not yet on this track, the lookahead is shortened by the stop point. The
        // stop is called if this track still lies within that shorter reach.
        var stopLookahead = train.NecessaryLookahead - safetyPosition;
        if (train.NodesAhead(stopLookahead).Contains(this)) {
          return Train.StopReason.Station;
        }

        return base.ShallTrainStopHere(train, previousNode);
      }
    }

    public override void AfterTrainStopped(Train.Train train) {
      base.AfterTrainStopped(train);

      if (!IsAssignedAsPlatform)
        return;

      Platform.Station.ProcessAutoReverse(train, this);
    }

    public override void AfterTrainEntered(Train.Train train) {
      base.AfterTrainEntered(train);
      // The previous track is the first occupied connection other than this one, provided it is a
      // Track. When the train backs off that track's end 0 or end 1, the container keyed exactly 0
      // or exactly that track's Length is triggered.
      var previousNode = train.OccupiedNodes.OfType<Connection>().FirstOrDefault(track => track != this) as Track;
      if (previousNode != null) {
        if (train.BacksFrom == previousNode.EndPoints[0] && previousNode.TrackAccessoryContainers.ContainsKey(0f)) {
          previousNode.TrackAccessoryContainers[0f].TriggerContactAutomation(train);
        }

        if (train.BacksFrom == previousNode.EndPoints[1] && previousNode.TrackAccessoryContainers.ContainsKey(previousNode.Length)) {
          previousNode.TrackAccessoryContainers[previousNode.Length].TriggerContactAutomation(train);
        }
      }

      if (IsAssignedAsPlatform) {
        Platform.TrainEnteredPlatform(train);
      }
    }

    public override void AfterTrainExited(Train.Train train) {
      base.AfterTrainExited(train);
      if (!IsAssignedAsPlatform) return;

      // Marks the last visit as exited only when it belongs to this platform's station and its
      // recorded platform is this track.
      if (train.LastVisited == null)
        return;
      if (Platform.Station != train.LastVisited.Station)
        return;
      if (train.LastVisited.Platform != this)
        return;

      train.LastVisited.Exited = true;
    }

    /// <summary>
    /// A train is disposed here once its last visit was a terminus it has departed, unless it is
    /// set to stable there. In every other case the base decides.
    /// </summary>
    public override bool ShallDisposeTrain(Train.Train train) {
      if (train.ActualVisits.Count > 0 && train.LastVisited.Terminus &&
          train.LastVisited.Departed && !train.StableAtTerminus) {
        return true;
      }
      return base.ShallDisposeTrain(train);
    }

    /// <summary>
    /// Does nothing in editor mode. Otherwise it deactivates the track, its sink entries and its
    /// semaphore end points. Semaphores are also locked when asked and renamed to the track name
    /// plus their localized direction.
    /// </summary>
    public void DeactivateStationTrack(bool lockSignals) {
      if (Ctx.Deps.CurrentMode == GameMode.Editor) return;

      Active = false;
      EndPoints.OfType<Semaphore>().ForEach(semaphore => {
        semaphore.Active = false;
        if (lockSignals) semaphore.Locked = true;
        semaphore.FriendlyName = FriendlyName + " " + Ctx.Deps.LocalizationController.LocalizeDirection(semaphore.GridDirection);
      });
      EndPoints.OfType<SinkEntry>().ForEach(sink => sink.Active = false);
    }

    /// <summary>
    /// Beyond the base activation, a platform track also reactivates its platform, its station sign
    /// and all non-null end points.
    /// </summary>
    protected override void Activate() {
      base.Activate();
      if (!IsAssignedAsPlatform) return;

      Platform.Active = true;
      if (Platform.Station.StationSign != null) Platform.Station.StationSign.SignEnabled = true;
      EndPoints.Where(Utils.ObjectUtils.NotNull).ForEach(point => point.Active = true);
    }

    protected override void Deactivate() {
      base.Deactivate();
      if (!IsAssignedAsPlatform) return;

      Platform.Active = false;
      EndPoints.Where(Utils.ObjectUtils.NotNull).ForEach(point => point.Active = false);
      // The sign stays enabled while any of the station's tracks is still active.
      if (Platform.Station.StationSign != null) Platform.Station.StationSign.SignEnabled = Platform.Station.Tracks.Values.Any(track => track != null && track.Active);
    }

    public override float AzimuthFrom(Point point) => BendingLine.AzimuthAt(point.GridPoint);

    public override float AzimuthAt(Vector2 gridPoint, bool startFromEnd = false) => BendingLine.AzimuthAt(gridPoint, startFromEnd);

    /// <summary>
    /// Azimuths in (0, 180] give East and all others give West. A null point uses 0 and so gives
    /// West.
    /// </summary>
    public override RailroadDirection HeadingFrom(Point point) {
      var azimuth = point != null ? AzimuthFrom(point) : 0;
      if (0 < azimuth && azimuth <= 180) return RailroadDirection.East;
      else return RailroadDirection.West;
    }

    public void ResetMaxSpeed() => MaxSpeedIdx = 0;
  }
}
