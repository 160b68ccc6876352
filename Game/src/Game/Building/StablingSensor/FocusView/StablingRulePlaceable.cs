/*
 * Presents one stabling rule of a stabling sensor to its board view and applies the view's edits
 * back to that rule object. The view reads the properties here on Refresh and every frame, and its
 * buttons call the Start/Remove methods, which change the rule's origin and direction station
 * lists. Picking stations goes through the SelectionController. After each pick, selection is
 * re-armed on the next frame by a coroutine, so the user can keep adding stations until they
 * toggle the mode off or a null station is reported. Editing the queue and deleting the rule are
 * passed to callbacks from the owning focus view, after any station selection has been stopped.
 */
using System;
using System.Collections.Generic;
using Game.Building.ShuntingSensor;
using Game.FocusViews;
using Game.FocusViews.StablingSensor;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.StablingSensor.FocusView
{
    public class StablingRulePlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable, ISavedPositionPlaceable
    {
        #region Fields

        private readonly StablingSensor.StablingRule rule;
        /// <summary>
        /// Built once in the constructor from the rule's shunting queue and destroyed together with
        /// this placeable; it is public so the view can place it under its queue holder.
        /// </summary>
        public readonly CommandQueuePlaceable trainCommandQueuePlaceable;
        /// <summary>
        /// Callbacks supplied by the owning focus view; both are invoked with null-conditional
        /// calls, so a null callback turns the action into a no-op.
        /// </summary>
        private readonly Action<StablingSensor.StablingRule> editQueueAction;
        private readonly Action<StablingSensor.StablingRule> removeRuleAction;
        private bool highlighted;
        /// <summary>
        /// True while the SelectionController is waiting for a station to add to the matching list;
        /// changed only through the property setters, which also refresh the view.
        /// </summary>
        private bool addingOrigin;
        private bool addingDirection;

        private readonly StablingSensor stablingSensor;

        #endregion

        #region Properties

        public override bool UsingCanvas => true;

        public bool IsRuleValid => rule.IsValid;

        /// <summary>
        /// Sensor node name plus "rule" plus the rule's Uuid, so each rule of one sensor keeps its
        /// own saved position and never collides with the configuration panel's "_config" key.
        /// </summary>
        public string KeyForPositionCache => NodeForPositionCache.Name + "rule" + rule.Uuid;

        public Node NodeForPositionCache => stablingSensor;

        #endregion

        #region IShuntingRulePlaceable

        public Vector2 ConnectorPoint => rule.TowardsPoint.GridPoint;

        /// <summary>
        /// Null when the rule's target point is not a Semaphore; the view then shows no signal
        /// name.
        /// </summary>
        public Game.Railroad.Semaphore Signal => rule.TowardsPoint as Semaphore;

        #endregion

        #region Origin

        public bool AddingOrigin
        {
            get => addingOrigin;
            // Every change of the mode calls Refresh, so the toggle button and the "select" label
            // follow the state without the caller refreshing.
            private set
            {
                addingOrigin = value;
                Refresh();
            }
        }

        public bool AddingDirection
        {
            get => addingDirection;
            private set
            {
                addingDirection = value;
                Refresh();
            }
        }

        public bool Highlighted
        {
            // Stays true while either selection mode is active, so the border remains highlighted
            // during picking even after the pointer leaves; setting it to false does not end a
            // selection mode.
            get => highlighted || addingOrigin || addingDirection;
            set => highlighted = value;
        }


        public List<Station> Origin => rule.NextLegOrigin;

        public List<Station> Direction => rule.NextLegDirection;

        public bool EmptyQueue => rule.ShuntingQueue.Empty;


        public Station SensorStation => stablingSensor.Station;

        public bool CompositionAny => CompositionAvailable && rule.Composition == StablingSensor.StablingRule.StablingRuleComposition.Any;

        public bool CompositionBoth => CompositionAvailable && rule.Composition == StablingSensor.StablingRule.StablingRuleComposition.LocoBoth;

        public bool CompositionFront => CompositionAvailable && rule.Composition == StablingSensor.StablingRule.StablingRuleComposition.LocoFront;
        public bool CompositionBack => CompositionAvailable && rule.Composition == StablingSensor.StablingRule.StablingRuleComposition.LocoBack;

        /// <summary>
        /// All four Composition flags are false until LocoCoupling is researched, so the view shows
        /// every checkbox unchecked whatever composition the rule stores.
        /// </summary>
        private bool CompositionAvailable => Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.LocoCoupling);

        #endregion

        public StablingRulePlaceable(StablingSensor sensor, StablingSensor.StablingRule stablingRule, Action<StablingSensor.StablingRule> editQueueAction, Action<StablingSensor.StablingRule> removeRuleAction) :
            base("Assets/Prefabs/Placeables/Focus Views/Stabling Sensor/Stabling Rule View.prefab")
        {
            this.stablingSensor = sensor;
            this.editQueueAction = editQueueAction;
            this.removeRuleAction = removeRuleAction;
            rule = stablingRule;
            trainCommandQueuePlaceable = new CommandQueuePlaceable(stablingRule.ShuntingQueue);
        }

        public override void Destroy()
        {
            // The queue placeable is owned here, so it is torn down before the base placeable.
            trainCommandQueuePlaceable?.Destroy();
            base.Destroy();
        }

        #region Queue handling

        public void EditQueue()
        {
            // Ends any station selection started from this rule before the owner swaps the view
            // for the queue editor.
            Context.Ctx.Deps.SelectionController.StopSelecting();
            editQueueAction?.Invoke(rule);
        }

        #endregion

        #region Origin handling

        /// <summary>
        /// Works as a toggle: a second call while selecting clears the selection callback and
        /// leaves the mode; otherwise it registers OnOriginSelected and enters the mode.
        /// </summary>
        public void StartAddingOrigin()
        {
            if (AddingOrigin)
            {
                Context.Ctx.Deps.SelectionController.SetSelectingStation(null, true);
                AddingOrigin = false;
                Refresh();
                return;
            }

            AddingOrigin = true;
            Context.Ctx.Deps.SelectionController.SetSelectingStation(OnOriginSelected, true);
            Refresh();
        }

        private void OnOriginSelected(Station selectedStation, bool useNull)
        {
            // A null station ends the mode without adding anything and without scheduling another
            // selection.
            if (selectedStation == null)
            {
                AddingOrigin = false;
                return;
            }

            // Duplicates are ignored, so each station appears at most once in the origin list.
            if (!rule.NextLegOrigin.Contains(selectedStation))
            {
                rule.NextLegOrigin.Add(selectedStation);
            }

            // The flag must be false before the re-arm, because StartAddingOrigin would otherwise
            // treat the call as a toggle-off.
            AddingOrigin = false;
            Refresh();

            // The coroutine runs on the GameController because this placeable is not a
            // MonoBehaviour.
            Context.Ctx.Deps.GameController.StartCoroutine(SelectOriginAgain());
        }

        private System.Collections.IEnumerator SelectOriginAgain()
        {
            // Waiting one frame re-arms selection only after the current selection callback has
            // returned.
            yield return null;
            StartAddingOrigin();
        }

        /// <summary>
        /// Removes the first matching entry; a station not in the list leaves it unchanged, and the
        /// view is refreshed either way.
        /// </summary>
        public void RemoveOrigin(Station station)
        {
            rule.NextLegOrigin.Remove(station);
            Refresh();
        }

        #endregion


        /// <summary>
        /// Mirrors the origin flow for the direction list: toggle on or off, add unique stations,
        /// re-arm one frame later, stop on null.
        /// </summary>
        public void StartAddingDirection()
        {
            if (AddingDirection)
            {
                Context.Ctx.Deps.SelectionController.SetSelectingStation(null, true);
                AddingDirection = false;
                Refresh();
                return;
            }

            AddingDirection = true;
            Context.Ctx.Deps.SelectionController.SetSelectingStation(OnDirectionSelected, true);
            Refresh();
        }
        
        private void OnDirectionSelected(Station selectedStation, bool useNull)
        {
            if (selectedStation == null)
            {
                AddingDirection = false;
                Refresh();
                return;
            }

            if (!rule.NextLegDirection.Contains(selectedStation))
            {
                rule.NextLegDirection.Add(selectedStation);
            }

            AddingDirection = false;
            Refresh();
            
            Context.Ctx.Deps.GameController.StartCoroutine(SelectDirectionAgain());
        }
        
        private System.Collections.IEnumerator SelectDirectionAgain()
        {
            yield return null;
            StartAddingDirection();
        }

        public void RemoveDirection(Station station)
        {
            rule.NextLegDirection.Remove(station);
            Refresh();
        }

        /// <summary>
        /// Selection is stopped first; the owner's callback then removes the rule from the sensor
        /// and rebuilds the views.
        /// </summary>
        public void RemoveRule()
        {
            Context.Ctx.Deps.SelectionController.StopSelecting();
            removeRuleAction?.Invoke(rule);
        }
        
        /// <summary>
        /// No Refresh is needed here, because the view's Update re-reads the four composition flags
        /// every frame.
        /// </summary>
        public void CompositionSet(StablingSensor.StablingRule.StablingRuleComposition composition)
        {
            rule.Composition = composition;
        }
    }
}
