/*
 * Moves a particle emitter along a queue of world points and removes it once the queue runs out.
 * Decorate supplies the points and starts it, and Update steps toward each point in turn.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Placeables.Items;
using UnityEngine;
using Utils;

namespace Game.Board
{
    public class HighlightPathDecoration : BoardPlaceable
    {
        private readonly Queue<Vector3> positions = new Queue<Vector3>();

        public ParticleSystem ParticleSystem;
        private Vector3 nextPosition = Vector3.zero;
        private bool decorationStarted;

        private void Update()
        {
            //https://docs.unity3d.com/ScriptReference/Vector3.MoveTowards.html
            if (Vector3.Distance(transform.position, nextPosition) > 0.1f)
            {
                // MoveTowards advances at most 80 units each frame, not scaled by frame time, and
                // never overshoots the target.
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
                        Destroy(gameObject, 0.5f);
                    }
                }
            }
        }

        public void Decorate(IEnumerable<Vector3> points, Color color)
        {
            // The first point is both the start position and the first queued target, so the first
            // Update simply dequeues the next one.
            transform.position = nextPosition = points.First();
            points.ForEach(point => { positions.Enqueue(point); });
            decorationStarted = true;

            ParticleSystem.Play();
        }
    }
}
