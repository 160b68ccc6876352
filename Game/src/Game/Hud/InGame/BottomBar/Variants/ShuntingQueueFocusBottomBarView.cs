/*
 * Shows the train name, call number and one schedule row per train in the same run for a
 * shunting-queue placeable, and keeps them in step with that placeable. SetPlaceable rebuilds the
 * rows and clears the cached leg. Update then polls the placeable each frame: it hides the call
 * number once the contract is rejected and refreshes its text. When the placeable's current leg
 * changes, Update highlights that leg in every row and starts a coroutine that scrolls to it a
 * frame later.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Game.Contract;
using Game.Hud.Schedule;
using Game.Placeables;
using Game.Train;

namespace Game.Hud.InGame.BottomBar.Variants
{
    public class ShuntingQueueFocusBottomBarView : FocusBottomBarView
    {
        [Header("Current train info")]
        [SerializeField] TextMeshProUGUI trainName;
        [SerializeField] TextMeshProUGUI trainCallNumber;
        [Header("Train Schedule")]
        [SerializeField] TrainStops trainStopsPrefab;
        [SerializeField] Transform trainStopsHolder;
        [SerializeField] ScrollRect trainStopsScrollRect;

        ContractLeg currentLeg;
        ShuntingQueueFocusBottomBarPlaceable shuntingQueueFocusBottomBarPlaceable;

        public override void SetPlaceable(IPlaceable model)
        {
            base.SetPlaceable(model);
            // This is a direct cast, so a placeable of another type throws InvalidCastException
            // instead of leaving the field null.
            shuntingQueueFocusBottomBarPlaceable = (ShuntingQueueFocusBottomBarPlaceable)model;

            trainName.text = shuntingQueueFocusBottomBarPlaceable.TrainName;
            // The call number shows only when a leg is current and the contract has at least one
            // scheduled train; Update can later hide it but never shows it again.
            trainCallNumber.gameObject.SetActiveWithCheck(shuntingQueueFocusBottomBarPlaceable.currentLeg != null && shuntingQueueFocusBottomBarPlaceable.Contract.ScheduledCount > 0);

            // New TrainStops
            currentLeg = null;
            // Because currentLeg was just reset, the next Update sees a change and highlights the
            // rows built below, unless the placeable's leg is also null.
            shownTrainStops.Clear();
            // Destroy is deferred to the end of the frame, so the old rows remain children until
            // then; ScrollToSelectedLeg waits a frame before it indexes the children.
            foreach (Transform child in trainStopsHolder) Destroy(child.gameObject);
            foreach (Train.Train train in shuntingQueueFocusBottomBarPlaceable.SameRunTrains) {
                TrainStops stops = Instantiate(trainStopsPrefab, trainStopsHolder);
                stops.DisplayTrain(train);
                shownTrainStops.Add(stops);
            };
        }

        void Update()
        {
            if (trainCallNumber.gameObject.activeSelf && shuntingQueueFocusBottomBarPlaceable.IsRejected)
            {
                trainCallNumber.gameObject.SetActiveWithCheck(false);
            }

            if (trainCallNumber.gameObject.activeSelf && shuntingQueueFocusBottomBarPlaceable.OrdinalInContract.HasValue)
            {
                trainCallNumber.text = shuntingQueueFocusBottomBarPlaceable.TrainCallNumber;
            }

            if (currentLeg == shuntingQueueFocusBottomBarPlaceable.currentLeg)
            {
                // Nothing will change, so return
                return;
            }
            
            currentLeg = shuntingQueueFocusBottomBarPlaceable.currentLeg;

            // A single row has nothing to choose between, so highlighting and scrolling happen
            // only when several rows are shown.
            if (shownTrainStops.Count > 1)
            {
                shownTrainStops.ForEach(trainStops => trainStops.SetSingleStopOnMultilegHighlighted(shuntingQueueFocusBottomBarPlaceable.currentLeg));
                StartCoroutine(ScrollToSelectedLeg());
            }
        }

        IEnumerator ScrollToSelectedLeg()
        {
            // Waiting one frame lets destroyed rows leave the holder and lets the new rows lay
            // out. The child index then assumes the rows are in the same order as Contract.Legs.
            yield return null;
            int selectedLegIndex = shuntingQueueFocusBottomBarPlaceable.Contract.Legs.IndexOf(shuntingQueueFocusBottomBarPlaceable.currentLeg);
            trainStopsScrollRect.ScrollToItem(trainStopsScrollRect.content, (RectTransform)trainStopsHolder.GetChild(selectedLegIndex));
        }

        public void TrainNameClicked()
        {
            shuntingQueueFocusBottomBarPlaceable.FocusOnTrain();
        }
        
        #region TrainStopsRegion
        readonly List<TrainStops> shownTrainStops = new List<TrainStops>();
        #endregion
    }
}
