/*
 * Placeable for the survey office. Its constructor creates the nested transport demands placeable,
 * and the first call to PlaceObject places it and records it among the nested placeables. Saving
 * captures the office and placing position; loading rebuilds the office and a fresh placeable,
 * whose demands are later refilled by the transport demands saved state.
 */
using System.Linq;
using Game.Building.Office;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.SurveyOffice
{
    public class SurveyOfficePlaceable : OfficePlaceable<Building.SurveyOffice.SurveyOffice>
    {
        public TransportDemandsPlaceable TransportDemandsPlaceable { get; }

        public override string Name => "Survey Office";

        public SurveyOfficePlaceable(string uuid, Building.SurveyOffice.SurveyOffice modelObject) : base(uuid, modelObject, "Assets/Prefabs/Building/SurveyOffice/Survey Office Prefab.prefab")
        {
            TransportDemandsPlaceable = new TransportDemandsPlaceable(null, this);
        }

        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);

            // A second PlaceObject call returns here, so the demands view is placed and added only
            // once.
            if (NestedPlaceables.OfType<TransportDemandsPlaceable>().Any())
            {
                return;
            }
            
            Ctx.Deps.PlaceableController.PlaceCoroutine(TransportDemandsPlaceable);
            NestedPlaceables.Add(TransportDemandsPlaceable);
        }
        
        public override void ConfigureAction()
        {
          // no configuration
        }

        public override bool IsConfigurationValid => true;

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedSurveyOfficePlaceable(this);
        }

        [System.Serializable]
        public new class SavedSurveyOfficePlaceable : SavedAddressablePlaceable
        {
            private readonly SurveyOffice.SavedSurveyOffice surveyOffice;
            
            private SavedSurveyOfficePlaceable()
            {
            }

            public SavedSurveyOfficePlaceable(SurveyOfficePlaceable surveyOfficePlaceable) : base(surveyOfficePlaceable)
            {
                surveyOffice = new SurveyOffice.SavedSurveyOffice(surveyOfficePlaceable.Office);
                // Position is taken from PlacingPosition rather than the current position.
                Position = surveyOfficePlaceable.PlacingPosition;
            }
            
            public override IPlaceable Load()
            {
                base.Load();

                Building.SurveyOffice.SurveyOffice surveyOfficeLoaded = surveyOffice.Load();

                if (surveyOfficeLoaded == null)
                {
                    return null;
                }

                // The new placeable gets the saved uuid; its office's demand slots start empty
                // again until the saved transport demands are loaded.
                return new SurveyOfficePlaceable(uuid, surveyOfficeLoaded);
            }
        }
    }
}
