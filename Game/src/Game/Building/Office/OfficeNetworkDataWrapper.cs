/*
 * A serializable save record that holds one saved office and rebuilds it as a model object. Create
 * dispatches on the concrete saved type and calls that type's own Load for the four office kinds
 * handled. Any other type, including a null savedOffice, yields null. The parameterless
 * constructor leaves savedOffice at its default.
 */
#nullable enable

using System;
using Game.Railroad;
using static Game.Building.Office.Office;

namespace Game.Building.Office {
    /// <summary>
    /// Wraps a <c>SavedOffice</c> so it can be recreated as a model object.
    /// </summary>
    [Serializable]
    public class OfficeNetworkDataWrapper : ISavedModelObjectData {
        private readonly SavedOffice savedOffice;

        private OfficeNetworkDataWrapper() { }

        public OfficeNetworkDataWrapper(SavedOffice savedOffice) {
            this.savedOffice = savedOffice;
        }

        public IModelObject Create() => this.savedOffice switch {
            DispatcherOffice.DispatcherOffice.SavedDispatcherOffice saved => saved.Load(),
            ConductorOffice.ConductorOffice.SavedConductorOffice saved => saved.Load(),
            SurveyOffice.SurveyOffice.SavedSurveyOffice saved => saved.Load(),
            SchedulerOffice.SchedulerOffice.SavedSchedulerOffice saved => saved.Load(),
            _ => null
        };
    }
}
