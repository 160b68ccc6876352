/*
 * Gives the offered-contract icon its prefab address and its recalculation hooks. Hovering
 * refreshes each leg's schedule and reward: urban contracts have their schedules cleared and other
 * contracts are rescheduled. Clicking schedules urban legs as well and then opens the offered
 * contract focus view.
 */
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Placeables;
using UnityEngine;
using Utils;

namespace Game.GameIcons.OfferedContract
{
    /// <summary>
    ///     Placeable Offered Contract Icon.
    /// </summary>
    public class OfferedContractIconPlaceable : AbstractContractIconPlaceable
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="OfferedContractIconPlaceable" /> class.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <param name="contract">The contract.</param>
        /// <param name="placingPosition">The placing position.</param>
        /// <param name="groupId">The group identifier.</param>
        public OfferedContractIconPlaceable(string uuid, Contract.Contract contract, Vector3 placingPosition,
            string groupId)
            : base(uuid, contract, placingPosition, groupId, "Placeables/Game Icons/Offered Contract Icon.prefab")
        {
            
        }

        /// <summary>
        /// Runs on hover, before the detail panel is built.
        /// </summary>
        protected override void RecalculateOnPointerEnter() {
            base.RecalculateOnPointerEnter();
            // Urban legs get an empty schedule on hover, and their reward is recomputed from that
            // empty schedule.
            if(Contract.TrainType == TrainType.URBAN) {
                foreach(var leg in Contract.Legs) {
                    leg.Schedule.Clear();
                    leg.RecalculateReward();
                }
            }
            else {
                // Non-urban legs are rescheduled by ContractController and then have their reward
                // recomputed.
                foreach(var leg in Contract.Legs) {
                    Ctx.Deps.ContractController.RecalculateSchedule(leg);
                    leg.RecalculateReward();
                }
            }
        }

        protected override void RecalculateOnPointerClick() {
            base.RecalculateOnPointerClick();
            // Urban schedules are computed only on click, before the focus view opens. Other train
            // types keep the schedule computed on hover.
            if(Contract.TrainType == TrainType.URBAN) {
                foreach(var leg in Contract.Legs) {
                    Ctx.Deps.ContractController.RecalculateSchedule(leg);
                    leg.RecalculateReward();
                }
            }
            // Opens the focus view for this contract once any recalculation has finished.
            Ctx.Deps.FocusViewController.ShowView(new OfferedContractFocusView(), Contract);
        }
    }
}
