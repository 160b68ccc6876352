using System;
using Game.Hud.InGame.BottomBar;
using UnityEngine;

namespace Game.FocusViews
{
    /// <summary>
    /// A camera view focused on one model, controlling zoom, signs, time and the bottom bar.
    /// </summary>
    public interface IFocusView : IFocusViewModel
    {
        /// <summary>
        /// The area the camera frames when the view opens.
        /// </summary>
        Bounds CameraBoundingBox { get; }

        /// Determines whether placeables in the view are zoomed to with the rest of the Bounds.
        /// Relevant for the whole track platform platforms, which get their perfect fit via viewed tracks.
        bool ZoomToPlaceables { get; }

        /// Determines whether station signs are shown always in focus views, even not in train stations
        bool DeactivateStationSigns { get; }

        /// Determines whether new trains are hidden while focusing. Especially when analysing the rank's capacity, e.g.
        /// with the platform show-case view.
        bool TimeHiddenForFocusView { get; }

        /// <summary>
        /// Whether game time is paused while the view is open.
        /// </summary>
        bool TimeStoppedForFocusView { get; }

        /// <summary>
        /// Runs when the view closes.
        /// </summary>
        Action OnCloseCallback { get; set; }

        /// <summary>
        /// Returning false blocks hiding unless forced is true.
        /// </summary>
        bool BeforeHide(bool forced = true);

        /// <summary>
        /// Frees the view for good; do not use it afterwards.
        /// </summary>
        void Destroy();

        /// <summary>
        /// The bottom-bar content shown when the view opens.
        /// </summary>
        BottomBarPlaceable DefaultBottomBarModel { get; }

        /// <summary>
        /// Returns true when the view handled the right-click itself.
        /// </summary>
        bool HandleSecondaryAction();
    }

    /// <summary>
    /// A focus view with a typed model.
    /// </summary>
    public interface IFocusView<in T> : IFocusView, IFocusViewModel where T : IFocusViewModel
    {
        /// Additional model version which must not take place in the constructor of concrete implementations, since
        /// this disables creating views on races far away from network design or even far away of context.
        void SetModel(T model);

        /// <summary>
        /// Builds the view's placeables; call SetModel first.
        /// </summary>
        PlaceableGroup CreateView();
    }
}
