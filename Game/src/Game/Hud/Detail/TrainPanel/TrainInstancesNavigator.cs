/*
 * Previous and next buttons that step through the trains of one contract leg, ordered by
 * OrdinalInContract. The navigator follows whatever train the active TrainDetail shows. It redraws
 * when enabled, when that train changes, and when a train is added to the same leg. Without a
 * contract leg both buttons are hidden; otherwise their interactability and tooltip pairs reflect
 * whether a lower or higher ordinal exists. A click asks TrainDetail to show the nearest
 * neighbour, and the next UI update picks that train up here.
 */
using System.Linq;
using Game.Context;
using Game.Controller;
using UIElements;
using UnityEngine.UI;

namespace Game.Hud.Detail.TrainPanel
{
    public class TrainInstancesNavigator : AbstractUiView
    {
        public MultiTargetButton PreviousInstance;
        public Tooltip HasPreviousInstance;
        public Tooltip HasNotPreviousInstance;

        public MultiTargetButton NextInstance;
        public Tooltip HasNextInstance;
        public Tooltip HasNotNextInstance;
        Train.Train displayedTrain;

        /// <summary>
        /// A null ordinal fails the pattern, and any ordinal of 1 or more passes, without checking
        /// that a lower train exists. PreviousInstanceClicked therefore handles an empty search.
        /// </summary>
        private bool hasPreviousInstance => displayedTrain?.OrdinalInContract is > 0;

        /// <summary>
        /// True only when some train on the same leg has a greater ordinal; null ordinals compare
        /// false and never count.
        /// </summary>
        private bool hasNextInstance => displayedTrain != null &&
                                        Deps.TrainRepository.GetTrainsByContractLeg(displayedTrain.ContractLeg)
                                            .Any(t => (t.OrdinalInContract > displayedTrain.OrdinalInContract));

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed only while enabled, matched by the unsubscribe in OnDisable. The
            // immediate refresh uses the train remembered from before.
            Deps.EventManager.TrainAdded += TrainAdded;
            RefreshUI();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.TrainAdded -= TrainAdded;
        }

        protected override void OnUiUpdate()
        {
            // Reference comparison; redraws only when TrainDetail shows a different train.
            if (Ctx.Deps.ActiveDetailPanel.TrainDetail.Train == displayedTrain)
            {
                return;
            }

            displayedTrain = Ctx.Deps.ActiveDetailPanel.TrainDetail.Train;
            RefreshUI();
        }

        private void TrainAdded(Train.Train train)
        {
            // Static object.Equals tolerates nulls, so with no displayed train a train without a
            // leg still triggers a redraw, which hides the buttons.
            if (!Equals(train.ContractLeg, displayedTrain?.ContractLeg))
            {
                return;
            }

            RefreshUI();
        }

        private void RefreshUI()
        {
            var hasContractLeg = displayedTrain?.ContractLeg != null;
            PreviousInstance.gameObject.SetActive(hasContractLeg);
            NextInstance.gameObject.SetActive(hasContractLeg);

            if (!hasContractLeg)
            {
                return;
            }

            // Buttons
            var previousInstance = hasPreviousInstance;
            PreviousInstance.interactable = previousInstance;
            // Exactly one tooltip of each pair is enabled, matching the button's state.
            HasPreviousInstance.enabled = previousInstance;
            HasNotPreviousInstance.enabled = !previousInstance;

            var next = hasNextInstance;
            NextInstance.interactable = next;
            HasNextInstance.enabled = next;
            HasNotNextInstance.enabled = !next;
        }

        public void PreviousInstanceClicked()
        {
            if (!hasPreviousInstance)
            {
                return;
            }

            if (displayedTrain.OrdinalInContract == null)
            {
                return;
            }

            // The nearest lower ordinal, as ordinals between runs may be missing.
            var train = Deps.TrainRepository.GetTrainsByContractLeg(displayedTrain.ContractLeg)
                .Where(t => t.OrdinalInContract < displayedTrain.OrdinalInContract)
                .OrderByDescending(t => t.OrdinalInContract)
                .FirstOrDefault();
            if (train == null)
            {
                return;
            }

            DisplayTrain(train);
        }

        public void NextInstanceClicked()
        {
            if (!hasNextInstance)
            {
                return;
            }

            if (displayedTrain.OrdinalInContract == null)
            {
                return;
            }

            // The nearest higher ordinal. First cannot come up empty here because hasNextInstance
            // just confirmed a match; with ordinals 1, 2 and 5 and 2 displayed, it picks 5.
            var train = Deps.TrainRepository.GetTrainsByContractLeg(displayedTrain.ContractLeg)
                .Where(t => t.OrdinalInContract > displayedTrain.OrdinalInContract)
                .OrderBy(t => t.OrdinalInContract)
                .First();

            DisplayTrain(train);
        }

        /// <summary>
        /// Returns the train on the displayed leg with exactly this ordinal; First throws
        /// InvalidOperationException when none matches.
        /// </summary>
        Train.Train ContractTrain(int ordinalInContract)
        {
            return Deps.TrainRepository.GetTrainsByContractLeg(displayedTrain.ContractLeg)
                .First(t => t.OrdinalInContract == ordinalInContract);
        }

        void DisplayTrain(Train.Train trainToDisplay)
        {
            // Only TrainDetail changes here; displayedTrain catches up in the next OnUiUpdate.
            Ctx.Deps.ActiveDetailPanel.TrainDetail.DisplayTrain(trainToDisplay);
        }
    }
}
