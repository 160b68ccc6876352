/*
 * The placed dispatcher office: it opens the office's configuration view and creates the
 * offered-contracts placeable. SavedDispatcherOfficePlaceable stores the office model and
 * position, and on load rebuilds the office first, then a placeable with the saved uuid.
 */
using Game.Building.DispatcherOffice.FocusView;
using Game.Building.Office;
using Game.Context;
using Game.Contract;
using Game.Placeables;
using Game.Placeables.Items;
using JetBrains.Annotations;
using UnityEngine;
using static Game.Placeables.Items.AddressablePlaceable;

namespace Game.Building.DispatcherOffice
{
    public class DispatcherOfficePlaceable: ContractOfficePlaceable<DispatcherOffice>
    {
        public override string Name => "Dispatcher Office";

        /// <summary>
        /// The prefab address here must stay the same as the one DispatcherOfficeItem uses.
        /// </summary>
        public DispatcherOfficePlaceable(string uuid, DispatcherOffice modelObject): base(uuid, modelObject, "Assets/Prefabs/Building/DispatcherOffice/Dispatcher Office Prefab.prefab") { }

        /// <summary>
        /// The focus view receives the office model, not this placeable, so all configuration
        /// changes go straight to the model.
        /// </summary>
        public override void ConfigureAction() =>
            Ctx.Deps.FocusViewController.ShowView(new DispatcherOfficeConfigurationFocusView(), Office);

        /// <summary>
        /// The null uuid lets the offered-contracts placeable get its identity elsewhere rather
        /// than from this placeable.
        /// </summary>
        protected override OfferedContractsPlaceable CreateOfferedContractsPlaceable() =>
            new DispatcherOfficeOfferedContractsPlaceable(null, this);

        public override SavedPlaceableState GetSavedState() => new SavedDispatcherOfficePlaceable(this);

        [System.Serializable]
        public class SavedDispatcherOfficePlaceable : SavedAddressablePlaceable
        {
            /// <summary>
            /// The office is saved as its own nested record, so its grid point and station
            /// reference load separately from the placeable state.
            /// </summary>
            private DispatcherOffice.SavedDispatcherOffice dispatcherOffice;

            private SavedDispatcherOfficePlaceable() { }

            public SavedDispatcherOfficePlaceable(DispatcherOfficePlaceable dispatcherOfficePlaceable) : base(dispatcherOfficePlaceable)
            {
                dispatcherOffice = new DispatcherOffice.SavedDispatcherOffice(dispatcherOfficePlaceable.Office);
                // The saved position is the scaled placing position derived from the office's grid
                // point.
                Position = dispatcherOfficePlaceable.PlacingPosition;
            }
            
            public override IPlaceable Load()
            {
                // The base load runs first, before the office model is rebuilt.
                base.Load();
                
                var office = dispatcherOffice.Load();
                if (office == null) return null;
                
                // Reusing the saved uuid keeps the placeable's identity the same across a save and
                // reload.
                return new DispatcherOfficePlaceable(uuid, office);
            }
        }
    }
}
