/*
 * A modal with no behaviour of its own beyond AbstractModal.
 */
namespace Game.Hud.Modals
{
    public class StopContractRejectionModal : AbstractModal
    {
    }
}
