/*
 * Moves a coloured particle emitter and a 2D light along a path, then destroys itself after the
 * last point. Decorate either takes world points directly or builds them from a node sequence. It
 * also sets the particle colour and fills the queue that Update drains one target at a time. The
 * light follows the player's setting while enabled and is switched off at the end.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Railroad;
using UnityEngine;
using Utils;
using UnityEngine.Rendering.Universal;

namespace Game.Board
{
    public class PathDecoration : MonoBehaviour
    {
        private readonly Queue<Vector3> positions = new Queue<Vector3>();

        public ParticleSystem ParticleSystem;
        public Light2D Light2D;
        private Vector3 nextPosition = Vector3.zero;
        private bool decorationStarted;

        private void OnEnable()
        {
            Light2D.enabled = PlayerSettings.Get2dLights();
        }

        private void Update()
        {
            //https://docs.unity3d.com/ScriptReference/Vector3.MoveTowards.html
            if (Vector3.Distance(transform.position, nextPosition) > 0.1f)
            {
                transform.position =
                    Vector3.MoveTowards(transform.position, nextPosition, 80f);
            }
            else
            {
                if (positions.Count > 0)
                {
                    nextPosition = positions.Dequeue();
                }
                else
                {
                    if (decorationStarted)
                    {
                        ParticleSystem.Stop();
                        Light2D.enabled = false;
                        Destroy(gameObject, 0.5f);
                    }
                }
            }
        }

        public void Decorate(IEnumerable<Node> nodes, Color color)
        {
            var main = ParticleSystem.colorOverLifetime;
            var from = new Color(color.r, color.g, color.b, 0.5f);
            var to = new Color(color.r, color.g, color.b, 0f);
            // Particles start in the given colour at half opacity and fade to fully transparent
            // over their lifetime.
            main.color = new ParticleSystem.MinMaxGradient(from, to);

            var nodesArray = nodes.ToArray();
            if (nodesArray.Length == 0) return;
            if (!nodesArray[0].BoardNode.NotNull()) return;
            // The first node only fixes the start position, taken from the first of its decoration
            // points; its other points are not queued.
            if (!(nodesArray[0].BoardNode is ILineDecorated firstVerticalDecorated)) return;

            var currentPosition = nextPosition = firstVerticalDecorated.PointsToDecorate.First();
            transform.position = currentPosition;

            positions.Clear();

            //List of points from all the Tracks that have BoardNode assigned
            for (var i = 1; i < nodesArray.Length; i++)
            {
                // Only Connection nodes whose BoardNode is ILineDecorated add points; other nodes
                // are skipped.
                if (nodesArray[i] is Connection)
                {
                    if (!(nodesArray[i].BoardNode is ILineDecorated verticalDecorated)) continue;

                    var tmpPoints = verticalDecorated.PointsToDecorate.ToList();

                    //The points on the borders are the same when two tracks are connected. They have the same distance to the previous point
                    if (Vector3.Distance(currentPosition, tmpPoints.First()) >
                        Vector3.Distance(currentPosition, tmpPoints.Last()))
                    {
                        tmpPoints.Reverse();
                    }

                    tmpPoints.ForEach(point => { positions.Enqueue(point); });

                    // The last queued point becomes the reference for orienting the next track.
                    currentPosition = tmpPoints.Last();
                }
            }

            decorationStarted = true;
        }

        public void Decorate(IEnumerable<Vector3> points, Color color)
        {
            // Unlike the node overload, this keeps any points still queued and enqueues the first
            // point too.
            transform.position = nextPosition = points.First();
            var main = ParticleSystem.colorOverLifetime;
            var from = new Color(color.r, color.g, color.b, 0.5f);
            var to = new Color(color.r, color.g, color.b, 0f);
            main.color = new ParticleSystem.MinMaxGradient(from, to);
            points.ForEach(point => { positions.Enqueue(point); });
            decorationStarted = true;
        }
    }
}
