/*
 * Provides the shared lifecycle for focus views. SetModel stores the model, and CreateView
 * subscribes to train selection changes, creates a fresh placeable group and hands it to the
 * subclass's PrepareView. Destroy unsubscribes and removes the train highlight placeables. While
 * the view exists, selecting a train draws it as a highlighted sprite. Subclasses override the
 * virtual properties to change zoom, station sign, time and bottom bar behaviour.
 */
using System;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Hud.InGame.BottomBar;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Placeables;
using UnityEngine;

namespace Game.FocusViews {
    /// <summary>
    /// On focus view, provides a space for a view. View is a placeable group, which can be hid
    /// </summary>
    public abstract class FocusView<T> : IFocusView<T> where T : IFocusViewModel {
        protected PlaceableGroup PlaceableGroup;
        public T Model;

        protected bool destroyed;
        private TrainSpritePlaceable selectedTrain;
        private TrainSpritePlaceable highlightedTrain;

        public abstract Bounds CameraBoundingBox { get; }
        public abstract void PrepareView(PlaceableGroup placeableGroup);

        public virtual bool ZoomToPlaceables => true;
        public virtual Action OnCloseCallback { get; set; }
        public virtual bool DeactivateStationSigns => true;
        public virtual bool TimeHiddenForFocusView => false;
        public virtual bool TimeStoppedForFocusView => false;

        public void SetModel(T model) {
            Model = model;
        }

        public PlaceableGroup CreateView() {
            Ctx.Deps.EventManager.TrainSelectedStateChanged += TrainSelected;
            // The field is assigned before PrepareView runs, so subclass code that reads
            // PlaceableGroup during preparation, rather than the parameter, sees the new group.
            PlaceableGroup = new PlaceableGroup();
            PrepareView(PlaceableGroup);
            return PlaceableGroup;
        }

        private void TrainSelected(Game.Train.Train train) {
            // Any previous highlight is removed on every change, so deselecting a train only
            // clears it and selecting another train replaces it.
            selectedTrain?.Destroy();

            if (train.IsSelected) {
                selectedTrain = new TrainSpritePlaceable(train, Ctx.Deps.Colors.HighlightedColor);
                Ctx.Deps.PlaceableController.PlaceCoroutine(selectedTrain);
            }
        }

        public virtual bool BeforeHide(bool forced = true) {
            return true;
        }

        public virtual void Destroy() {
            // This must run before the view is discarded, otherwise the event keeps calling
            // TrainSelected on this instance.
            Ctx.Deps.EventManager.TrainSelectedStateChanged -= TrainSelected;
            selectedTrain?.Destroy();
            selectedTrain = null;
            highlightedTrain?.Destroy();
            highlightedTrain = null;
            destroyed = true;
        }

        public virtual bool HandleSecondaryAction() {
            return false;
        }

        public virtual BottomBarPlaceable DefaultBottomBarModel => new FocusBottomBarPlaceable();
    }
}
