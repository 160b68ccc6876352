using Game.Hud;
using UnityEngine;

namespace Game.GameIcons.OfferedContract
{
    /// <summary>
    ///     Ghost for the offered contract icon.
    /// </summary>
    public class OfferedContractIconGhost : MonoBehaviour
    {
        private GameIconSpawnJuice gameIconSpawnJuice;

        /// <summary>
        ///     Called when the component instance is created.
        /// </summary>
        private void Awake()
        {
            // Show and Hide depend on the spawn-juice component sitting on the same object.
            this.gameIconSpawnJuice = this.GetComponent<GameIconSpawnJuice>();
        }

        /// <summary>
        ///     Makes the ghost visible.
        /// </summary>
        public void Show()
        {
            this.gameObject.SetActive(true);
            this.gameIconSpawnJuice.PlaySpawnAnimation();
        }

        /// <summary>
        ///     Makes the ghost invisible.
        /// </summary>
        public void Hide(bool withAnimation)
        {
            // The animated path leaves the object active; the collapse animation alone is expected
            // to hide it.
            if(withAnimation) this.gameIconSpawnJuice.PlayCollapseAnimation();
            else this.gameObject.SetActive(false);
        }
    }
}
