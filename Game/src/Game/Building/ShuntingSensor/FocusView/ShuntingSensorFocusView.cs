/*
 * Focus view for a shunting sensor. It lays out one editable rule card per rule, plus a clickable
 * point for each connection end point that has no rule yet. Each rule change removes the rule
 * placeables, rebuilds them from the model and re-places the group. Editing a rule's queue swaps
 * the cards for a queue editor, and the secondary action closes that editor by rebuilding the
 * whole view.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using Game.Placeables;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.GameIcons.MissingSignal;
using Game.Shunting;
using UnityEngine;
using ShuntingRule = Game.Building.ShuntingSensor.ShuntingSensor.ShuntingRule;

namespace Game.Building.ShuntingSensor.FocusView
{
	public class ShuntingSensorFocusView : Game.FocusViews.FocusView<Game.Building.ShuntingSensor.ShuntingSensor>
	{
		private ShuntingSensorConfigurationPlaceable configurationPlaceable;
		
		private readonly List<ShuntingRulePlaceable> rules = new List<ShuntingRulePlaceable>();
		private ShuntingQueueEditor queueEditor;

		public override bool ZoomToPlaceables => false;

		public override Bounds CameraBoundingBox => new Bounds();
		
		public override void PrepareView(PlaceableGroup placeableGroup)
		{
			configurationPlaceable = new ShuntingSensorConfigurationPlaceable(Model, RecreateConfigurationView);
			PlaceableGroup.Add(configurationPlaceable, Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + Vector3.up * 96);
			PlaceableGroup.Add(new NodePointSpritePlaceable(Model));
			PlaceableGroup.Add(new TrackPathPlaceable(new List<Node>{Model.Connection}, Ctx.Deps.Colors.DefaultColor, 70, 10));
			
			CreateConfigurationView();
		}

		private void RecreateConfigurationView()
		{
			// Rule points and rule cards are removed and rebuilt. The configuration placeable,
			// node sprite and track path stay.
			PlaceableGroup.RemoveAll<ShuntingRulePointPlaceable>();
			PlaceableGroup.RemoveAll<ShuntingRulePlaceable>();
			
			rules.Clear();
			
			PlaceableGroup.AddYield();
			
			CreateConfigurationView();
			
			Ctx.Deps.FocusViewController.PlaceGroup(PlaceableGroup);
		}
		
		private void CreateConfigurationView()
		{
			List<Point> handledSignals = new List<Point>();
			List<Point> validOptions = Model.Connection.EndPoints.ToList();
			
			foreach (ShuntingRule rule in Model.ShuntingRules)
			{
				// A rule whose target is no longer an end point of the connection is still shown,
				// but marked unreachable.
				CreateRule(rule, validOptions.Contains(rule.TowardsPoint));
				handledSignals.Add(rule.TowardsPoint);
			}
			
			// End points without a rule get a missing-signal icon when a rule there would be
			// invalid. Otherwise they get a plus point that creates a rule.
			IEnumerable<Point> remainingSignals = validOptions.Where(point => !handledSignals.Contains(point));

			foreach (Point point in remainingSignals)
			{
				// A temporary rule is built only to test whether the point is valid.
				ShuntingRule shuntingRule = new ShuntingRule(point, null);

				if (!shuntingRule.IsPointValid)
				{
					var missingSignalIconPlaceable = new MissingSignalIconPlaceable(null, point);
					PlaceableGroup.Add(missingSignalIconPlaceable);
					continue;
				}
				
				var plusPointPlaceable = new ShuntingRulePointPlaceable(shuntingRule, true, OnPlusPointClick, OnRemovePoint, OnPointHover, OnPointExit);
				PlaceableGroup.Add(plusPointPlaceable);
			}
		}
		
		private void CreateRule(ShuntingRule rule, bool reachable)
		{
			var pointPlaceable = new ShuntingRulePointPlaceable(rule, reachable, OnPlusPointClick, OnRemovePoint, OnPointHover, OnPointExit);
			PlaceableGroup.Add(pointPlaceable);
			
			var rulePlaceable = new ShuntingRulePlaceable(Model, rule, OnQueueEdit, OnRuleRemoved);
			this.rules.Add(rulePlaceable);
			// The card sits 96 units below the target point's scaled position.
			PlaceableGroup.Add(rulePlaceable, GameBoard.ScalePoint(rule.TowardsPoint.GridPoint) + Vector3.down * 96);
		}
		
		private void OnPointHover(Point point)
		{
		}
		
		private void OnPointExit(Point point)
		{
		}

		private void OnRemovePoint(IShuntingRule rule)
		{
			Model.ShuntingRules.Remove(rule as ShuntingRule);
			
			RecreateConfigurationView();
		}

		private void OnPlusPointClick(Point point)
		{
			ShuntingRule rule = new ShuntingRule(point, null);
			Model.ShuntingRules.Add(rule);
			Model.CheckConfiguration();
			
			RecreateConfigurationView();
		}

		private void OnRuleRemoved(ShuntingRule rule)
		{
			Model.ShuntingRules.Remove(rule);
			Model.CheckConfiguration();
			
			RecreateConfigurationView();
		}

		private void OnQueueEdit(ShuntingRule rule)
		{
			// Hides the configuration card and removes the rule placeables, so the queue editor
			// for this rule's target semaphore takes their place.
			configurationPlaceable.Active = false;
			PlaceableGroup.RemoveAll<ShuntingRulePlaceable>();
			PlaceableGroup.RemoveAll<ShuntingRulePointPlaceable>();
			queueEditor = new ShuntingQueueEditor(rule.ShuntingQueue, OnQueueEdited, rule.TowardsPoint as Semaphore, null, null);
			queueEditor.RefreshPlaceables();
		}
		
		private void OnQueueEdited()
		{
			Model.CheckConfiguration();
		}
		
		public override bool HandleSecondaryAction()
		{
			// Returns false when no queue editor is open.
			if (queueEditor == null)
			{
				return false;
			}
			queueEditor?.Destroy();
			queueEditor = null;
			// Closing the editor rebuilds everything in a fresh group, which also brings back the
			// configuration card hidden by OnQueueEdit.
			PlaceableGroup.Clear();
			PlaceableGroup = new PlaceableGroup();
			rules.Clear();
			PrepareView(PlaceableGroup);
			Ctx.Deps.FocusViewController.RefreshCurrentView(PlaceableGroup);
			return true;
		}
		
		public override void Destroy()
		{
			base.Destroy();
			queueEditor?.Destroy();
			rules.Clear();
		}
	}
}
