/*
 * Declares the build tool, the bulldozer and the building-menu item for the scheduler office. The
 * builder creates an office model at the current grid point. When it makes the placeable, it
 * assigns the nearest station found by the base builder. The bulldozer uses the generic placeable
 * bulldozer unchanged. The item sets how the office appears in the construction menu and
 * inventory. It is unlocked by either of two custom-contract researches, costs 10000, has no
 * upkeep, and loads its prefab from an addressable path.
 */
namespace Game.Building.SchedulerOffice;

using System.Collections.Generic;
using Office;
using Placeables.Items;
using Railroad;
using UnityEngine;
using Utils;

public class SchedulerOfficeBuilder
    : OfficeBuilder<SchedulerOffice, BoardSchedulerOffice, SchedulerOfficeItem> {
    /// <summary>
    /// The station is left unset here and assigned later, in CreatePlaceable.
    /// </summary>
    protected override SchedulerOffice CreateModelObject() {
        return new SchedulerOffice(GridPoint);
    }

    protected override BuildablePlaceable<SchedulerOffice> CreatePlaceable(
        SchedulerOffice schedulerrOffice) {
        // The station is assigned before the placeable is created, so the placeable gets a model
        // that already has its station.
        schedulerrOffice.SetAssignedStation(nearestStation);
        return new SchedulerOfficePlaceable(uuid: null, schedulerrOffice);
    }
}


/// <summary>
/// No scheduler-specific bulldozing rules; the generic type arguments tie removal to this office,
/// its board object, placeable and item.
/// </summary>
public class SchedulerOfficeBulldozer
    : Placeable.PlaceableBulldozer<SchedulerOffice, BoardSchedulerOffice,
        SchedulerOfficePlaceable, SchedulerOfficeItem> { }


public class SchedulerOfficeItem : AddressableLoadingBuildingItem {
    /// <summary>
    /// Either research counts, matching UnlockedBy and SchedulerOffice.Interactable.
    /// </summary>
    public override bool IsResearched =>
        Context.Ctx.Deps.ResearchController.HasResearched(
            ResearchController.Research.CustomContracts) ||
        Context.Ctx.Deps.ResearchController.HasResearched(
            ResearchController.Research.CustomContractsAlt);

    public override List<ResearchController.Research> UnlockedBy =>
        new(){
            ResearchController.Research.CustomContracts,
            ResearchController.Research.CustomContractsAlt,
        };

    public override string Id => "schedulerOffice";

    protected override string LsKey => "buttons_build_scheduler_office_title";

    protected override string LsDescriptionTitleKey =>
        "building_item_scheduler_office_description_title";

    protected override string LsDescriptionTextKey =>
        "building_item_scheduler_office_description_text";

    public override BuildingCategory Category => BuildingCategory.Buildings;

    public override string FontIcon => "\uE055";

    public override string ContextVideo => "Sprites/upgrades/custom-contracts.webm";

    public override string ContextImage => null;

    public override int? BuyPrice => 10000;

    public override int? Upkeep => 0;

    public override bool IsConstructionMenuItem => true;

    public override bool IsAvailableInGame => true;

    public override bool IsInventoryItem => true;

    protected override string PrefabAddress =>
        "Assets/Prefabs/Building/SchedulerOffice/Scheduler Office Prefab.prefab";

    /// <summary>
    /// The test uses is, so any SchedulerOffice subclass also qualifies.
    /// </summary>
    public override bool CanBuild(IModelObject modelObject) {
        return modelObject is SchedulerOffice;
    }
}
