/*
 * Wraps one shunting rule of a shunting sensor for the sensor's focus view. It exposes the rule's
 * trigger mode, composition, station list and command queue to the prefab UI and writes edits
 * straight back into the shared rule object. Station picking is a toggle with the selection
 * controller: each picked station is added once, and picking restarts on the next frame so several
 * stations can be picked in a row until a null pick ends it. Queue editing and rule removal go to
 * callbacks given to the constructor, after any selection in progress is stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.StablingSensor;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.ShuntingSensor.FocusView
{
  public class ShuntingRulePlaceable : 
    Game.Placeables.Items.AddressablePlaceable,
    IFocusViewCollisionDynamicPlaceable,
    ISavedPositionPlaceable
  {
    /// <summary>
    /// Both callbacks come from the owning view and are invoked with the wrapped rule; a null
    /// callback is skipped.
    /// </summary>
    private readonly Action<ShuntingSensor.ShuntingRule> editQueueAction;
    private readonly Action<ShuntingSensor.ShuntingRule> removeRuleAction;
    private ShuntingSensor.ShuntingRule rule;
    /// <summary>
    /// Owned by this placeable: it is built in the constructor over the rule's queue and destroyed
    /// in Destroy.
    /// </summary>
    public CommandQueuePlaceable trainCommandQueuePlaceable;
    private bool highlighted;
    private bool addingStations;
    private ShuntingSensor sensor;

    public override bool UsingCanvas => true;

    /// <summary>
    /// Both conditions are needed: a rule whose queue simulates without errors still fails here
    /// when its point is not a Semaphore.
    /// </summary>
    public bool IsRuleValid => this.rule.IsValid && this.rule.IsPointValid;

    public string KeyForPositionCache
    {
      // The key differs per rule through its Uuid, e.g. sensor name "S1" and uuid "abc" give
      // "S1ruleabc"; a pasted rule gets a new Uuid and so its own cached position.
      get => this.NodeForPositionCache.Name + "rule" + this.rule.Uuid;
    }

    public Node NodeForPositionCache => this.sensor;

    public Vector2 ConnectorPoint => this.rule.TowardsPoint.GridPoint;

    /// <summary>
    /// Null when the rule's point is not a Semaphore.
    /// </summary>
    public Semaphore Signal => this.rule.TowardsPoint as Semaphore;

    public bool AddingStations
    {
      get => this.addingStations;
      set
      {
        this.addingStations = value;
        // Every change of the flag redraws the view through Refresh.
        this.Refresh();
      }
    }

    public bool Highlighted
    {
      // Stays highlighted for the whole station-picking mode, whatever the stored flag holds.
      get => this.highlighted || this.addingStations;
      set => this.highlighted = value;
    }

    public List<Station> Stations => this.rule.Stations;

    public bool EmptyQueue => this.rule.ShuntingQueue.Empty;

    public bool CompositionAny
    {
      get
      {
        return this.CompositionAvailable && this.rule.Composition == ShuntingSensor.ShuntingRule.ShuntingRuleComposition.Any;
      }
    }

    public bool CompositionBoth
    {
      get
      {
        return this.CompositionAvailable && this.rule.Composition == ShuntingSensor.ShuntingRule.ShuntingRuleComposition.LocoBoth;
      }
    }

    public bool CompositionFront
    {
      get
      {
        return this.CompositionAvailable && this.rule.Composition == ShuntingSensor.ShuntingRule.ShuntingRuleComposition.LocoFront;
      }
    }

    public bool CompositionBack
    {
      get
      {
        return this.CompositionAvailable && this.rule.Composition == ShuntingSensor.ShuntingRule.ShuntingRuleComposition.LocoBack;
      }
    }

    public bool CompositionAvailable
    {
      // Without LocoCoupling research all four composition flags above read false, so no
      // composition shows as selected.
      get => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.LocoCoupling);
    }

    public bool TriggeredByNextVisit
    {
      get => this.rule.TriggeredByNextVisit;
      // Writing this also sets TriggeredByRemainingVisits to the opposite value inside the rule,
      // and the setter below does the reverse.
      set => this.rule.TriggeredByNextVisit = value;
    }

    public bool TriggeredByRemainingVisits
    {
      get => this.rule.TriggeredByRemainingVisits;
      set => this.rule.TriggeredByRemainingVisits = value;
    }

    public ShuntingRulePlaceable(
      ShuntingSensor sensor,
      ShuntingSensor.ShuntingRule shuntingRule,
      Action<ShuntingSensor.ShuntingRule> editQueueAction,
      Action<ShuntingSensor.ShuntingRule> removeRuleAction)
      : base("Assets/Prefabs/Placeables/Focus Views/Shunting Sensor/Shunting Rule View.prefab")
    {
      this.sensor = sensor;
      this.editQueueAction = editQueueAction;
      this.removeRuleAction = removeRuleAction;
      this.rule = shuntingRule;
      // The Semaphore argument is null here when the rule's point is not a Semaphore.
      this.trainCommandQueuePlaceable = new CommandQueuePlaceable(shuntingRule.ShuntingQueue, shuntingRule.TowardsPoint as Semaphore);
    }

    public override void Destroy()
    {
      this.trainCommandQueuePlaceable?.Destroy();
      base.Destroy();
    }

    public void EditQueue()
    {
      Ctx.Deps.SelectionController.StopSelecting();
      this.editQueueAction?.Invoke(this.rule);
    }

    public void RemoveStation(Station station)
    {
      this.rule.Stations.Remove(station);
      this.Refresh();
    }

    /// <summary>
    /// Acts as a toggle: a second call clears the selection callback and leaves picking mode.
    /// </summary>
    public void StartAddingStations()
    {
      if (this.AddingStations)
      {
        Ctx.Deps.SelectionController.SetSelectingStation(null, true);
        this.AddingStations = false;
        this.Refresh();
      }
      else
      {
        this.AddingStations = true;
        Ctx.Deps.SelectionController.SetSelectingStation(new Action<Station, bool>(this.OnStationSelected), true);
        this.Refresh();
      }
    }

    private IEnumerator SelectStationAgain()
    {
      // Waiting one frame lets the current selection callback return before OnStationSelected is
      // registered again; AddingStations was just cleared, so StartAddingStations takes the branch
      // that turns picking back on.
      yield return null;
      this.StartAddingStations();
    }

    /// <summary>
    /// A null station ends picking; a real one is added unless already listed, and picking is then
    /// re-armed through SelectStationAgain.
    /// </summary>
    private void OnStationSelected(Station selectedStation, bool useNull)
    {
      if (selectedStation == null)
      {
        this.AddingStations = false;
        this.Refresh();
      }
      else
      {
        if (!this.rule.Stations.Contains(selectedStation))
          this.rule.Stations.Add(selectedStation);
        this.AddingStations = false;
        this.Refresh();
        Ctx.Deps.GameController.StartCoroutine(this.SelectStationAgain());
      }
    }

    public void RemoveRule()
    {
      Ctx.Deps.SelectionController.StopSelecting();
      this.removeRuleAction?.Invoke(this.rule);
    }

    /// <summary>
    /// The sensor's matching sees this at once, because the rule object is shared with the sensor.
    /// </summary>
    public void CompositionSet(ShuntingSensor.ShuntingRule.ShuntingRuleComposition composition)
    {
      this.rule.Composition = composition;
    }
  }
}
