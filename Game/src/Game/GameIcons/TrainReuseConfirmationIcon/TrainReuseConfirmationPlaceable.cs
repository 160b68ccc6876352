/*
 * This placeable backs a one-shot confirmation icon for reusing or spawning a train, and it is
 * never saved. It sits over the previous leg's train, or the train itself, when that train is on
 * the board. Otherwise it sits over that train's coach yard, or over the first scheduled station's
 * coach yard. A click either spawns the train in that coach yard or reuses the previous leg's
 * train, then destroys the icon. The icon also removes itself when build mode turns on or when it
 * is deselected. Destroy drops the build-mode handler that the constructor subscribed.
 */
using System.Linq;
using Game.Context;
using Game.Placeables;
using Game.Train;
using UnityEngine;
using CoachYard = Game.CoachYard;

namespace Game.GameIcons.TrainReuseConfirmationIcon
{
    public class TrainReuseConfirmationPlaceable : GameIconPlaceable
    {
        public override bool ShouldBeSaved => false;
        public Train.Train Train { get; }

        /// <summary>
        /// This caches the first coach yard found among the occupied nodes. Later position reads
        /// reuse it without searching again.
        /// </summary>
        private CoachYard previousLegTrainCoachYard;

        public override Vector3 PlacingPosition
        {
            get
            {
                // The previous leg's train takes precedence, so a train with a previous leg
                // anchors to where that earlier train sits.
                var train = Train.PreviousLegTrain ?? Train;
                Vector3 position;
                if (train.OnBoard)
                {
                    position = train.BoardTrain.GetBounds().center;
                }
                else
                {
                    if (Train.PreviousLegTrain != null) 
                    {
                        // First throws if the train occupies no CoachYard node.
                        previousLegTrainCoachYard ??=
                            train.OccupiedNodes.OfType<CoachYard>().First();
                        position = previousLegTrainCoachYard.Position;
                    }
                    else
                    {
                        position = train.FirstScheduled.Station.CoachYard.Position;
                    }
                }

                // The z is shifted by the controller's shared placeable depth so the icon sits at
                // that layer.
                position.z += PlaceableController.ZPosition;
                return position;
            }
        }

        public override string BackgroundIcon => "\uE4C1";
        
        
        /// <summary>
        /// This holds the last shown color. While the station sign is in its highlighted color, the
        /// icon keeps the color it had before instead of switching to the highlight.
        /// </summary>
        private Color background;

        public override Color Background
        {
            get
            {
                var stationSign = Train.NextStationVisitForDispatching()?.Station.StationSign;
                if (stationSign == null)
                {
                    // With no next station to dispatch to, the default color is used.
                    background = Ctx.Deps.Colors.DefaultColor;
                }
                else
                {
                    var color = stationSign.DefaultColor;
                    background = color == Ctx.Deps.Colors.HighlightedColor ? background : color;
                }

                return background;
            }
        }
        
        public TrainReuseConfirmationPlaceable(Train.Train train) : base(null,
            "Placeables/Game Icons/Train Reuse Confirmation icon.prefab")
        {
            Train = train;
            // This subscription is removed in Destroy, so each path that ends the icon must go
            // through Destroy.
            Ctx.Deps.EventManager.BuildModeOn += OnBuildModeOn;
        }

        private void OnBuildModeOn()
        {
            Destroy();
        }

        public override void OnPointerClick()
        {
            base.OnPointerClick();
            var trainHead = Train.PreviousLegTrain ?? Train;
            // When the head is a coach yard the click does nothing, and the icon stays in place.
            if(trainHead.Head is CoachYard) return;
            if (!trainHead.OnBoard)
            {
                // SingleOrDefault yields null when no coach yard is occupied and throws when more
                // than one is occupied.
                var coach = Train.PreviousLegTrain != null
                    ? trainHead.OccupiedNodes.OfType<CoachYard>().SingleOrDefault()
                    : trainHead.FirstScheduled.Station.CoachYard;
                // The secondary modifier key state is passed through to the spawn call.
                Ctx.Deps.GameControllers.TrainSpawnController.SpawnTrainInCoachYard(Train,
                    coach,
                    Ctx.Deps.InputController.SecondaryModifKeyPressed()
                );
            }
            else
            {
                // An on-board head means the previous leg's train is handed over for reuse instead
                // of spawning a new one.
                Ctx.Deps.GameControllers.TrainSpawnController.ReuseTrain(Train.PreviousLegTrain, Train);
            }
            Destroy();            
        }

        protected override void OnTrainSelectedStateChanged(Train.Train train)
        {
            base.OnTrainSelectedStateChanged(train);
            // Losing selection ends the icon, so it only lives while its train is selected.
            if(!IsSelected) Destroy();
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.BuildModeOn -= OnBuildModeOn;
        }
    }
}
