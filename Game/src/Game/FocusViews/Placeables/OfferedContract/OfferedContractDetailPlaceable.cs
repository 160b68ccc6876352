/*
 * Info-panel placeable for an offered contract's detail card. It subscribes to contract rejection
 * on construction and unsubscribes in Destroy. Rejection of this contract destroys the placeable,
 * whether the event reports it or it is found when the board object loads.
 */
using Game.Contract;
using Game.Context;
using Game.Hud;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Placeables;
using Game.Placeables.Items;
using UIElements;

namespace Game.FocusViews.Placeables.OfferedContract
{
    public class OfferedContractDetailPlaceable : InfoPanelPlaceable
    {
        private readonly Contract.Contract contract;

        public override bool UsingCanvas => true;

        public OfferedContractDetailPlaceable(Contract.Contract contract) : base("Assets/Prefabs/Placeables/Focus Views/Contract Detail View.prefab")
        {
            this.contract = contract;
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
        }

        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);

            // The loaded object gains zoom-dependent scaling and the BoardViewJuice component.
            boardPlaceable.gameObject.AddComponent<ScaleWithZoom>();
            boardPlaceable.gameObject.AddComponent<BoardViewJuice>();

            if (contract.Status == ContractStatus.REJECTED)
            {
                Destroy();
            }
        }

        protected override InfoPanelModel CreateModel()
        {
            // The panel model uses the preferred location and is owned by the focus view.
            return new ContractDetailModel(contract, InfoPanelModel.PanelLocation.Preferred, InfoPanelModel.PanelOwnership.FocusView);
        }

        private void OnContractRejected(Contract.Contract rejectedContract, ContractStatus status)
        {
            // Rejection events for other contracts are ignored.
            if (rejectedContract != contract)
            {
                return;
            }
            Destroy();
        }

        public override void Destroy()
        {
            base.Destroy();

            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
        }
    }
}
