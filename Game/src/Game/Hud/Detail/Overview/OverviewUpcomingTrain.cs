/*
 * Fills three fixed rows with the next trains to prepare, up to three, from
 * Timetable.GetNextTrainToPrepare(3). A row with a train is shown and an empty row is hidden, so
 * with two trains only the third row is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Controller;

namespace Game.Hud.Detail.Overview
{
    public class OverviewUpcomingTrain : AbstractUiView
    {
        public OverviewTrainItem NextTrain;
        public OverviewTrainItem NextTrain2;
        public OverviewTrainItem NextTrain3;

        protected override void OnUiUpdate()
        {
            // Copied into a list once, so each row's Skip/FirstOrDefault indexes the same result.
            List<Train.Train> nextTrainsToPrepare = Deps.Timetable.GetNextTrainToPrepare(3).ToList();

            NextTrain.Item = nextTrainsToPrepare.FirstOrDefault();

            if (NextTrain.Item != null)
                NextTrain.Show();
            else
                NextTrain.Hide();

            NextTrain2.Item = nextTrainsToPrepare.Skip(1).FirstOrDefault();
            if (NextTrain2.Item != null)
                NextTrain2.Show();
            else
                NextTrain2.Hide();

            NextTrain3.Item = nextTrainsToPrepare.Skip(2).FirstOrDefault();
            // For the third row, the GameObject's active state is also set to match whether it has
            // a train.
            NextTrain3.gameObject.SetActive(NextTrain3.Item != null);
            if (NextTrain3.Item != null)
                NextTrain3.Show();
            else
                NextTrain3.Hide();
        }
    }
}
