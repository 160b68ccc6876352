/*
 * Models a panel for a throughput star reward. It copies the reward's star type and required
 * throughput at construction, prefers the right side and returns null from GetSavedState.
 * ViewDetails opens the custom VictoryScreenEndless dialog and removes the panel, while ClosePanel
 * only removes it.
 */
using System;
using Game.Context;
using Game.Hud.InGame.PanelControllers;
using Game.Score;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class StarRewardInfoPanelModel : InfoPanelModel
    {
        /// <summary>
        /// Nullable, copied from the reward's RewardedStarType.
        /// </summary>
        public ResearchController.ResearchType? StarRewardType;
        /// <summary>
        /// Copied from the reward's RequiredThroughput.
        /// </summary>
        public int UnlockThreshold;
        public override Type ViewType => typeof(StarRewardInfoPanelView);

        public override bool HasHint => false;
        public override bool HasSettings => false;
        public override bool CanExpand => false;
        public override string PanelIcon => "\uF005";
        public override PanelLocation PreferredInstantiateLocation => InfoPanelModel.PanelLocation.Right;
    
        public StarRewardInfoPanelModel(ResearchController.ThroughputReward troughputReward, PanelLocation panelLocation, PanelOwnership panelOwnership = PanelOwnership.User) : base(panelLocation, panelOwnership)
        {
            StarRewardType = troughputReward.RewardedStarType;
            UnlockThreshold = troughputReward.RequiredThroughput;
        }
        public override SavedInfoPanelModel GetSavedState()
        {
            return null;
        }

        public void ViewDetails()
        {
            var victoryScreen = ModalDialogUiController.CreateCustom<VictoryScreenEndless>();
            // Show is called only when CreateCustom returns a dialog; the panel is removed either
            // way.
            victoryScreen?.Show(true);
            Ctx.Deps.UI.InfoPanelsController.RemoveInfoPanel(this);
        }

        public void ClosePanel()
        {
            Ctx.Deps.UI.InfoPanelsController.RemoveInfoPanel(this);
        }
    }
}
