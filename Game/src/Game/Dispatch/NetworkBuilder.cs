/*
 * Collects rail nodes for a test network in private lists without touching the repositories, so
 * connections and interlocking can be set up on nodes the rest of the game cannot yet see. Add
 * methods create and activate nodes, connect helpers link tracks to them, BuildInterlocking traces
 * paths from the collected signals, and RegisterAll finally pushes every node and station into the
 * repositories. Only four of the lists are exposed; sinks, entries, platforms and containers are
 * reachable only through registration.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Dispatch
{
    /// <summary>
    /// Builds a minimal rail network for testing. All nodes are registered
    /// in the NodeRepository, and the interlocking is built after all nodes exist.
    /// </summary>
    public class NetworkBuilder
    {
        private readonly INodeRepository nodeRepository;
        private readonly IStationRepository stationRepository;
        private readonly IInterlocking interlocking;

        public IReadOnlyList<Track> Tracks => tracks;
        public IReadOnlyList<Semaphore> Signals => signals;
        public IReadOnlyList<Switch> Switches => switches;
        public IReadOnlyList<Station> Stations => stations;

        private readonly List<Track> tracks = new List<Track>();
        private readonly List<Semaphore> signals = new List<Semaphore>();
        private readonly List<Switch> switches = new List<Switch>();
        private readonly List<Station> stations = new List<Station>();
        private readonly List<Sink> sinks = new List<Sink>();
        private readonly List<SinkEntry> sinkEntries = new List<SinkEntry>();
        private readonly List<Platform> platforms = new List<Platform>();
        private readonly List<TrackAccessoryContainer> containers = new List<TrackAccessoryContainer>();

        public NetworkBuilder(INodeRepository nodeRepository, IStationRepository stationRepository, IInterlocking interlocking)
        {
            this.nodeRepository = nodeRepository;
            this.stationRepository = stationRepository;
            this.interlocking = interlocking;
        }

        /// <summary>
        /// The parameterless form reads its three dependencies from Ctx.Deps at construction, so
        /// Ctx.Deps must already be set up then.
        /// </summary>
        public NetworkBuilder() : this(Ctx.Deps.NodeRepository, Ctx.Deps.StationRepository, Ctx.Deps.Interlocking) { }

        public Track AddTrack(Vector2 from, Vector2 to)
        {
            // The track is activated and listed but stays unregistered until RegisterAll.
            var track = new Track(new List<Vector2> { from, to }, null);
            track.Active = true;
            tracks.Add(track);
            return track;
        }

        public Track AddTrack(List<Vector2> bendingGridPoints)
        {
            // Same as the two-point overload, but with any number of bending points.
            var track = new Track(bendingGridPoints, null);
            track.Active = true;
            tracks.Add(track);
            return track;
        }

        public Semaphore AddSignal(Vector2 gridPoint, Game.Board.Build.GridDirection direction, Semaphore.SemaphoreType type = Semaphore.SemaphoreType.Auto)
        {
            // Signals are named after their grid coordinates; only signals added here take part in
            // BuildInterlocking.
            var sem = new Semaphore(gridPoint, direction, type, null);
            sem.SetName(gridPoint.x, gridPoint.y);
            sem.Active = true;
            signals.Add(sem);
            return sem;
        }

        public Switch AddSwitch(Vector2 gridPoint)
        {
            var sw = new Switch(gridPoint, null);
            sw.SetName(gridPoint.x, gridPoint.y);
            sw.Active = true;
            switches.Add(sw);
            return sw;
        }

        public Station AddStation(string name, char levelChar, Track track, int platformNumber)
        {
            var station = new Station(name, levelChar);
            stations.Add(station);

            // The platform sits halfway between the first and last bending points, ignoring bends:
            // a track from (2,0) to (6,0) puts it at (4,0).
            var platformPos = Vector2.Lerp(track.BendingGridPoints.First(),
                                           track.BendingGridPoints.Last(), 0.5f);
            var container = new TrackAccessoryContainer(platformPos, track);
            container.SetName(platformPos.x, platformPos.y);
            container.Active = true;
            containers.Add(container);

            var platform = new Platform(platformPos, null) { Station = station, StationNumber = platformNumber, Active = true, BelongsTo = container };
            platform.SetName(platformPos.x, platformPos.y);
            container.AddTrackAccessory(platform);
            platforms.Add(platform);
            // Links the station to the track under the platform number, so a later call with the
            // same number for this station replaces the earlier track.
            station.Tracks[platformNumber] = track;
            track.AssignTrackAccessoryContainer(container, platformPos);

            return station;
        }

        /// <summary>
        /// Returns the entry rather than the sink because tracks are joined to the entry via
        /// ConnectTrackToSinkEntry; the entry-to-sink link is made here.
        /// </summary>
        public SinkEntry AddSink(Vector2 gridPoint)
        {
            var sink = new Sink(gridPoint, null);
            sink.Active = true;
            sink.SetName(gridPoint.x, gridPoint.y);
            sinks.Add(sink);
            var entry = new SinkEntry(gridPoint, null, sink);
            entry.Active = true;
            entry.SetName(gridPoint.x, gridPoint.y);
            sinkEntries.Add(entry);
            Node.Connect(entry, sink);
            return entry;
        }

        /// <summary>
        /// The connect helpers only call Node.Connect, node first and track second; nothing is
        /// added to the builder's lists.
        /// </summary>
        public void ConnectTrackToSignal(Track track, Semaphore signal)
        {
            Node.Connect(signal, track);
        }

        public void ConnectTrackToSwitch(Track track, Switch sw)
        {
            Node.Connect(sw, track);
        }

        public void ConnectTrackToSinkEntry(Track track, SinkEntry entry)
        {
            Node.Connect(entry, track);
        }

        /// <summary>
        /// Creates a straight track segment with auto-signals at both ends.
        /// </summary>
        public (Track track, Semaphore sigA, Semaphore sigB) AddSegment(Vector2 from, Vector2 to)
        {
            // The signal at from faces E and the one at to faces W, both joined to the new track;
            // e.g. (0,0) to (4,0) gives signals at x 0 and x 4.
            var track = AddTrack(from, to);
            var sigA = AddSignal(from, Game.Board.Build.GridDirection.E, Semaphore.SemaphoreType.Auto);
            var sigB = AddSignal(to, Game.Board.Build.GridDirection.W, Semaphore.SemaphoreType.Auto);
            ConnectTrackToSignal(track, sigA);
            ConnectTrackToSignal(track, sigB);
            return (track, sigA, sigB);
        }

        public void BuildInterlocking()
        {
            // Only signals in this builder's list are traced, not other semaphores in the
            // repository; SortPaths then runs on the injected interlocking.
            var ib = new InterlockingBuilder();
            foreach (var sig in signals)
            {
                ib.AddPathsFrom(sig);
            }
            interlocking.SortPaths();
        }

        /// <summary>
        /// Register all created nodes in the global NodeRepository.
        /// Call after all connections and path sorting are done.
        /// </summary>
        public void RegisterAll()
        {
            // Contains checks let RegisterAll run again, or after nodes were registered elsewhere,
            // without adding a node twice; stations have no such check and are passed to
            // AddStation on every call.
            foreach (var t in tracks) { if (!nodeRepository.Contains(t)) nodeRepository.AddNode(t); }
            foreach (var s in signals) { if (!nodeRepository.Contains(s)) nodeRepository.AddNode(s); }
            foreach (var sw in switches) { if (!nodeRepository.Contains(sw)) nodeRepository.AddNode(sw); }
            foreach (var sk in sinks) { if (!nodeRepository.Contains(sk)) nodeRepository.AddNode(sk); }
            foreach (var e in sinkEntries) { if (!nodeRepository.Contains(e)) nodeRepository.AddNode(e); }
            foreach (var p in platforms) { if (!nodeRepository.Contains(p)) nodeRepository.AddNode(p); }
            foreach (var c in containers) { if (!nodeRepository.Contains(c)) nodeRepository.AddNode(c); }
            foreach (var st in stations) { stationRepository.AddStation(st); }
        }
    }
}
