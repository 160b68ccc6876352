/*
 * Builds a fixed straight test line in the shared repositories when the scene starts, then
 * schedules three trains and starts the simulation. Sinks at x 0 and 16 bound the line, and
 * semaphore pairs at 1/5, 6/10 and 11/15 enclose one platform track each for the stations at 3, 8
 * and 13, with short tracks joining the pairs. Nodes and connections all exist before interlocking
 * paths are traced; the timetable and clock come last, after which the game is flagged loaded and
 * put in play mode.
 */
using System;
using Game.Context;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.Dispatch
{
    /// <summary>
    /// Minimal test level: 3-station linear network with semaphores,
    /// interlocking, and a three-train schedule.
    /// </summary>
    public class DemoLevel : MonoBehaviour
    {
        /// <summary>
        /// Runs once on scene start; without the dependency container nothing can be registered, so
        /// it logs and stops.
        /// </summary>
        void Start()
        {
            if (Ctx.Deps == null)
            {
                Debug.LogError("[DemoLevel] Ctx.Deps is null");
                return;
            }

            // Exceptions are logged and swallowed, so anything added to the repositories before
            // the throw stays there and the level is left partly built.
            try
            {
                BuildNetwork();
            }
            catch (Exception e)
            {
                Debug.LogError($"[DemoLevel] Failed: {e}");
            }
        }

        void BuildNetwork()
        {
            Debug.Log("[DemoLevel] Building 3-station demo network...");

            // --- Sinks ---
            INodeRepository nodeRepo = Ctx.Deps.NodeRepository;
            IStationRepository stationRepo = Ctx.Deps.StationRepository;

            // Each end is a Sink with a SinkEntry at the same grid point; the end tracks attach to
            // the entry, not to the sink.
            var sinkStart = new Game.Railroad.Sink(new Vector2(0, 0), null);
            sinkStart.Active = true;
            nodeRepo.AddNode(sinkStart);
            var sinkEntryStart = new Game.Railroad.SinkEntry(new Vector2(0, 0), null, sinkStart);
            sinkEntryStart.SetName(0, 0);
            sinkEntryStart.Active = true;
            nodeRepo.AddNode(sinkEntryStart);
            Game.Railroad.Node.Connect(sinkEntryStart, sinkStart);

            var sinkEnd = new Game.Railroad.Sink(new Vector2(16, 0), null);
            sinkEnd.Active = true;
            nodeRepo.AddNode(sinkEnd);
            var sinkEntryEnd = new Game.Railroad.SinkEntry(new Vector2(16, 0), null, sinkEnd);
            sinkEntryEnd.SetName(16, 0);
            sinkEntryEnd.Active = true;
            nodeRepo.AddNode(sinkEntryEnd);
            Game.Railroad.Node.Connect(sinkEntryEnd, sinkEnd);

            // --- Semaphores ---
            var sig0 = Sig(1, 0, Game.Board.Build.GridDirection.W);
            // Facing values alternate so each platform track runs from a W-facing signal to an
            // E-facing one, e.g. t1 from sig0 (W at x 1) to sig1 (E at x 5).
            var sig1 = Sig(5, 0, Game.Board.Build.GridDirection.E);
            var sig2 = Sig(6, 0, Game.Board.Build.GridDirection.W);
            var sig3 = Sig(10, 0, Game.Board.Build.GridDirection.E);
            var sig4 = Sig(11, 0, Game.Board.Build.GridDirection.W);
            var sig5 = Sig(15, 0, Game.Board.Build.GridDirection.E);

            // --- Stations with single platforms ---
            var stA = new Game.Railroad.Station("Alpha", 'A') { AutoAccept = true };
            // All three stations have AutoAccept set, and each station's grid point is also where
            // its platform is placed below.
            stA.GridPoint = new Vector2(3, 0);
            stationRepo.AddStation(stA);
            var stB = new Game.Railroad.Station("Beta", 'B') { AutoAccept = true };
            stB.GridPoint = new Vector2(8, 0);
            stationRepo.AddStation(stB);
            var stC = new Game.Railroad.Station("Gamma", 'C') { AutoAccept = true };
            stC.GridPoint = new Vector2(13, 0);
            stationRepo.AddStation(stC);

            // --- Tracks ---
            var t0 = Trk(0, 1); // sinkStart → sig0
            // Every track is connected to the nodes at both its ends, giving one unbroken chain:
            // entry, t0, sig0, t1, sig1 and so on to sig5, t6, entry.
            Game.Railroad.Node.Connect(sinkEntryStart, t0);
            Game.Railroad.Node.Connect(sig0, t0);

            var t1 = Trk(1, 5); // sig0 → sig1
            Game.Railroad.Node.Connect(sig0, t1);
            Game.Railroad.Node.Connect(sig1, t1);
            // The trains below stop at platform 1, the number under which Plat stores this track
            // in the station's Tracks.
            Plat(t1, stA, 1, new Vector2(3, 0));

            var t2 = Trk(5, 6); // sig1 → sig2
            Game.Railroad.Node.Connect(sig1, t2);
            Game.Railroad.Node.Connect(sig2, t2);

            var t3 = Trk(6, 10); // sig2 → sig3
            Game.Railroad.Node.Connect(sig2, t3);
            Game.Railroad.Node.Connect(sig3, t3);
            Plat(t3, stB, 1, new Vector2(8, 0));

            var t4 = Trk(10, 11); // sig3 → sig4
            Game.Railroad.Node.Connect(sig3, t4);
            Game.Railroad.Node.Connect(sig4, t4);

            var t5 = Trk(11, 15); // sig4 → sig5
            Game.Railroad.Node.Connect(sig4, t5);
            Game.Railroad.Node.Connect(sig5, t5);
            Plat(t5, stC, 1, new Vector2(13, 0));

            var t6 = Trk(15, 16); // sig5 → sinkEnd
            Game.Railroad.Node.Connect(sig5, t6);
            Game.Railroad.Node.Connect(sinkEntryEnd, t6);

            // --- Interlocking ---
            var ib = new Game.Railroad.InterlockingBuilder();
            // Paths are traced from every semaphore in the repository only once all tracks and
            // connections exist; SortPaths then runs on the shared interlocking.
            foreach (var s in nodeRepo.GetSemaphores())
            {
                ib.AddPathsFrom(s);
            }

            Ctx.Deps.Interlocking.SortPaths();
            Debug.Log("[DemoLevel] Interlocking built.");

            // --- Schedule ---
            var sched = Ctx.Deps.Timetable;

            // Departs 08:00 with a locomotive and three passenger cars, stopping at Alpha and Beta
            // and ending at Gamma, all on platform 1.
            var train1 = new TrainBuilder("IC 101", TimeSpan.FromHours(8))
                .HavingLocomotive()
                .HavingPassengerCars(3)
                .WithStop(stA, 1)
                .WithStop(stB, 1)
                .WithTerminus(stC, 1)
                .Build();
            sched.AddTrain(train1);

            // Five minutes after IC 101; stops at Alpha but is set to pass Beta.
            var train2 = new TrainBuilder("IC 203", TimeSpan.FromHours(8) + TimeSpan.FromMinutes(5))
                .HavingLocomotive()
                .HavingPassengerCars(2)
                .WithStop(stA, 1)
                .WithPass(stB, 1)
                .WithTerminus(stC, 1)
                .Build();
            sched.AddTrain(train2);

            // Starts its calls at Beta instead of Alpha, ten minutes after the first train.
            var train3 = new TrainBuilder("REG 305", TimeSpan.FromHours(8) + TimeSpan.FromMinutes(10))
                .HavingLocomotive()
                .HavingPassengerCars(1)
                .WithStop(stB, 1)
                .WithTerminus(stC, 1)
                .Build();
            sched.AddTrain(train3);

            // --- Time: 7:55 start, 24h range, normal speed ---
            var time = Ctx.Deps.GameControllers?.TimeController;
            // The clock starts at 07:55, five minutes before the first departure; without a time
            // controller this step is skipped and the trains stay scheduled.
            if (time != null)
            {
                time.ResetTime(TimeSpan.FromHours(7) + TimeSpan.FromMinutes(55), TimeSpan.FromHours(24));
                time.TimeNormal();
            }

            if (Ctx.Deps.GameController != null)
            {
                Ctx.Deps.GameController.Loaded = true;
            }

            // Play mode is set even when the game controller or time controller was absent.
            Ctx.Deps.CurrentMode = GameMode.Play;

            Debug.Log("[DemoLevel] Simulation running. 3 trains scheduled 08:00-08:10.");
        }

        /// <summary>
        /// Creates an automatic semaphore, names it from its coordinates, activates and registers
        /// it, so the interlocking loop picks it up.
        /// </summary>
        Game.Railroad.Semaphore Sig(float x, float y, Game.Board.Build.GridDirection dir)
        {
            var s = new Game.Railroad.Semaphore(new Vector2(x, y), dir, Game.Railroad.Semaphore.SemaphoreType.Auto, null);
            s.SetName(x, y);
            s.Active = true;
            Ctx.Deps.NodeRepository.AddNode(s);
            return s;
        }

        /// <summary>
        /// Makes a straight two-point track along y 0 from fromX to toX and registers it in the
        /// node repository.
        /// </summary>
        Game.Railroad.Track Trk(float fromX, float toX)
        {
            var t = new Game.Railroad.Track(
                new System.Collections.Generic.List<Vector2> { new Vector2(fromX, 0), new Vector2(toX, 0) }, null);
            Ctx.Deps.NodeRepository.AddNode(t);
            return t;
        }

        /// <summary>
        /// Hangs a platform on the track through a new accessory container at pos: the container is
        /// registered and assigned to the track, the platform is tied to the station and number,
        /// and station.Tracks[num] points back at the track.
        /// </summary>
        void Plat(Game.Railroad.Track track, Game.Railroad.Station station, int num, Vector2 pos)
        {
            var container = new Game.Railroad.TrackAccessoryContainer(pos, track);
            container.Active = true;
            Ctx.Deps.NodeRepository.AddNode(container);
            track.AssignTrackAccessoryContainer(container, pos);
            var pf = new Game.Railroad.Platform(pos, null) { Station = station, StationNumber = num, Active = true, BelongsTo = container };
            container.AddTrackAccessory(pf);
            Ctx.Deps.NodeRepository.AddNode(pf);
            station.Tracks[num] = track;
        }
    }
}
