/*
 * Builds the coach yard configuration panel from a CoachYardConfigurationPlaceable. After the base
 * setup, the yard goes to the shared node panel. Each dispatching item and each automation item is
 * then given its train type and the yard. Urban and regional items are always set up. Commuter and
 * IC items are set up only when CoachYard.OldUse() returns true and are hidden otherwise.
 */
using Game.Hud.Detail.NodePanel;
using Game.Contract;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables.Configuration
{
    public class CoachYardConfigurationView : MovableBoardPlaceable
    {
        [SerializeField] private NodeConfigurationView nodeConfigurationView;
        
        [Header("Dispatching UI")]
        [SerializeField] private CoachYardItem CommuterTrains;
        [SerializeField] private CoachYardItem UrbanTrains;
        [SerializeField] private CoachYardItem ICTrains;
        [SerializeField] private CoachYardItem RegTrains;

        [Header("Automation Config UI")]
        [SerializeField] private CoachYardAutomationItem CommuterAutomation;
        [SerializeField] private CoachYardAutomationItem UrbanAutomation;
        [SerializeField] private CoachYardAutomationItem ICTrainsAutomation;
        [SerializeField] private CoachYardAutomationItem RegTrainsAutomation;
        

        private CoachYardConfigurationPlaceable placeable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws InvalidCastException if a placeable of another type is passed.
            this.placeable = (CoachYardConfigurationPlaceable)placeable;

            nodeConfigurationView.SetNode(this.placeable.CoachYard);

            UrbanTrains.Init(TrainType.URBAN);
            RegTrains.Init(TrainType.REG);
            UrbanAutomation.Init(TrainType.URBAN);
            RegTrainsAutomation.Init(TrainType.REG);


            UrbanTrains.SetCoachYard(this.placeable.CoachYard);
            UrbanAutomation.SetCoachYard(this.placeable.CoachYard);
            RegTrains.SetCoachYard(this.placeable.CoachYard);
            RegTrainsAutomation.SetCoachYard(this.placeable.CoachYard);

            // OldUse is a static call on CoachYard and does not take this yard, so the result does
            // not depend on which yard is shown.
            if (CoachYard.OldUse())
            {
                CommuterTrains.Init(TrainType.COMMUTER);
                ICTrains.Init(TrainType.IC);
                CommuterAutomation.Init(TrainType.COMMUTER);
                ICTrainsAutomation.Init(TrainType.IC);


                CommuterTrains.SetCoachYard(this.placeable.CoachYard);
                ICTrains.SetCoachYard(this.placeable.CoachYard);
                CommuterAutomation.SetCoachYard(this.placeable.CoachYard);
                ICTrainsAutomation.SetCoachYard(this.placeable.CoachYard);
            }
            else
            {
                // In this branch the four items get no Init or SetCoachYard call; they are only
                // deactivated.
                CommuterTrains.gameObject.SetActive(false);
                ICTrains.gameObject.SetActive(false);

                CommuterAutomation.gameObject.SetActive(false);
                ICTrainsAutomation.gameObject.SetActive(false);
            }
        }
    }
}
