/*
 * Model for the diamond reward info panel. Its constructor reads the diamond threshold from the
 * transport demands controller. The panel has no hint, settings or expand option, and
 * GetSavedState returns null. Both actions remove the panel from the info panels controller.
 */
using System;
using Game.Context;
using Game.Score;

namespace Game.Hud.InGame.InfoPanel.Variants
{
	public class DiamondRewardInfoPanelModel : InfoPanelModel
    {
        public int UnlockThreshold;
        
        public override Type ViewType => typeof(DiamondRewardInfoPanelView);

        public override bool HasHint => false;

        public override bool HasSettings => false;

        public override bool CanExpand => false;

        public override string PanelIcon => "\uF3A5";

        public override PanelLocation PreferredInstantiateLocation => PanelLocation.Right;

        public DiamondRewardInfoPanelModel(PanelLocation panelLocation = PanelLocation.Right, PanelOwnership panelOwnership = PanelOwnership.User) : base(panelLocation, panelOwnership)
        {
	        UnlockThreshold = Ctx.Deps.TransportDemandsController.DiamondThreshold;
        }
        
        public override SavedInfoPanelModel GetSavedState()
        {
	        return null;
        }

        public void ViewDetails()
        {
	        // The ?. skips Show when no dialog is created, and the panel is removed either way.
	        ModalDialogUiController.CreateCustom<VictoryScreenEndless>()?.Show();
	        Ctx.Deps.UI.InfoPanelsController.RemoveInfoPanel(this);
        }
        
        public void ClosePanel()
        {
	        Ctx.Deps.UI.InfoPanelsController.RemoveInfoPanel(this);
        }
    }
}
