/*
 * Placeable for a perpetual circuit attached to a semaphore. It positions and rotates its prefab
 * from the semaphore's grid direction and colors it by visual state. It switches between normal
 * and disabled depending on whether the semaphore has a perpetual auto route. Interlink hands the
 * board object to the model and notifies it, and the saved form stores the circuit model and
 * rebuilds the placeable from it.
 */
using System;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.PerpetualCircuit
{
    public class PerpetualCircuitPlaceable : BuildablePlaceable<Building.PerpetualCircuit.PerpetualCircuit>
    {
        public override Vector3 PlacingPosition
        {
            get
            {
                var point = new Vector3();
                const float radians = 1.35f;
                // The direction is the rotation's z angle in radians plus a fixed 1.35 radian
                // offset.
                float axisX = Mathf.Cos(Mathf.Deg2Rad * Rotation.eulerAngles.z + radians);
                float axisY = Mathf.Sin(Mathf.Deg2Rad * Rotation.eulerAngles.z + radians);

                float connectorDistance = 24f;
                // Pulled further out at LOD 2 or above (1.5x) and when hovered (1.2x). A null
                // board object compares false and falls through to the hover check.
                float multiplier = PerpetualCircuit.BoardPerpetualCircuit?.LodLevel >= 2 ?
                    1.5f : IsHovered ? 1.2f : 1f;

                point += GameBoard.ScalePoint(PerpetualCircuit.GridPoint);
                // The point sits 24 units back from the grid point along that direction, times the
                // multiplier. At z = 0 the axis is about (0.219, 0.976), so with multiplier 1 the
                // offset is about (-5.3, -23.4).
                point -= new Vector3(axisX, axisY) * connectorDistance * multiplier;

                return point;
            }
        }

        /// <summary>
        /// The z angle is 120° minus the semaphore direction's azimuth, or 120° when it has none.
        /// For example, azimuth 90 gives 30°.
        /// </summary>
        public Quaternion Rotation => Quaternion.Euler(new Vector3(0, 0,
            120f - (PerpetualCircuit.Semaphore.GridDirection.GetAzimuth() ?? 0f)));

        /// <summary>
        /// True only when the semaphore's board object exists and is neither ghost nor hidden.
        /// </summary>
        public bool FollowSignal => PerpetualCircuit.Semaphore.BoardSemaphore != null &&
            PerpetualCircuit.Semaphore.BoardSemaphore.State is not (VisualState.Ghost or VisualState.Hidden);

        public PerpetualCircuit PerpetualCircuit => (PerpetualCircuit)modelObject;

        /// <summary>
        /// Valid only for automatic semaphores; a null semaphore gives false.
        /// </summary>
        public bool IsConfigurationValid => PerpetualCircuit.Semaphore?.Type is Semaphore.SemaphoreType.Auto;

        public PerpetualCircuitPlaceable(string uuid, PerpetualCircuit modelObject)
            : base(uuid, modelObject, "Assets/Prefabs/Perpetual Circuit Prefab.prefab")
        {
        }

        public override string Name { get; }

        /// <summary>
        /// Shown when the semaphore is acting or absent, or whenever the current level uses the
        /// economy scoring model.
        /// </summary>
        public bool ShowRenderer => (PerpetualCircuit.Semaphore?.IsActing ?? true) ||
                                    Context.Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel is Level.ScoringModel.Economy;

        protected override void Interlink()
        {
            base.Interlink();

            PerpetualCircuit.BoardPerpetualCircuit = (BoardPerpetualCircuit)BoardPlaceable;
            PerpetualCircuit.BoardPerpetualCircuit.OnPlaced();
        }

        public override void ConfigureAction()
        {
        }

        public override void PlaceObject(GameObject ghostObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(ghostObject, position, inBuildMode);
            // Applies the semaphore-based rotation after base placement, so it is the rotation
            // left on the object.
            ghostObject.transform.rotation = Rotation;
        }

        public override Color GetCurrentColor()
        {
            Color color = base.GetCurrentColor();

            // States without a case keep the base color.
            switch (State)
            {
                case VisualState.Normal:
                    color = Context.Ctx.Deps.Colors.FreeTrackColor;
                    break;
                case VisualState.PossibleRouteDestination:
                    color = Context.Ctx.Deps.Colors.PossibleColor;
                    break;
                case VisualState.Disabled:
                    color = Context.Ctx.Deps.Colors.SurfaceHighlightColor;
                    break;
            }

            return color;
        }

        public override void BoardObjectDeselected()
        {
            if (PerpetualCircuit == null)
                return;

            // Deselecting recomputes Executing from whether an auto route target is set, then
            // shows Normal when executing and Disabled otherwise.
            PerpetualCircuit.Executing = PerpetualCircuit.Semaphore.PerpetualAutoRouteTo != null;
            State = PerpetualCircuit.Executing ? VisualState.Normal : VisualState.Disabled;
            Refresh();
        }

        protected override void SetStateAfterPointerExit()
        {
            // When the pointer leaves, the state returns to Normal or Disabled from the stored
            // Executing flag. A missing circuit counts as not executing.
            State = PerpetualCircuit?.Executing ?? false ? VisualState.Normal : VisualState.Disabled;
            Refresh();
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedPerpetualCircuitPlaceable(this);
        }

        [Serializable]
        public class SavedPerpetualCircuitPlaceable : SavedAddressablePlaceable
        {
            private Building.PerpetualCircuit.PerpetualCircuit.SavedPerpetualCircuit perpetualCircuit;

            private SavedPerpetualCircuitPlaceable()
            {
            }

            public SavedPerpetualCircuitPlaceable(PerpetualCircuitPlaceable perpetualCircuitPlaceable) : base(
                perpetualCircuitPlaceable)
            {
                perpetualCircuit =
                    new Building.PerpetualCircuit.PerpetualCircuit.SavedPerpetualCircuit(perpetualCircuitPlaceable
                        .PerpetualCircuit);
                // Saves the computed placing position as Position.
                Position = perpetualCircuitPlaceable.PlacingPosition;
            }

            public override IPlaceable Load()
            {
                // Base loading runs first. Then the circuit model is loaded and wrapped in a new
                // placeable with the same uuid.
                base.Load();
                var perpetualCircuit = this.perpetualCircuit.Load();
                return new PerpetualCircuitPlaceable(uuid, perpetualCircuit);
            }
        }
    }
}
