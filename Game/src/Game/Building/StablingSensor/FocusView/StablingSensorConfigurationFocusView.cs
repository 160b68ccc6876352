/*
 * Builds and rebuilds the board scene for configuring a stabling sensor (its Model). PrepareView
 * adds the configuration panel, the sensor's node sprite and its platform track, then
 * CreateConfigurationView adds views for every stabling rule and every connection endpoint that
 * has no rule. Adding, removing or copy-pasting rules changes Model.StablingRules and calls
 * RecreateConfigurationView, which replaces only the rule-related placeables. Editing a rule's
 * queue swaps those placeables for a ShuntingQueueEditor. The secondary action closes the editor
 * and rebuilds the whole group from scratch.
 */
using System.Collections.Generic;
using Game.Board;
using Game.Building.ShuntingSensor;
using Game.Building.ShuntingSensor.FocusView;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.GameIcons.MissingSignal;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;
using UnityEngine.Assertions;

namespace Game.Building.StablingSensor.FocusView
{
    public class StablingSensorConfigurationFocusView : FocusView<StablingSensor>
    {
        #region IFocusViewHandler

        public override bool ZoomToPlaceables => false;

        public override Bounds CameraBoundingBox => new Bounds();

        #endregion


        /// <summary>
        /// Created in each PrepareView; RecreateConfigurationView is its handler for rebuilding
        /// after copy or paste.
        /// </summary>
        private StablingSensorConfigurationPlaceable stablingSensorConfigurationPlaceable;
        /// <summary>
        /// Non-null only while a rule's queue is being edited; HandleSecondaryAction uses this to
        /// decide whether it has anything to close.
        /// </summary>
        private ShuntingQueueEditor queueEditor;

        public override void PrepareView(PlaceableGroup placeableGroup)
        {
            stablingSensorConfigurationPlaceable = new StablingSensorConfigurationPlaceable(Model, RecreateConfigurationView);

            // The panel opens 96 units above the point of interaction.
            PlaceableGroup.Add(stablingSensorConfigurationPlaceable, Context.Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + Vector3.up * 96f);

            PlaceableGroup.Add(new NodePointSpritePlaceable(Model));

            PlaceableGroup.Add(new TrackPathPlaceable(new List<Node> { Model.PlatformConnection.PlatformConnection }, Context.Ctx.Deps.Colors.DefaultColor, 70, 10f, false));

            CreateConfigurationView();
        }

        private void RecreateConfigurationView()
        {
            // Only rule points and rule views are replaced; the panel, the node sprite and the
            // track path stay where they are.
            PlaceableGroup.RemoveAll<ShuntingRulePointPlaceable>();
            PlaceableGroup.RemoveAll<StablingRulePlaceable>();
            rules.Clear();

            PlaceableGroup.AddYield();

            CreateConfigurationView();

            // Places the rebuilt group again so the new placeables appear on the board.
            Context.Ctx.Deps.FocusViewController.PlaceGroup(PlaceableGroup);
        }

        private void CreateConfigurationView()
        {
            List<Point> handledSignals = new List<Point>();

            // A copy of the endpoints of the connection the sensor belongs to; these are the
            // points a rule can target.
            List<Point> validSignals = new List<Point>(Model.BelongsTo.Connection.EndPoints);


            foreach (var rule in Model.StablingRules)
            {
                // A rule whose target is not one of these endpoints is still shown, but its point
                // is marked unreachable.
                CreateRule(rule, validSignals.Contains(rule.TowardsPoint));
                handledSignals.Add(rule.TowardsPoint);
            }

            var unhandledSignals = new List<Point>();

            // With endpoints A, B and C and a rule only for A, this loop leaves B and C, and each
            // gets a "plus" point or a missing-signal icon.
            foreach (var point in validSignals)
            {
                if (handledSignals.Contains(point))
                {
                    continue;
                }

                unhandledSignals.Add(point);
            }

            foreach (var point in unhandledSignals)
            {
                // A temporary rule used only to test the point and to back the plus point; it
                // joins Model.StablingRules only when the plus point is clicked.
                var rule = new StablingSensor.StablingRule(point, null);

                if (!rule.IsPointValid)
                {
                    var missingSignalIconPlaceable = new MissingSignalIconPlaceable(null, point);
                    
                    PlaceableGroup.Add(missingSignalIconPlaceable);
                    continue;
                }

                ShuntingRulePointPlaceable pointPlaceable = new ShuntingRulePointPlaceable(rule, true, OnPlusPointClick, OnRemovePoint, OnPointHover, OnPointExit);
                PlaceableGroup.Add(pointPlaceable);
            }
        }

        private void CreateRule(StablingSensor.StablingRule rule, bool reachable)
        {
            ShuntingRulePointPlaceable pointPlaceable = new ShuntingRulePointPlaceable(rule, reachable, OnPlusPointClick, OnRemovePoint, OnPointHover, OnPointExit);

            PlaceableGroup.Add(pointPlaceable);

            StablingRulePlaceable rulePlaceable = new StablingRulePlaceable(Model, rule, OnQueueEdit, OnRuleRemoved);
            rules.Add(rulePlaceable);
            // The rule's view is placed 96 units below its target point scaled to world space.
            PlaceableGroup.Add(rulePlaceable, GameBoard.ScalePoint(rule.TowardsPoint.GridPoint, 0f) + Vector3.down * 96f);
        }

        /// <summary>
        /// The configuration is checked again after the removal, before the views are rebuilt.
        /// </summary>
        private void OnRuleRemoved(StablingSensor.StablingRule rule)
        {
            Model.StablingRules.Remove(rule);
            Model.CheckConfiguration();
            RecreateConfigurationView();
        }


        private void OnPointHover(Point point)
        {
        }

        private void OnPointExit(Point point)
        {
        }

        private void OnRemovePoint(IShuntingRule rule)
        {
            Model.StablingRules.Remove(rule as StablingSensor.StablingRule);

            RecreateConfigurationView();
        }

        /// <summary>
        /// A new rule starts with the sensor's own station as its only origin.
        /// </summary>
        private void OnPlusPointClick(Point point)
        {
            StablingSensor.StablingRule rule = new StablingSensor.StablingRule(point, null)
            {
                NextLegOrigin = new List<Station>
                {
                    Model.Station
                }
            };
            Model.StablingRules.Add(rule);
            Model.CheckConfiguration();

            RecreateConfigurationView();
        }

        #region Rule editing

        /// <summary>
        /// Hides the configuration panel and removes the rule views, then opens a queue editor on
        /// the rule's shunting queue for the sensor's platform connection.
        /// </summary>
        private void OnQueueEdit(StablingSensor.StablingRule rule)
        {
            stablingSensorConfigurationPlaceable.Active = false;
            PlaceableGroup.RemoveAll<StablingRulePlaceable>();
            PlaceableGroup.RemoveAll<ShuntingRulePointPlaceable>();
            queueEditor = new ShuntingQueueEditor(rule.ShuntingQueue, OnQueueEdited, null, Model.PlatformConnection);
            queueEditor.RefreshPlaceables();
        }

        private void OnQueueEdited()
        {
            Model.CheckConfiguration();
        }

        #endregion

        #region Secondary action

        /// <summary>
        /// Holds the rule placeables created by CreateRule; cleared whenever those placeables are
        /// removed.
        /// </summary>
        private List<StablingRulePlaceable> rules = new List<StablingRulePlaceable>();


        /// <summary>
        /// Returns false when no editor is open, so the caller handles the action itself. Otherwise
        /// it closes the editor, replaces the group with a new one and runs PrepareView again,
        /// which also makes a fresh, active configuration panel.
        /// </summary>
        public override bool HandleSecondaryAction()
        {
            if (queueEditor == null)
            {
                return false;
            }

            queueEditor?.Destroy();
            queueEditor = null;
            PlaceableGroup.Clear();
            PlaceableGroup = new PlaceableGroup();
            rules.Clear();
            PrepareView(PlaceableGroup);
            Context.Ctx.Deps.FocusViewController.RefreshCurrentView(PlaceableGroup, true);
            return true;
        }

        #endregion

        /// <summary>
        /// The queue editor is destroyed as well, in case the view closes while a queue is being
        /// edited.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            queueEditor?.Destroy();
            rules.Clear();
        }
    }
}
