/*
 * Survey office model: an office at a grid point, optionally tied to a station, holding four
 * transport demand slots, with a serializable snapshot that rebuilds it from grid point and
 * station.
 */
using System;
using System.Collections.Generic;
using Game.Building.Office;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using Game.TransportDemand;
using UnityEngine;

namespace Game.Building.SurveyOffice
{
    public class SurveyOffice : Office.Office
    {
        /// <summary>
        /// Starts with four null entries, so indices 0 to 3 exist before any demand is generated.
        /// </summary>
        public List<TransportDemand.TransportDemand> TransportDemands { get; } = new(new TransportDemand.TransportDemand[4]);

        public SurveyOffice(Vector2 gridPoint, Station station = null) : base(gridPoint, station)
        {
        }

        [Serializable]
        public new class SavedSurveyOffice: Office.Office.SavedOffice
        {
            private SavedSurveyOffice()
            {
            }

            public SavedSurveyOffice(SurveyOffice surveyOffice) : base(surveyOffice)
            {
            }

            public new SurveyOffice Load()
            {
                Station station = stationReference?.Load();
                return new SurveyOffice(gridPoint, station);
            }
        }
    }
}
