/*
 * Plays an FMOD one-shot at this object's position: the open sound while system upgrades are not
 * shown, and the close sound otherwise.
 */
using FMODUnity;
using Game.Context;
using UnityEngine;

namespace Game.Hud.InGame
{
    public class SystemUpgradesButtonSounds:  MonoBehaviour
    {
        [SerializeField] private EventReference OpenSound;
        [SerializeField] private EventReference CloseSound;

        public void Play()
        {
            if (!Ctx.Deps.MenuController.SystemUpgradesShown)
            {
                RuntimeManager.PlayOneShot(OpenSound, transform.position);
            }
            else
            {
                RuntimeManager.PlayOneShot(CloseSound, transform.position);
            }
        }
    }
}
