/*
 * Sets up the placeable for a scheduler office: configuring it opens the scheduler office
 * configuration view, and it supplies the slot-based offered contracts placeable that holds
 * player-made contracts. Saving wraps the office model's own saved state together with the placing
 * position. Loading restores the base fields first, then the office, and only builds a new
 * placeable from the restored uuid and office if that office loaded.
 */
namespace Game.Building.SchedulerOffice;

using System;
using Building.Placeable;
using Contract;
using FocusView;
using JetBrains.Annotations;
using Office;
using Placeables;
using Placeables.Items;
using Railroad;
using Schedule;
using UnityEngine;

public class SchedulerOfficePlaceable
    : ContractOfficePlaceable<SchedulerOffice>, IOfficePlaceable {
    public override string Name => "Scheduler Office";

    /// <summary>
    /// An office placed away from any station cannot be configured validly.
    /// </summary>
    public override bool IsConfigurationValid =>
        Office.Station != null;

    public SchedulerOfficePlaceable(string uuid, SchedulerOffice modelObject) : base(uuid,
        modelObject, "Assets/Prefabs/Building/SchedulerOffice/Scheduler Office Prefab.prefab") {
    }

    public override void ConfigureAction() {
        //Interaction is blocked if the office is not researched yet
        if (Context.Ctx.Deps.CurrentMode == Context.GameMode.Play && !Office.Interactable)
            return;
        // Outside Play mode this is reached even before research, so editors can always configure
        // the office.
        Context.Ctx.Deps.FocusViewController.ShowView(
            new SchedulerOfficeConfigurationFocusView(),
            Office);
    }

    protected override OfferedContractsPlaceable
        CreateOfferedContractsPlaceable() {
        // The offered contracts placeable is created without a uuid of its own and refers back to
        // this placeable.
        return new SchedulerOfficeOfferedContractsPlaceable(null, this);
    }

    public override SavedPlaceableState GetSavedState() {
        return new SavedSchedulerOfficePlaceable(this);
    }

    [Serializable]
    public class SavedSchedulerOfficePlaceable : SavedAddressablePlaceable {
        private SchedulerOffice.SavedSchedulerOffice schedulerOffice;
        private SavedSchedulerOfficePlaceable() { }

        public SavedSchedulerOfficePlaceable(
            SchedulerOfficePlaceable schedulerOfficePlaceable) : base(
            schedulerOfficePlaceable) {
            schedulerOffice =
                new SchedulerOffice.SavedSchedulerOffice(schedulerOfficePlaceable.Office);
            Position = schedulerOfficePlaceable.PlacingPosition;
        }

        /// <summary>
        /// Base loading runs first so fields such as uuid are restored before the placeable is
        /// built.
        /// </summary>
        public override IPlaceable Load() {
            base.Load();
            SchedulerOffice loadedModelObject = schedulerOffice.Load();
            // If the office cannot be restored, the load yields null instead of a placeable with
            // no model.
            return loadedModelObject == null
                ? null
                : new SchedulerOfficePlaceable(uuid, loadedModelObject);
        }
    }
}
