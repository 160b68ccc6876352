/*
 * Backs the stabling sensor's configuration panel in the focus view, keeps its saved board
 * position per sensor, and connects the panel's copy/paste buttons so that three of the four
 * registered callbacks call the recreate handler supplied by the focus view, while the first does
 * nothing.
 */
using System;
using Game.Building.Placeable;
using Game.FocusViews;
using Game.FocusViews.Common;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Building;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.StablingSensor.FocusView
{
    public class StablingSensorConfigurationPlaceable : TrackAccessoryConfigurationPlaceable, IFocusViewCollisionDynamicPlaceable, ISavedPositionPlaceable
    {
        public override bool UsingCanvas => true;

        #region Properties

        public global::Game.Building.StablingSensor.StablingSensor StablingSensor { get; private set; }
        /// <summary>
        /// Sensor node name plus "_config", kept apart from the per-rule keys of the same sensor.
        /// </summary>
        public string KeyForPositionCache => NodeForPositionCache.Name + "_config";
        public Node NodeForPositionCache => StablingSensor;

        #endregion


        private readonly Action recreateViewHandler;

        public StablingSensorConfigurationPlaceable(global::Game.Building.StablingSensor.StablingSensor stablingSensor, Action recreateViewHandler) : base(stablingSensor, "Assets/Prefabs/Placeables/Focus Views/Stabling Sensor/Stabling Sensor Configuration View.prefab")
        {
            this.recreateViewHandler = recreateViewHandler;
            StablingSensor = stablingSensor;
        }

        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);

            // Searches the loaded prefab's children; if no CopyPasteButtonsView exists, no
            // callbacks are registered and the panel still works.
            CopyPasteButtonsView copyPasteButtonsView = boardPlaceable.GetComponentInChildren<CopyPasteButtonsView>();

            if (copyPasteButtonsView != null)
            {
                copyPasteButtonsView.RegisterCallbacks(() => { }, () => 
                {
                    recreateViewHandler?.Invoke();
                }, () => 
                {
                    recreateViewHandler?.Invoke();
                }, () => 
                {
                    recreateViewHandler?.Invoke();
                });
            }
        }
    }
}
