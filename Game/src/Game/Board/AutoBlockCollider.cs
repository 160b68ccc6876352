/*
 * Builds the 2D colliders for an auto block along its bending grid points on the Tracks layer,
 * without mouse colliders, and ignores every overlap in CheckConflicts.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Game.Board
{
    public class AutoBlockCollider : LineCollider
    {
        int tracksLayer;

        protected override bool CreateMouseColliders => false;

        private void Awake()
        {
            // Set in Awake, so CreateColliders must run after Awake or it passes layer 0.
            tracksLayer = LayerMask.NameToLayer("Tracks");
        }

        public void CreateColliders(BoardAutoBlock boardAutoBlock)
        {
            var points = boardAutoBlock.AutoBlock.BendingGridPoints.Select(
                v =>
                {
                    var gridPoint = GameBoard.ScalePoint(v, 0f);
                    gridPoint.z = 5f;
                    return gridPoint;
                }).ToList();

            CreateColliders(boardAutoBlock, points, 8f, tracksLayer);
        }

        protected override void CheckConflicts(Collider2D other)
        {
        }
    }
}
