/*
 * Configures the dispatcher office panel: it shows red contract icons and uses the dispatcher
 * configuration prefab.
 */
using Game.Building.Office.FocusView;
using Game.Context;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Building.DispatcherOffice.FocusView
{
    public class DispatcherOfficeConfigurationPlaceable: ContractOfficeConfigurationPlaceable
    {
        /// <summary>
        /// The Red type makes the base class create the icons placeable with its red flag set and
        /// its green flag cleared.
        /// </summary>
        protected override ResearchController.ResearchType ContractsFor => ResearchController.ResearchType.Red;
        /// <summary>
        /// This is true, so the panel shows contract icons whenever a station is assigned.
        /// </summary>
        protected override bool RequiresContractIconsPlaceable => true;

        public DispatcherOfficeConfigurationPlaceable(DispatcherOffice dispatcherOffice) : base(dispatcherOffice, "Assets/Prefabs/Building/DispatcherOffice/Dispatcher Office Configuration View.prefab") { }
    }
}
