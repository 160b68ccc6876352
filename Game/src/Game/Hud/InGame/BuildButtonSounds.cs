/*
 * Plays an FMOD one-shot at this object's position for the build button: the close sound while
 * construction or buy mode is on, else the open sound.
 */
using FMODUnity;
using Game.Context;
using UnityEngine;

namespace Game.Hud.InGame {
	public class BuildButtonSounds : MonoBehaviour {
		[SerializeField]
		private EventReference OpenSound;

		[SerializeField]
		private EventReference CloseSound;

		public void Play() {
			if(Ctx.Deps.ConstructionController.InConstructionMode
			   || Ctx.Deps.GameControllers.BuyController.InBuyMode)
				RuntimeManager.PlayOneShot(CloseSound, transform.position);

			else
				RuntimeManager.PlayOneShot(OpenSound, transform.position);
		}
	}
}
