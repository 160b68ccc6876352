/*
 * Plays the serialized particle system each time OnSizeChanged is called.
 */
using UnityEngine;

namespace Game.Hud.InGame.BottomBar
{
    public class BottomBarSizer : MonoBehaviour
    {
        [SerializeField] private ParticleSystem particleSystem;

        public void OnSizeChanged()
        {
            particleSystem.Play();
        }
    }
}
