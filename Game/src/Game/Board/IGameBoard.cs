using System;
using System.Collections;
using System.Collections.Generic;
using Game.Board.Build;
using Game.Decoration;
using Game.Railroad;
using Utils;
using UnityEngine;

namespace Game.Board
{
    /// <summary>
    /// Central facade for creating and removing every track object on the board; callers go through
    /// it so that splits, joins and point updates stay consistent.
    /// </summary>
    public interface IGameBoard
    {
        void ActivateAll();

        GameBoardBuilder Builder { get; }
        Transform Transform { get; }
        Bounds? BoundingBox { get; }

        void CreatePathDecoration(IEnumerable<Node> nodes);
        void CreatePathDecoration(IEnumerable<Vector3> points, Color color);

        /// <summary>
        /// Splits the track at the grid point, using createAction to make the node placed there,
        /// and returns both halves through track1 and track2.
        /// </summary>
        Node SplitTrack(Vector2 gridPoint, Track track, Func<Vector2, Point> createAction, out Track track1,
            out Track track2);
        
        /// <summary>
        /// Removes a dead end. Connected tracks are left to the caller.
        /// </summary>
        void RemoveTrackEnd(TrackEnd trackEnd);
        
        Tunnel CreateTunnel(List<Vector2> bendingPoints);
        void RemoveTunnel(Tunnel tunnel);
        void RemoveTunnelPortal(TunnelPortal tunnelPortal);

        /// <summary>
        /// isTemporary marks a semaphore made only for preview or ghost use rather than a placed
        /// one.
        /// </summary>
        Railroad.Semaphore CreateSemaphore(Vector2 gridPoint, Railroad.Semaphore.SemaphoreType newType, GridDirection facing,
            bool isTemporary = false);

        /// <summary>
        /// Places a new semaphore of the given type inside an existing track, splitting it in two.
        /// </summary>
        Railroad.Semaphore SplitTrackWithSemaphore(Vector2 gridPoint, Track track, Railroad.Semaphore.SemaphoreType newType,
            bool isTemporary = false);

        /// <summary>
        /// Overload for a semaphore object that already exists, used when re-inserting rather than
        /// creating.
        /// </summary>
        void SplitTrackWithSemaphore(Track track, Railroad.Semaphore semaphore);

        void RemoveSemaphore(BoardSemaphore bs);
        
        /// The container mechanism is kind of an overkill now, but it provides extension options
        /// e.g. the development leeway allowing to set just one accessory per track end, and perhaps
        /// there will be use-cases where we need to add several accessories one after an other.
        TrackAccessoryContainer CreateTrackAccessoryContainer(Vector2 gridPoint, Connection connection);

        /// <summary>
        /// Pairs with CreateTrackAccessoryContainer; a container holds the accessories of one track
        /// end.
        /// </summary>
        void RemoveTrackAccessoryContainer(TrackAccessoryContainer container);

        /// This method must fail (throw an exception) when trying to replace an accessory in an occupied container
        TrackAccessory CreateTrackAccessory(TrackAccessoryContainer container, TrackAccessory.AccessoryType accessoryType);

        /// <summary>
        /// Returns the entry point, not the yard itself; the yard is reached through its entry.
        /// </summary>
        CoachYardEntry CreateCoachYard(Vector2 gridPoint);
        
        /// <summary>
        /// Removes the whole yard, while RemoveCoachYardEntry removes only one entry point.
        /// </summary>
        void RemoveCoachYard(CoachYard coachYard);

        void RemoveCoachYardEntry(CoachYardEntry coachYardEntry);

        MaintenanceDepotEntry CreateMaintenanceDepot(Vector2 gridPoint);

        void RemoveMaintenanceDepot(MaintenanceDepot maintenanceDepot);

        void RemoveMaintenanceDepotEntry(MaintenanceDepotEntry maintenanceDepotEntry);

        void RemoveTrackAccessory(TrackAccessory boardTrackAccessory);
        
        void RemoveSwitch(BoardSwitch boardSwitch);

        /// <summary>
        /// Unlike RemoveTrack, this also rewires the points that were joined to the removed track.
        /// </summary>
        void RemoveTrackAndUpdatePoints(Track toRemove);

        void RemoveTrack(BoardTrack boardTrack);

        /// A predicate whether given grid cell is next to a platform and therefore counts as a station marker for
        /// "good-street automation" purposes
        bool IsStationIndication(char gridCellSymbol);

        /// Determines whether a grid cell is at a railway and counts as a platform number indication
        bool IsPlatformNumberIndication(char eastSymbol);

        /// Retracts all board objects set via level loading or gameplay
        void ClearBoard();

        /// <summary>
        /// Create a track from a list of grid points.
        /// This method can connect to another track at the last point i.e. a switch.
        /// </summary>
        Track CreateTrack(List<Vector2> bendPointGridPoints, bool active, int speedIndex);
        
        /// <summary>
        /// Split the track at given grid point with a switch. The point must be somewhere between begin and end and not be a turning point.
        /// </summary>
        Switch SplitTrackWithSwitch(Vector2 gridPoint, Track track);

        /// <summary>
        /// Joins two tracks at some grid point via a point if the tracks are straight. The two tracks can belong to
        /// each other.
        /// </summary>
        Track JoinTracks(BoardTrack boardTrack1, BoardTrack boardTrack2, Vector2 gridPoint);
        
        /// <summary>
        /// Creates a new, unconnected switch at any cell, this even creates "trivial" switches with only 1 connection.
        /// use CreateAndConnectTrackEnd for a switch or sink respectively
        /// </summary>
        Switch CreateSwitch(TrackEnd gridPoint);

        /// <summary>
        /// Creates an unconnected end at the grid point. CreateAndConnectTrackEnd also attaches it
        /// to a connection.
        /// </summary>
        TrackEnd CreateTrackEnd(Vector2 gridPoint);

        void CreateAndConnectTrackEnd(Vector2 gridPoint, Connection connection);

        /// <summary>
        /// Returns the object of type T at the grid point, if any.
        /// </summary>
        T GetObject<T>(Vector2 point);
        /// <summary>
        /// Same lookup, skipping exclude so that an object can find a neighbour of its own type.
        /// </summary>
        T GetObject<T>(Vector2 point, T exclude);
        /// <summary>
        /// A null radius means only the given grid point is searched.
        /// </summary>
        IList<T> GetObjects<T>(Vector2 gridPoint, float? radius = default);

        /// The method 
        /// <li>restores a continuity of the broken segments and</li>
        /// <li>merges two segments of given connection into one, if the respective points are trivial.</li>
        /// Usage: Use this when removing a connection e.g. platform, coach yard, whatever is occupying both entry points of the connection.
        /// </summary>
        bool SanitizeTrivialSwitches(Connection connection);

        /// <summary>
        /// compatibilityName keeps the naming scheme that older level data expects.
        /// </summary>
        AutoBlock CreateAutoBlock(char levelChar, List<Vector2> bendingGridPoints, bool active, bool compatibilityName = false);

        /// <summary>
        /// Remove the AutoBlock and also update all connected points.
        /// </summary>
        void RemoveAutoBlockAndUpdatePoints(BoardAutoBlock boardAutoBlock);

        /// Remove a platform and return it to the builder for debugging and analysis. Takes care of re-combining all track that belonged to this platform.
        void RemovePlatform(Platform platform);

        /// <summary>
        /// Replaces endPointToReplace on the track with a sink.
        /// </summary>
        void AddSink(Track track, TrackEnd endPointToReplace);
        void RemoveSink(BoardSinkEntry boardSinkEntry, Platform platform);
        void RemoveSinkIfFound(Track track);
        void RemoveTrackAccessories(INodeAccessoryHolder from);

        /// <summary>
        /// A coroutine, so the wall is built over several frames and must be driven by
        /// StartCoroutine.
        /// </summary>
        System.Collections.IEnumerator CreateBoundaryWall();

        /// Connection Remover: removes the connection and its entry points
        C RemoveConnectionWithEntryPoints<C, P>(GridCell gridCell, Func<GridCell, P> entryAccessor,
            Action<C> connectionRemover, Action<P> entryRemover) where C : Connection where P : Point;
    }
}
