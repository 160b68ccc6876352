/*
 * Draws the live rail network and trains as scene gizmos and prints a text HUD, reading everything
 * from Ctx.Deps on each call. Grid points map onto the world XZ plane through G, scaled by
 * GridScale, so the layout lies flat. Both passes cope with a missing or failing dependency by
 * skipping that part of the drawing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Game.Context;
using Game.Railroad;
using Game.Train;
using Game.Time;

namespace Game.Dispatch
{
    /// <summary>
    /// Debug visualizer for the dispatching simulation.
    /// Attach to any GameObject.
    /// </summary>
    public class SimulationDebugRenderer : MonoBehaviour
    {
        /// <summary>
        /// GridScale multiplies both grid axes, SignalRadius sizes the semaphore spheres and
        /// TrainMarkerSize the train cubes.
        /// </summary>
        public float GridScale = 1f;
        public float SignalRadius = 0.15f;
        public float TrainMarkerSize = 0.3f;

        private GUIStyle hudStyle;

        void OnDrawGizmos()
        {
            if (Ctx.Deps?.NodeRepository == null)
            {
                return;
            }

            List<Node> nodes;

            // If reading the nodes fails, the whole gizmo pass for this call is dropped, trains
            // included.
            try { nodes = Ctx.Deps.NodeRepository.GetNodes(); }
            catch { return; }

            if (nodes == null)
            {
                return;
            }

            foreach (var node in nodes)
            {
                if (node is Track track && track.BendingGridPoints != null && track.BendingGridPoints.Count >= 2)
                {
                    // Allocated tracks are green, occupied ones orange, anything else gray; the
                    // line follows every bending point.
                    Color c = track.AllocationState switch
                    {
                        Node.State.Allocated => Color.green,
                        Node.State.Occupied => new Color(1f, 0.6f, 0f),
                        _ => Color.gray
                    };
                    Gizmos.color = c;
                    for (var i = 0; i < track.BendingGridPoints.Count - 1; i++)
                    {
                        Gizmos.DrawLine(G(track.BendingGridPoints[i]), G(track.BendingGridPoints[i + 1]));
                    }

                    // Platform tracks get a magenta box at the midpoint of their two end points.
                    if (track.IsAssignedAsPlatform)
                    {
                        Gizmos.color = Color.magenta;
                        Gizmos.DrawWireCube(
                            Vector3.Lerp(G(track.EndPointGridPoints[0]), G(track.EndPointGridPoints[1]), 0.5f),
                            Vector3.one * 0.25f);
                    }
                }

                if (node is Semaphore sem)
                {
                    // Semaphores: green when allocated, yellow when occupied, red otherwise.
                    Color c = sem.AllocationState switch
                    {
                        Node.State.Allocated => Color.green,
                        Node.State.Occupied => Color.yellow,
                        _ => Color.red
                    };
                    Gizmos.color = c;
                    Gizmos.DrawSphere(G(sem.GridPoint), SignalRadius);
                }

                if (node is Switch sw)
                {
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawWireSphere(G(sw.GridPoint), 0.12f);
                }
            }

            if (Ctx.Deps.TrainRepository?.Trains == null)
            {
                return;
            }

            foreach (var train in Ctx.Deps.TrainRepository.Trains)
            {
                // Only trains on the board whose head lies on a track get a marker; a head on any
                // other node type is skipped.
                if (train.OnBoard && train.Head is Track onTrack)
                {
                    if (onTrack.BendingGridPoints == null || onTrack.BendingGridPoints.Count < 2)
                    {
                        continue;
                    }

                    // The head position becomes a 0 to 1 fraction of the track, using 1 as length
                    // when the track reports none, and heading towards EndPoints[0] flips it:
                    // length 4, position 1 gives 0.25, or 0.75 when flipped.
                    var len = onTrack.Length > 0 ? onTrack.Length : 1f;
                    var t = Mathf.Clamp01(train.HeadPosition / len);
                    if (train.HeadsTowards == onTrack.EndPoints[0])
                    {
                        t = 1f - t;
                    }

                    // The marker is interpolated between the first and last bending points only,
                    // so on a bent track it cuts the corner.
                    var pos = Vector3.Lerp(
                        G(onTrack.BendingGridPoints[0]),
                        G(onTrack.BendingGridPoints[onTrack.BendingGridPoints.Count - 1]), t);

                    Gizmos.color = new Color(0.2f, 0.4f, 1f);
                    Gizmos.DrawCube(pos + Vector3.up * 0.2f, Vector3.one * TrainMarkerSize);
                }
            }
        }

        void OnGUI()
        {
            if (Ctx.Deps == null)
            {
                return;
            }

            // The style is built on the first OnGUI call and reused after that.
            if (hudStyle == null)
            {
                hudStyle = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 14,
                    fontStyle = FontStyle.Bold
                };
                hudStyle.normal.textColor = Color.white;
            }

            var y = 10f;
            // Each HUD block has its own empty catch so an error drops only that block's lines; y
            // advances 22 pixels only for lines actually drawn.
            try
            {
                var tc = Ctx.Deps.GameControllers?.TimeController;
                if (tc != null)
                {
                    var t = tc.CurrentTime;
                    GUI.Label(new Rect(10, y, 400, 22),
                        $"Time: {t.Hours:D2}:{t.Minutes:D2}:{t.Seconds:D2} (x{tc.TimeMultiplier:F0})", hudStyle);
                    y += 22;
                }
            }
            catch { }

            try
            {
                if (Ctx.Deps.TrainRepository?.Trains != null)
                {
                    GUI.Label(new Rect(10, y, 400, 22),
                        $"Trains: {Ctx.Deps.TrainRepository.Trains.Count}", hudStyle);
                    y += 22;
                    foreach (var t in Ctx.Deps.TrainRepository.Trains)
                    {
                        if (t.OnBoard)
                        {
                            // Only trains on board are listed; CurrentSpeed is multiplied by 3.6
                            // for the km/h label, so 25 prints as 90.
                            GUI.Label(new Rect(10, y, 600, 22),
                                $"  {t.ReportingNumber}: {t.CurrentSpeed * 3.6f:F0} km/h pos={t.HeadPosition:F1}", hudStyle);
                            y += 22;
                        }
                    }
                }
            }
            catch { }

            try
            {
                if (Ctx.Deps.Timetable != null)
                {
                    GUI.Label(new Rect(10, y, 400, 22),
                        $"Scheduled: {Ctx.Deps.Timetable.GetScheduledTrainsCount()}", hudStyle);
                    y += 22;
                }
            }
            catch { }

            // The mode line sits outside any try and is printed whenever Ctx.Deps exists.
            GUI.Label(new Rect(10, y, 400, 22), $"Mode: {Ctx.Deps.CurrentMode}", hudStyle);
        }

        /// <summary>
        /// Grid y becomes world z, with world y fixed at 0.
        /// </summary>
        private Vector3 G(Vector2 gp)
        {
            return new Vector3(gp.x * GridScale, 0, gp.y * GridScale);
        }
    }
}
