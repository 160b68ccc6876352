using System.Linq;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Board
{
    /// <summary>
    /// Builds pick colliders along the owning track's points, placed on the "Tracks" layer so
    /// raycasts can filter for track clicks.
    /// </summary>
    public class TrackCollider : LineCollider
    {
        private BoardTrack boardTrack;

        private int tracksLayer;

        public bool CollidersCreated => this.colliders.Count > 0;

        private void Awake()
        {
            this.boardTrack = GetComponentInParent<BoardTrack>();
            this.tracksLayer = LayerMask.NameToLayer("Tracks");
        }

        public void CreateColliders(BoardTrack boardTrack)
        {
            // Uses the layer resolved in Awake, so this must not run before Awake has executed.
            base.CreateColliders(boardTrack, boardTrack.TrackPoints, 8f, tracksLayer);
        }

        /// <summary>
        /// A track crossing this one without sharing an end point is recorded as conflicting on
        /// both sides; segments of the same track and tracks joined at a point are not conflicts.
        /// </summary>
        protected override void CheckConflicts(Collider2D other)
        {
            var track = boardTrack.Track;
            var otherTrack = other.GetComponentInParent<BoardTrack>()?.Track;
            if (track == null || otherTrack == null || otherTrack == track
                || otherTrack.EndPoints.Any(point => point != null && track.EndPoints.Contains(point)))
            {
                return;
            }

            track.ConflictingTracks.Add(otherTrack);
            otherTrack.ConflictingTracks.Add(track);
        }
    }
}
