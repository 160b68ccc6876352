/*
 * Declares the railroad's route table, holding the possible paths for each node. It answers path
 * and destination queries from a semaphore and can limit them to shunting or widen them to
 * non-free or inactive nodes. It creates, adds, sorts and deallocates paths, checks whether
 * stations connect, and flags when a rebuild is in progress.
 */
using UnityEngine;
using System.Collections.Generic;
using Game.Schedule;

namespace Game.Railroad
{
    public interface IInterlocking
    {
        Dictionary<Node, List<Path>> PossiblePaths { get; }

        void MatchDefaultPaths();
        string GetDefaultPathsDigest();
        IEnumerable<Path> GetPossiblePaths(Semaphore origin, bool shunting = false, bool allowNonFreeNodes = false, bool allowInactiveNodes = false);
        IEnumerable<Path> GetPossiblePaths(Semaphore origin, Connection destination, bool shunting, bool allowNonFreeNodes = false, bool allowInactiveNodes = false);
        IEnumerable<Connection> GetPossibleDestinations(Semaphore origin, bool shunting = false, bool allowNonFreeNodes = false, bool allowInactiveNodes = false);
        /// <summary>
        /// Unlike the plural queries, this returns one Path, and it targets a Node rather than a
        /// Connection.
        /// </summary>
        Path GetPathFrom(Semaphore origin, Node destination, bool shunting, bool allowNonFreeNodes = false);
        IEnumerable<Path> GetPathsTo(Semaphore destination);
        Path CreatePath(Path path, bool shunting);
        Path CreatePath(Semaphore origin, Connection destination, bool shunting = false);

        [System.Obsolete("Use RoutingController.DeletePathFromSemaphore instead")]
        Path DeallocatePath(Semaphore semaphore);
        void DeallocateFromConnection(Connection from, Point towards);
        void AddPath(Path path);
        void SortPaths();
        void Clear();
        bool AreStationsConnected(Station station1, Station station2);
        void EnsureKeyWithSearch(Node origin);
        /// <summary>
        /// True from the start of an InterlockingBuilder.Build until its paths have been added.
        /// </summary>
        bool RebuildInFlight { get; set; }
    }
}
