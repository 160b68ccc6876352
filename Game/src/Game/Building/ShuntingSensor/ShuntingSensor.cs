/*
 * Shunting sensor track accessory holding a list of rules, each pairing a target point, a station
 * filter, a locomotive composition and a template command queue. When a train that is not already
 * shunting reaches the sensor, the commands of the first matching rule are cloned onto the train's
 * own shunting queue. This happens on contact, or on arrival when the train's next stop is the
 * sensor's station. Rules are saved and restored, and pasting them into another sensor gives them
 * fresh Uuids and queues adjusted to the new connection. The building item and its builder are
 * registered here too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Building.Sensor;
using Game.Context;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Schedule;
using Game.Shunting;
using Game.Shunting.DetachLoco;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Building.ShuntingSensor
{
  using Track = Game.Railroad.Track;

  public class ShuntingSensor : TrackAccessory, IContactAutomationHandler, IArrivalAutomationHandler
  {
    [Serializable]
    public class SavedRailNetworkData : TrackAccessory.SavedRailNetworkData<Game.Building.ShuntingSensor.ShuntingSensor>
    {
      private SavedRailNetworkData()
      {
      }

      public SavedRailNetworkData(Game.Building.ShuntingSensor.ShuntingSensor shuntingSensor)
        : base(shuntingSensor)
      {
      }

      public override Node Create()
      {
        return new Game.Building.ShuntingSensor.ShuntingSensor(this.gridPoint);
      }
    }

    /// <summary>
    /// Null when the sensor is not attached to a track.
    /// </summary>
    public Connection Connection => this.BelongsTo?.Connection;

    public Station Station
    {
      // Non-null only on a platform connection; it decides whether contact triggering defers to
      // arrival.
      get => (this.Connection as IPlatformConnection)?.Platform?.Station;
    }

    public override float Length => 0.0f;

    public override string GetNamePrefix() => nameof (ShuntingSensor);

    public override ISavedRailNetworkData GetSavedRailNetworkData()
    {
      return new Game.Building.ShuntingSensor.ShuntingSensor.SavedRailNetworkData(this);
    }

    public override ISavedNodeState GetSavedState()
    {
      return new SavedShuntingSensorState(this);
    }

    public override int ExecutionOrder => 32;

    public List<ShuntingSensor.ShuntingRule> ShuntingRules { get; } = new ();

    /// <summary>
    /// BoardNode may stay null, because SavedRailNetworkData.Create builds the sensor from its grid
    /// point alone.
    /// </summary>
    public ShuntingSensor(Vector2 gridPoint, BoardShuntingSensor boardShuntingSensor = null)
      : base(gridPoint)
    {
      this.BoardNode = boardShuntingSensor;
    }

    /// <summary>
    /// A train is eligible only when it is not shunting already and the first matching rule has at
    /// least one queued command; if that rule's queue is empty the train is ineligible, even when a
    /// later rule would also match.
    /// </summary>
    public override bool IsTrainEligible(Train.Train train)
    {
      if (!base.IsTrainEligible(train) || train.OperationMode == OperationMode.Shunting)
        return false;
      return this.MatchingRule(train) != null && this.MatchingRule(train).ShuntingQueue.Queue.Count > 0;
    }

    /// <summary>
    /// Defers to arrival when the sensor stands in a station and the train's next station visit is
    /// that station. E.g. a train whose next stop is this station gets false here, while a train
    /// passing through, or any train at a sensor outside a station, is triggered at once.
    /// </summary>
    public bool TriggerContactAutomation(Train.Train train)
    {
      return !(this.Station != null) || !(train.NextStationVisit()?.Station == this.Station) ? this.TriggerAutomation(train) : false;
    }

    /// <summary>
    /// After triggering, a moving train simply keeps its new commands. For a stopped train whose
    /// first queued command detaches its locomotive towards an end point of this connection, that
    /// command is taken off the queue and executed right away.
    /// </summary>
    public bool TriggerArrivalAutomation(Train.Train train)
    {
      if (!this.TriggerAutomation(train))
        return false;
      if ((double) train.CurrentSpeed > 0.0)
        return true;
      // Peek cannot meet an empty queue here, because TriggerAutomation succeeds only after
      // appending at least one command.
      if (!(train.ShuntingQueue.Queue.Peek() is DetachLocoShuntingCommand detachLocoCommand) || !this.BelongsTo.Connection.EndPoints.Contains<Point>(detachLocoCommand.DetachTowards))
        return true;
      train.ShuntingQueue.Queue.Dequeue();
      train.ShuntingQueue.SetCurrentlyExecuted(detachLocoCommand, null);
      detachLocoCommand.Trigger(ref train, null);
      return true;
    }

    private bool TriggerAutomation(Train.Train train)
    {
      if (!this.IsTrainEligible(train))
        return false;
      // Commands are cloned so the rule's queue stays a reusable template and each train runs its
      // own copies, appended after whatever the train already has queued.
      this.MatchingRule(train).ShuntingQueue.Queue.ForEach<IShuntingCommand>(command => train.ShuntingQueue.Queue.Enqueue(command.Clone()));
      return true;
    }

    /// <summary>
    /// Candidates come in order: first rules whose station list fits the train's schedule, then
    /// rules with no stations as a fallback. Both groups are narrowed to rules targeting the exact
    /// node the train heads towards and fitting its composition, and the first survivor is
    /// returned, or null if none.
    /// </summary>
    private ShuntingSensor.ShuntingRule MatchingRule(Train.Train train)
    {
      return this.ShuntingRules.Where<ShuntingSensor.ShuntingRule>(rule =>
      {
        // With next-visit triggering only the very next station counts; with remaining visits, any
        // station still ahead on the schedule does. A rule with an empty station list never passes
        // this filter, so it enters only through the Concat below.
        if (rule.TriggeredByNextVisit)
          return rule.Stations.Contains(train.NextStationVisit()?.Station);
        if (rule.TriggeredByRemainingVisits)
          return rule.Stations.Any<Station>(station => train.NextStationVisits.Any<StationVisit>(visit => visit.Station == station));
        // The two flag setters always store opposite values, so one of the checks above applies to
        // every rule set through them.
        throw new ArgumentException("Sensor " + this.Name + " is not triggered by next visit nor any of the remaining visit! ");
      }).Concat<ShuntingSensor.ShuntingRule>(this.ShuntingRules.Where<ShuntingSensor.ShuntingRule>(rule => rule.Stations.Count == 0)).Where<ShuntingSensor.ShuntingRule>(rule => object.ReferenceEquals(rule.TowardsPoint, train.HeadsTowards)).Where<ShuntingSensor.ShuntingRule>(rule =>
      {
        // Composition looks only at the first and last vehicles: e.g. control posts at both ends
        // match LocoBoth and Any but not LocoFront or LocoBack, and a train with no control post
        // at either end matches only Any.
        switch (rule.Composition)
        {
          case ShuntingSensor.ShuntingRule.ShuntingRuleComposition.Any:
            return true;
          case ShuntingSensor.ShuntingRule.ShuntingRuleComposition.LocoFront:
            return train.Vehicles.First<Vehicle>().HasControlPost && !train.Vehicles.Last<Vehicle>().HasControlPost;
          case ShuntingSensor.ShuntingRule.ShuntingRuleComposition.LocoBack:
            return !train.Vehicles.First<Vehicle>().HasControlPost && train.Vehicles.Last<Vehicle>().HasControlPost;
          case ShuntingSensor.ShuntingRule.ShuntingRuleComposition.LocoBoth:
            return train.Vehicles.First<Vehicle>().HasControlPost && train.Vehicles.Last<Vehicle>().HasControlPost;
          default:
            throw new NotImplementedException(string.Format("Unknown composition {0}", rule.Composition));
        }
      }).FirstOrDefault<ShuntingSensor.ShuntingRule>();
    }

    public override void ClearConfiguration() => this.ShuntingRules.Clear();

    protected override void UpdateConfiguration()
    {
    }

    public override bool IsConfigurationValid()
    {
      // An empty rule list makes the configuration invalid.
      return this.ShuntingRules.Any<ShuntingSensor.ShuntingRule>() && this.ShuntingRules.All<ShuntingSensor.ShuntingRule>(rule => rule.IsValid);
    }

    public override void PasteConfig(ISavedNodeState savedState)
    {
      // Cleared first, because Load appends rules rather than replacing them.
      this.ShuntingRules.Clear();
      (savedState as SavedShuntingSensorState)?.Load(this, Ctx.Deps.NodeRepository);
      Connection stateHolderConnection = (savedState.StateHolder as ShuntingSensor)?.Connection;
      foreach (ShuntingSensor.ShuntingRule shuntingRule in this.ShuntingRules)
      {
        // Fresh Uuids keep the pasted rules distinct from the source sensor's rules, whose Uuids
        // they would otherwise repeat.
        shuntingRule.NewUuid();
        // Rewrites the queue's commands from the source sensor's connection to this sensor's
        // connection.
        shuntingRule.ShuntingQueue.FixFor(stateHolderConnection, this.BelongsTo.Connection);
      }
      this.CheckConfiguration();
      this.OnConfigurationPasted();
    }

    public override bool IsConfigTransferable(ISavedNodeState savedState)
    {
      return savedState is SavedShuntingSensorState;
    }

    public override IEnumerable<IConfigTransferable> NeighboursForConfigPaste()
    {
      // Null when the sensor is not in a station; otherwise yields the config-transferable
      // accessories on every platform track of that station, which can include this sensor.
      return this.Station?.Tracks.Values.SelectMany<Track, IConfigTransferable>(track => track.Platform.BelongsTo.TrackAccessories.OfType<IConfigTransferable>());
    }

    /// <summary>
    /// A rule stores its target point, trigger mode, composition, station filter and template
    /// command queue; its Uuid identifies it in saves and in UI position keys.
    /// </summary>
    public class ShuntingRule : IShuntingRule
    {
      public string Uuid;
      private bool triggeredByRemainingVisits;
      private bool triggeredByNextVisit = true;

      public Point TowardsPoint { get; set; }

      public ShuntingSensor.ShuntingRule.ShuntingRuleComposition Composition { get; set; }

      public List<Station> Stations { get; } = new ();

      public ShuntingQueue ShuntingQueue { get; } = new ();

      public bool IsValid
      {
        get
        {
          // An empty queue counts as valid; otherwise the queue is simulated from the target point
          // taken as a Semaphore, and any step with an error makes the rule invalid.
          return this.ShuntingQueue.Queue.Count <= 0 || this.ShuntingQueue.Simulate(this.TowardsPoint as Semaphore).All<ShuntingQueue.SimulationStep>(step => !step.errorOccured);
        }
      }

      public bool IsPointValid => this.TowardsPoint is Semaphore;

      /// <summary>
      /// The two trigger modes are exclusive: setting either one stores its negation in the other,
      /// and a new rule starts with next-visit triggering.
      /// </summary>
      public bool TriggeredByNextVisit
      {
        get => this.triggeredByNextVisit;
        set
        {
          this.triggeredByNextVisit = value;
          this.triggeredByRemainingVisits = !value;
        }
      }

      public bool TriggeredByRemainingVisits
      {
        get => this.triggeredByRemainingVisits;
        set
        {
          this.triggeredByRemainingVisits = value;
          this.triggeredByNextVisit = !value;
        }
      }

      public ShuntingRule(string uuid = null)
      {
        // A given uuid is kept, as when loading a save; otherwise a new GUID is generated.
        this.Uuid = uuid ?? Guid.NewGuid().ToString();
      }

      public ShuntingRule(Point towardsPoint, string uuid = null)
        : this(uuid)
      {
        this.TowardsPoint = towardsPoint;
      }

      public void NewUuid() => this.Uuid = Guid.NewGuid().ToString();

      public enum ShuntingRuleComposition
      {
        Any,
        LocoFront,
        LocoBack,
        LocoBoth,
      }
    }
  }

  [Serializable]
  public class SavedShuntingSensorState : SavedNodeState
  {
    /// <summary>
    /// One saved entry per rule, in list order, which Load restores.
    /// </summary>
    private List<SavedShuntingSensorState.SavedShuntingRule> rules;

    protected SavedShuntingSensorState()
    {
    }

    public SavedShuntingSensorState(Game.Building.ShuntingSensor.ShuntingSensor shuntingSensor)
      : base(shuntingSensor)
    {
      this.rules = shuntingSensor.ShuntingRules.Select<ShuntingSensor.ShuntingRule, SavedShuntingSensorState.SavedShuntingRule>(rule => new SavedShuntingSensorState.SavedShuntingRule(rule)).ToList<SavedShuntingSensorState.SavedShuntingRule>();
    }

    public override void Load(Node toNode, INodeRepository nodeRepository)
    {
      base.Load(toNode, nodeRepository);
      // Other node types are ignored after the base state has been loaded.
      if (!(toNode is Game.Building.ShuntingSensor.ShuntingSensor shuntingSensor))
        return;
      this.rules.Select<SavedShuntingSensorState.SavedShuntingRule, ShuntingSensor.ShuntingRule>(rule => rule.Load()).ForEach<ShuntingSensor.ShuntingRule>(rule => shuntingSensor.ShuntingRules.Add(rule));
    }

    [Serializable]
    private class SavedShuntingRule
    {
      private SavedNodeNameReference resultLocoHeading;
      private readonly List<SavedStationReference> stations;
      private readonly List<IShuntingCommand.SavedShuntingCommand> shuntingCommands;
      private readonly ShuntingSensor.ShuntingRule.ShuntingRuleComposition composition;
      private readonly string uuid;
      private readonly bool triggeredByNextVisit = true;
      private readonly bool triggeredByRemainingVisits;

      protected SavedShuntingRule()
      {
      }

      public SavedShuntingRule(ShuntingSensor.ShuntingRule shuntingRule)
      {
        this.resultLocoHeading = new SavedNodeNameReference(shuntingRule.TowardsPoint);
        this.stations = shuntingRule.Stations.Select<Station, SavedStationReference>(station => new SavedStationReference(station)).ToList<SavedStationReference>();
        this.shuntingCommands = shuntingRule.ShuntingQueue.Queue.Select<IShuntingCommand, IShuntingCommand.SavedShuntingCommand>(shuntingCommand => shuntingCommand.GetSavedShuntingCommand()).ToList<IShuntingCommand.SavedShuntingCommand>();
        this.uuid = shuntingRule.Uuid;
        this.composition = shuntingRule.Composition;
        this.triggeredByNextVisit = shuntingRule.TriggeredByNextVisit;
        this.triggeredByRemainingVisits = shuntingRule.TriggeredByRemainingVisits;
      }

      public Game.Building.ShuntingSensor.ShuntingSensor.ShuntingRule Load()
      {
        // The remaining-visits setter runs last and so decides the final mode; because saved flags
        // were stored as opposites, this reproduces the original mode.
        ShuntingSensor.ShuntingRule shuntingRule = new ShuntingSensor.ShuntingRule(this.resultLocoHeading.GetNode() as Point, this.uuid)
        {
          Composition = this.composition,
          TriggeredByNextVisit = this.triggeredByNextVisit,
          TriggeredByRemainingVisits = this.triggeredByRemainingVisits
        };
        this.stations.Select<SavedStationReference, Station>(savedStationReference => savedStationReference.Load()).ForEach<Station>(station => shuntingRule.Stations.Add(station));
        // Commands whose saved form loads as null are dropped rather than queued.
        this.shuntingCommands.Select<IShuntingCommand.SavedShuntingCommand, IShuntingCommand>(savedShuntingCommand => savedShuntingCommand.Load()).Where<IShuntingCommand>(new Func<IShuntingCommand, bool>(ObjectUtils.NotNull)).ForEach<IShuntingCommand>(command => shuntingRule.ShuntingQueue.Queue.Enqueue(command));
        return shuntingRule;
      }
    }
  }

  /// <summary>
  /// Sensors can be placed both on station platforms and on open track.
  /// </summary>
  public class ShuntingSensorBuilder : TrackAccessoryBuilder<Game.Building.ShuntingSensor.ShuntingSensor, BoardShuntingSensor, ShuntingSensorItem>
  {
    protected override bool BuildableInStation => true;

    protected override bool BuildableOutsideStation => true;

    protected override TrackAccessory.AccessoryType AccessoryType
    {
      get => TrackAccessory.AccessoryType.ShuntingSensor;
    }
  }

  public class ShuntingSensorBulldozer : SensorBulldozer<BoardShuntingSensor, ShuntingSensorItem>
  {
  }

  /// <summary>
  /// The item can be built only after the ShuntingSensor research.
  /// </summary>
  public class ShuntingSensorItem : SingleResearchBuildingItem<ShuntingSensorBuilder>
  {
    public override string Id => "shuntingSensor";

    protected override string LsKey => "buttons_build_shunting_sensor_title";

    protected override string LsDescriptionTitleKey
    {
      get => "buttons_build_shunting_sensor_description_title";
    }

    protected override string LsDescriptionTextKey
    {
      get => "buttons_build_shunting_sensor_description_text";
    }

    public override BuildingCategory Category => BuildingCategory.Sensors;

    public override string FontIcon => "\ue04c";

    public override string ContextVideo => "Sprites/upgrades/shunting-sensor.webm";

    public override string ContextImage => null;

    public override int? BuyPrice => new int?(10000);

    public override int? Upkeep => new int?(2000);

    public override bool IsConstructionMenuItem => true;

    public override bool IsAvailableInGame => true;

    public override bool IsInventoryItem => true;

    public override int? ExclusionGroup => new int?(-1);

    public ShuntingSensorItem()
      : base(ResearchController.Research.ShuntingSensor)
    {
    }

    public override void OnRegistration()
    {
      // Links the sensor node type to this item's prefab address in the node repository.
      Ctx.Deps.NodeRepository.RegisterPrefab(typeof (Game.Building.ShuntingSensor.ShuntingSensor), this.PrefabAddress);
    }

    public override bool CanBuild(IModelObject modelObject)
    {
      // Only shunting sensor model objects can be built from this item.
      return modelObject is Game.Building.ShuntingSensor.ShuntingSensor;
    }

    protected override string PrefabAddress
    {
      get
      {
        return "Assets/Prefabs/Building/ShuntingSensor/Shunting Sensor.prefab";
      }
    }
  }
}
