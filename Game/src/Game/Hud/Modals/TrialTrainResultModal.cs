/*
 * Shown after a trial train run to compare the trial train's route with the schedule stored in the
 * level's start settings. Show puts the stored schedule on a fresh train and compares the two
 * routes stop by stop. If they match, only a close button is offered; otherwise both routes are
 * shown and the player can accept or decline. Both choices hide the modal and reopen the level in
 * the editor, accepting with start settings for the trial train and declining with none.
 */
using Game.Context;
using Game.Hud.Schedule;
using Game.Level;
using Game.Schedule;
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Hud.Modals
{
    public class TrialTrainResultModal : AbstractModal
    {
        [Header("Contract information")]
        [SerializeField]
        private TextMeshProUGUI trainNumber;
        [SerializeField]
        private Destinations destinationsOriginal;
        [SerializeField]
        private Destinations destinationsActual;

        [SerializeField]
        private GameObject newScheduleText;
        [SerializeField]
        private GameObject replaceConfirmationText;
        [SerializeField]
        private GameObject trialMatchesContractText;

        [SerializeField]
        private GameObject confirmationButtons;
        [SerializeField]
        private GameObject closeButton;
        
        [Header("Sounds")]
        [SerializeField]
        private FMODUnity.EventReference acceptSound;  
        [SerializeField]
        private FMODUnity.EventReference declineSound;

        /// <summary>
        /// Calls LoadAsReference on each access rather than keeping the result.
        /// </summary>
        private Train.Train trialTrain
        {
            get
            {
                return Ctx.Deps.LevelController.StartSettings.TrialTrain.LoadAsReference();
            }
        }

        public void AcceptClicked()
        {
            // The accept sound is chosen as CloseSound before hiding; DeclineClicked does the same
            // with its own sound.
            CloseSound = acceptSound;
            Hide();
           
            MapStartSettings mapStartSetting = new MapStartSettings.MapSettingsBuilder().ForTrialTrain(trialTrain).Build();
            SceneController.Get().EditLevel(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, mapStartSetting);
        }

        public void DeclineClicked()
        {
            CloseSound = declineSound;
            Hide();

            // Declining reopens the current level in the editor with no start settings.
            SceneController.Get().EditLevel(Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition, null);
        }

        public void Show()
        {
            base.Show();
            trainNumber.text = trialTrain.ReportingNumber;

            // An empty train is built here only to carry the stored visits, so Destinations can
            // display them the same way as the trial train.
            TrainBuilder trainBuilder = new TrainBuilder(null, System.TimeSpan.Zero);
            Train.Train orginalTrain = trainBuilder.Build();
            orginalTrain.ScheduledVisits = Ctx.Deps.LevelController.StartSettings.TrialTrain.ScheduledVisits;
            destinationsOriginal.DisplayTrain(orginalTrain);
            bool matching = true;
            // The routes match only when the visit counts are equal and, at each index, Station,
            // Platform, From and To are equal. For example, three visits against four is a
            // mismatch without comparing any stop, and a difference at the first visit ends the
            // loop there.
            if (trialTrain.ScheduledVisits.Count == orginalTrain.ScheduledVisits.Count)
            {
                for (int i = 0; i < trialTrain.ScheduledVisits.Count; i++)
                {
                    if (trialTrain.ScheduledVisits[i].Station != orginalTrain.ScheduledVisits[i].Station
                        || trialTrain.ScheduledVisits[i].Platform != orginalTrain.ScheduledVisits[i].Platform
                        || trialTrain.ScheduledVisits[i].From != orginalTrain.ScheduledVisits[i].From
                        || trialTrain.ScheduledVisits[i].To != orginalTrain.ScheduledVisits[i].To)
                    {
                        matching = false;
                        break;
                    }
                }
            }
            else
            {
                matching = false;
            }
            
            // A match shows only the matching notice and the close button. A mismatch shows the
            // trial route, the replace prompt and the accept and decline buttons.
            if (matching)
            {
                newScheduleText.SetActive(false);
                destinationsActual.gameObject.SetActive(false);
                replaceConfirmationText.SetActive(false);
                trialMatchesContractText.SetActive(true);
                confirmationButtons.SetActive(false);
                closeButton.SetActive(true);
            }
            else
            {
                newScheduleText.SetActive(true);
                destinationsActual.gameObject.SetActiveWithCheck(true);
                replaceConfirmationText.SetActive(true);
                trialMatchesContractText.SetActive(false);
                confirmationButtons.SetActive(true);
                closeButton.SetActive(false);
                // Start updating from this stop
                trialTrain.LastVisited.Departed = true;
                destinationsActual.DisplayTrain(trialTrain);
            }

        }
    }
}
