/*
 * Generic builder for accessories placed on a single track point, such as sensors. Topology checks
 * run in order. The node must be active, the container must not already hold this accessory type,
 * and no accessory there may share the item's exclusion group. The platform or non-platform rule
 * set by the subclass comes last. Allocation never blocks. Building on a track or in an autoblock
 * gets or creates the container at the current grid point. It then creates the accessory there,
 * starts it listening for changes and raises TrackAccessoryBuilt. The expanded node is a detached
 * accessory container when one is selected, otherwise the first node that can hold accessories.
 * Each build buys one item and refunds nothing.
 */
namespace Game.Building.Sensor;

using System;
using System.Collections.Generic;
using System.Linq;
using Board;
using Context;
using Railroad;
using UnityEngine;
using Utils;

public abstract class TrackAccessoryBuilder<TTrackAccessory, TBoardTrackAccessory,
    TBuildingItem>
    : PointBuilder<TTrackAccessory, TBoardTrackAccessory, TBuildingItem>
    where TTrackAccessory : TrackAccessory where TBoardTrackAccessory : BoardTrackAccessory
    where TBuildingItem : IBuildingItem {
    protected abstract bool BuildableInStation { get; }

    protected abstract bool BuildableOutsideStation { get; }

    protected abstract TrackAccessory.AccessoryType AccessoryType { get; }

    /// <summary>
    /// The point must touch exactly one track and at most one track end.
    /// </summary>
    protected override int MinTracks => 1;

    protected override int MaxTracks => 1;

    protected override int MinTrackEnds => 0;

    protected override int MaxTrackEnds => 1;

    protected override Predicate<IList<Track>> NecessaryTrackLayoutCondition => null;

    /// <summary>
    /// A node also qualifies if it is a holder that accepts an accessory at GridPoint, or if it is
    /// itself a track accessory.
    /// </summary>
    protected override Predicate<Railroad.Node> AlternativeSufficientCondition =>
        node => (node switch{
                     INodeAccessoryHolder holder =>
                         holder.CanAccessoryBeBuild(GridPoint),
                     TrackAccessory => true,
                     _ => false
                 });

    private CachedLocalizedString LsAlreadyBuilt => Deps.LocalizationController.LsAlreadyBuilt;

    protected CachedLocalizedString LsPlatformRequired =>
        Deps.LocalizationController.LsPlatformRequired;

    /// <summary>
    /// A holder may return null when no container exists at GridPoint yet, and the checks below
    /// allow for that. Node types other than a holder or a container throw.
    /// </summary>
    protected TrackAccessoryContainer ExpandedContainer => ExpandedNode switch{
        INodeAccessoryHolder holder => holder.GetTrackAccessoryContainer(GridPoint),
        TrackAccessoryContainer container => container,
        _ => throw new ArgumentOutOfRangeException(ExpandedNode.GetType().ToString())
    };

    protected override void EvaluatePointTopology(out bool canBuild,
        out CachedLocalizedString buildingMessage) {
        canBuild = false;
        buildingMessage = null;
        // Inactive nodes are refused before any container lookup.
        if (!ExpandedNode.Active) {
            buildingMessage = LsInactive;
            return;
        }

        TrackAccessoryContainer container = ExpandedContainer;
        // Only one accessory of each type per container.
        if (container != null &&
            container.GetTrackAccessoryOfType<TTrackAccessory>() != null) {
            buildingMessage = LsAlreadyBuilt;
            return;
        }

        // Items with a null group skip this check. Example: a departure sensor (group 1) is
        // refused on a container holding a routing sensor (group 1), but not on one holding an
        // arrival sensor (group -1).
        if (container != null && GetBuildingItem().ExclusionGroup != null &&
            container.TrackAccessories.Any(t =>(GetBuildingItem()
                .ExclusionGroup ==
                Context.Ctx.Deps.BuildingItemRepository.GetItem(t).ExclusionGroup))) {
            buildingMessage = LsPointImpossible;
            return;
        }

        // Platform status is taken from IsAssignedAsPlatform on the expanded node.
        if (ExpandedNode is IPlatformConnection {
                IsAssignedAsPlatform: true
            }) {
            if (!BuildableInStation) {
                buildingMessage = LsPointImpossible;
                return;
            }
        } else {
            if (!BuildableOutsideStation) {
                buildingMessage = LsPlatformRequired;
                return;
            }
        }

        canBuild = true;
    }

    protected override void EvaluateAllocationState(out bool canBuild,
        out CachedLocalizedString buildingMessage) {
        canBuild = true;
        buildingMessage = null;
    }

    protected override TTrackAccessory BuildOnTrack(Track track) {
        UnityEngine.Debug.Log(string.Format("Placing track accessory container on track: {0}",
            CurrentGridPoint));
        return BuildContainer();
    }

    protected override TTrackAccessory BuildInAutoBlock(AutoBlock autoBlock) {
        UnityEngine.Debug.Log(string.Format("Placing {0} into autoblock: {1}", typeof(
          TTrackAccessory), CurrentGridPoint));
        return BuildContainer();
    }

    protected override TTrackAccessory BuildInTrackAccessoryContainer(
        TrackAccessoryContainer container) {
        // The cast relies on GameBoard creating the type that matches AccessoryType.
        var accessory = (TTrackAccessory)GameBoard.CreateTrackAccessory(container,
            AccessoryType);
        accessory.ListenToChanges(null);
        Deps.EventManager.TriggerEvent(Deps.EventManager.TrackAccessoryBuilt, accessory);
        return accessory;
    }

    /// <summary>
    /// Gets or creates the container at CurrentGridPoint on the expanded holder node, then builds
    /// into it.
    /// </summary>
    private TTrackAccessory BuildContainer() {
        TrackAccessoryContainer container =
            ((INodeAccessoryHolder)ExpandedNode).GetOrCreateTrackAccessoryContainer(
                CurrentGridPoint);
        return BuildInTrackAccessoryContainer(container);
    }

    protected override Railroad.Node GetExpandedNode() {
        List<BoardNode> boardNodes = GetBoardNodes().ToList();
        TrackAccessory selectedTrackAccessory =
            boardNodes.OfType<BoardTrackAccessory>().FirstOrDefault()?.TrackAccessory;
        // A selected accessory whose container has no connection makes that container the target.
        if (selectedTrackAccessory is {
                BelongsTo: {
                    Connection: null
                }
            }) {
            return selectedTrackAccessory.BelongsTo;
        }

        // Otherwise the first board node that can hold accessories is used, or null when there is
        // none.
        return boardNodes.Select(boardNode =>boardNode.Node)
            .Where(node =>node is INodeAccessoryHolder)
            .FirstOrDefault();
    }

    /// <summary>
    /// No direct cost is charged. Instead one unit of the building item is bought, and nothing is
    /// refunded.
    /// </summary>
    public override int? AmountToPay => null;

    public override Tuple<IBuildingItem, int> ItemsToBuy =>
        new(GetBuildingItem(), 1);

    public override Tuple<IBuildingItem, int> ItemsToRefund => null;
}
