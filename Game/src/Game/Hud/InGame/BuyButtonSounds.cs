/*
 * Plays an FMOD one-shot at this object's position: the close sound while buy mode is active,
 * otherwise the open sound.
 */
using FMODUnity;
using Game.Context;
using UnityEngine;

namespace Game.Hud.InGame {
	public class BuyButtonSounds : MonoBehaviour {
		[SerializeField]
		private EventReference OpenSound;

		[SerializeField]
		private EventReference CloseSound;

		public void Play() {
			if(Ctx.Deps.GameControllers.BuyController.InBuyMode)
				RuntimeManager.PlayOneShot(CloseSound, transform.position);

			else
				RuntimeManager.PlayOneShot(OpenSound, transform.position);
		}
	}
}
