/*
 * Provides the shared building flow for placeables that occupy a whole cell. EvaluateTopology
 * decides whether the cell is free. Build then either moves a grabbed object or creates a new
 * model object, and both go through Place, which makes a placeable and hands the builder's own
 * board object to the placeable controller. Subclasses supply only the model object and its
 * placeable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Placeable
{
    public abstract class PlaceableBuilder<TModelObject, TBoardObject, TBuildingItem> : AbstractBuilder<TModelObject, TBoardObject, TBuildingItem>
        where TModelObject : IModelObject
        where TBoardObject : IBoardObject
        where TBuildingItem : IBuildingItem
    {
        protected abstract TModelObject CreateModelObject();
        protected abstract Game.Placeables.Items.BuildablePlaceable<TModelObject> CreatePlaceable(TModelObject modelObject);
        public override int? AmountToPay => null;
        public override bool HalfCell => false;
        public virtual bool BuildableOnWalls => false;

        /// <summary>
        /// Each build takes one unit of the building item; nothing is refunded.
        /// </summary>
        public override Tuple<IBuildingItem, int> ItemsToBuy => new(GetBuildingItem(), 1);

        public override Tuple<IBuildingItem, int> ItemsToRefund => null;

        protected override void EvaluateTopology(out bool canBuild, out Utils.CachedLocalizedString buildingMessage)
        {
            canBuild = false;

            // Without BuildableOnWalls, any board object on the cell blocks building; with it, a
            // cell that holds only walls is allowed, while any other object still blocks it.
            if (GameBoard.GetObjects<IBoardObject>(GridPoint).Any(boardObject => !BuildableOnWalls || boardObject is not BoardWall))
            {
                buildingMessage = Ctx.Deps.LocalizationController.LsPointImpossible;
                return;
            }

            buildingMessage = null;
            canBuild = true;
        }


        protected override IModelObject Build()
        {
            Debug.LogFormat($"Placing {GetBuildingItem()} at {GridPoint}");

            // A grabbed object is moved rather than duplicated; a new one is created only when
            // there is nothing grabbed.
            var grabbed = PlaceGrabbed();
            var modelObject = grabbed != null ? grabbed : CreateNew();
            base.Build();

            // The placed object plays its building animation while the builder's own ghost fades.
            modelObject.BoardObject.PlayBuildingAnimation();
            GetOwnBoardObject().PlayGhostFadeInOutAnimation();
            return modelObject;
        }

        protected override TModelObject PlaceGrabbed()
        {
            // Nothing grabbed: default tells Build to create a new object.
            if (initializedWith == null) return default;

            if (initializedWith is not Board.IMovable initializedMovable)
            {
                Debug.LogError(
                    $"Trying to place grabbed {initializedWith} but is not IMovable");
                return default;
            }

            // The model object moves first, so its grid point is already the target when its
            // placeable is created.
            initializedMovable.MoveTo(GridPoint);
            var grabbedModelObject = (TModelObject) initializedWith;
            Place(grabbedModelObject);
            // Cleared so the next build at another point creates a new object instead of moving
            // this one again.
            initializedWith = null; // not grabbed anymore

            return grabbedModelObject;
        }

        private void Place(TModelObject modelObject)
        {
            var placeable = CreatePlaceable(modelObject);
            GameObject gameObject = GetOwnBoardObject().GameObject;
            // The builder's GameObject is reset to its prefab state before the controller takes it
            // over as the placed object.
            gameObject.GetComponent<IBoardObject>()?.ResetToPrefabState();
            Ctx.Deps.PlaceableController.PlaceFromGameObject(placeable, gameObject);
        }

        private TModelObject CreateNew()
        {
            TModelObject newPlaceable = CreateModelObject();
            Place(newPlaceable);
            return newPlaceable;
        }

        protected override ISet<Node> GetExpandedNodes() => null;
    }
}
