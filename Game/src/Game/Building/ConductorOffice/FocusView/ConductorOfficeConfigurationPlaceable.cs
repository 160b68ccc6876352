/*
 * Configuration placeable for conductor offices: offers contracts of the Green research type,
 * requires the contract icons placeable and loads the conductor office configuration view prefab.
 */
using Game.Building.Office.FocusView;

namespace Game.Building.ConductorOffice.FocusView
{
    public class ConductorOfficeConfigurationPlaceable : ContractOfficeConfigurationPlaceable
    {
        protected override ResearchController.ResearchType ContractsFor => ResearchController.ResearchType.Green;
        protected override bool RequiresContractIconsPlaceable => true;

        public ConductorOfficeConfigurationPlaceable(global::Game.Building.ConductorOffice.ConductorOffice conductorOffice) : base(conductorOffice, "Assets/Prefabs/Building/ConductorOffice/Conductor Office Configuration View.prefab")
        {
        }
    }
}
