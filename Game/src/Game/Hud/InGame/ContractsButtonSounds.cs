/*
 * Plays an FMOD one-shot at this object's position: the open sound while contracts are hidden, the
 * close sound while they are shown.
 */
using FMODUnity;
using Game.Context;
using UnityEngine;

namespace Game.Hud.InGame {
	public class ContractsButtonSounds : MonoBehaviour {
		[SerializeField]
		private EventReference OpenSound;

		[SerializeField]
		private EventReference CloseSound;

		public void Play() {
			if(!Ctx.Deps.MenuController.ContractsShown)
				RuntimeManager.PlayOneShot(OpenSound, transform.position);
			else
				RuntimeManager.PlayOneShot(CloseSound, transform.position);
		}
	}
}
