/*
 * Wraps a conductor office as a placeable on top of the contract office base. The configure action
 * opens the conductor office configuration focus view on the office. Offered contracts use the
 * conductor-specific placeable. Saving goes through the nested serializable class, which stores
 * the office's own saved state plus the placing position, and loading rebuilds the placeable with
 * the saved uuid.
 */
using System;
using Game.Building.ConductorOffice.FocusView;
using Game.Building.Office;
using Game.Context;
using Game.Placeables.Items;
using Game.Placeables;
using UnityEngine;
using Utils;

namespace Game.Building.ConductorOffice
{
    public class ConductorOfficePlaceable : ContractOfficePlaceable<global::Game.Building.ConductorOffice.ConductorOffice>
    {
        public override string Name => "Conductor Office";

        public ConductorOfficePlaceable(string uuid, global::Game.Building.ConductorOffice.ConductorOffice modelObject)
            : base(uuid, modelObject, "Assets/Prefabs/Building/ConductorOffice/Conductor Office Prefab.prefab")
        {
        }

        public override void ConfigureAction()
        {
            Ctx.Deps.FocusViewController.ShowView(new ConductorOfficeConfigurationFocusView(), Office);
        }

        protected override OfferedContractsPlaceable CreateOfferedContractsPlaceable()
        {
            // Passes null as the first argument and this placeable as the owner.
            return new ConductorOfficeOfferedContractsPlaceable(null, this);
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedConductorOfficePlaceable(this);
        }

        [Serializable]
        public class SavedConductorOfficePlaceable : SavedAddressablePlaceable
        {
            private global::Game.Building.ConductorOffice.ConductorOffice.SavedConductorOffice conductorOffice;

            private SavedConductorOfficePlaceable()
            {
            }

            public SavedConductorOfficePlaceable(ConductorOfficePlaceable conductorOfficePlaceable) : base(
                conductorOfficePlaceable)
            {
                conductorOffice = new global::Game.Building.ConductorOffice.ConductorOffice.SavedConductorOffice(conductorOfficePlaceable.Office);
                // The saved position is the placing position.
                Position = conductorOfficePlaceable.PlacingPosition;
            }

            public override Game.Placeables.IPlaceable Load()
            {
                // Base state is loaded first; if the office fails to load, null is returned
                // instead of a placeable without an office.
                base.Load();
                var loadedOffice = conductorOffice.Load();
                if (loadedOffice == null)
                {
                    return null;
                }

                return new ConductorOfficePlaceable(uuid, loadedOffice);
            }
        }
    }
}
