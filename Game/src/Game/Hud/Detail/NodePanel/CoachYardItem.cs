/*
 * Shows the trains of one type that are stabled in a coach yard as a list of spawned row views,
 * plus an icon for the yard's stabling balance. Each frame Update first refreshes the balance
 * icons and then the train list, and each step does work only when its input has changed. Init and
 * SetCoachYard must both run before the first Update. Each row gets two callbacks: ShowTrainDetail
 * opens the train's bottom bar, and ReleaseTrain asks the spawn controller to spawn the train out
 * of this yard.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.BottomBar.Variants;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.Detail.NodePanel
{
    public class CoachYardItem : MonoBehaviour
    {
        [SerializeField] private Transform trainsHolder;
        [SerializeField] private Transform headerHolder;
        [SerializeField] private TrainInCoachYardView trainInCoachYardViewPrefab;
        
        [Header("Balance icon (for IC & Com only)")]
        public TextMeshProUGUI BalancedIcon;
        public TextMeshProUGUI InGtOutIcon;
        public TextMeshProUGUI InLtOutIcon;
        //localization - balance icon tooltips
        public CachedLocalizedString LsInGtOutTooltip;
        public CachedLocalizedString LsInLtOutTooltip;

        private TrainType trainType;
        private CoachYard coachYard;
        /// <summary>
        /// Copy of the yard's list from the last rebuild. Because it is copied with ToList, later
        /// changes to the yard's own list show up as a difference.
        /// </summary>
        private System.Collections.Generic.List<Train.Train> stabledTrains;
        /// <summary>
        /// Last balance applied to the icons; the icons are touched only when the balance differs
        /// from this.
        /// </summary>
        private int oldBalance;

        public void Init(TrainType trainType)
        {
            this.trainType = trainType;
        }

        public void SetCoachYard(CoachYard coachYard)
        {
            this.coachYard = coachYard;
        }

        private void Update()
        {
            UpdateBalanceIcons();
            UpdateStabledTrains();
        }

        private void UpdateStabledTrains()
        {
            var stabledTrainsNew = coachYard.StabledTrains[trainType];
            // Null means no rebuild has happened yet. SequenceEqual compares element by element in
            // order, so a reorder alone also triggers a rebuild.
            if (stabledTrains != null && stabledTrains.SequenceEqual(stabledTrainsNew))
                return;

            stabledTrains = stabledTrainsNew.ToList();
            // Every old row is destroyed and a new row is made for each train. Unity's Destroy is
            // deferred to the end of the frame, so the old children still exist during this frame.
            foreach (Transform transform in trainsHolder)
                Destroy(transform.gameObject);

            foreach (Train.Train train in stabledTrains)
            {
                Instantiate(trainInCoachYardViewPrefab, trainsHolder).SetTrain(train, ShowTrainDetail, ReleaseTrain);
            }
            
            // The header and the list are both hidden while no trains are stabled.
            headerHolder.gameObject.SetActiveWithCheck(stabledTrains.Count != 0);
            trainsHolder.gameObject.SetActiveWithCheck(stabledTrains.Count != 0);
        }

        private void UpdateBalanceIcons()
        {
            // REG trains always count as balanced (0), and a yard with no Station also falls back
            // to 0 through the ?? operator.
            var balance = trainType != TrainType.REG ? coachYard.Station?.ContractBalances.Stabling[trainType] ?? 0 : 0;
            if (balance == oldBalance)
                return;
            
            oldBalance = balance;
            // All three icons are hidden first, so exactly one of them ends up visible.
            BalancedIcon.gameObject.SetActive(false);
            InGtOutIcon.gameObject.SetActive(false);
            InLtOutIcon.gameObject.SetActive(false);
            if (balance == 0)
            {
                BalancedIcon.gameObject.SetActive(true);
            }
            else if (balance > 0)
            {
                InGtOutIcon.gameObject.SetActive(true);
                // The tooltip is the balance followed by the localized text, so a balance of 3
                // gives "3 " plus that text. It is set inside the callback given to
                // FillLocalizedString.
                LsInGtOutTooltip.FillLocalizedString(s => InGtOutIcon.GetComponent<Tooltip>().Text = $"{balance} {s}");
            }
            else
            {
                InLtOutIcon.gameObject.SetActive(true);
                // The balance is negated so the tooltip shows a positive count; a balance of -2
                // shows as "2 " plus the text.
                LsInLtOutTooltip.FillLocalizedString(s => InLtOutIcon.GetComponent<Tooltip>().Text = $"{-balance} {s}");
            }
        }

        private void ShowTrainDetail(Train.Train train)
        {
            Context.Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(train));
        }

        private void ReleaseTrain(Train.Train train)
        {
            // The current state of the secondary modifier is passed as the third argument of the
            // spawn call.
            Context.Ctx.Deps.GameControllers.TrainSpawnController.SpawnTrainInCoachYard(train, coachYard, Context.Ctx.Deps.InputController.SecondaryModifKeyPressed());
        }
    }
}
