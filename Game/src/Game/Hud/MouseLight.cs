/*
 * Moves a light to the pointer's world position each frame while the mouse-light setting is on,
 * and deactivates it otherwise. The setting is reread on each SettingsChanged event.
 */
using Game.Context;
using UnityEngine;

namespace Game.Hud {
	public class MouseLight : MonoBehaviour {
		[SerializeField]
		Transform targetLight;

		bool lightEnabled;

		void Awake() {
			SettingChanged();
		}

		void OnEnable() {
			Ctx.Deps.EventManager.SettingsChanged += SettingChanged;
		}

		void OnDisable() {
			Ctx.Deps.EventManager.SettingsChanged -= SettingChanged;
		}

		void SettingChanged() {
			lightEnabled = PlayerSettings.GetMouseLight();
		}

		void Update() {
			targetLight.gameObject.SetActiveWithCheck(lightEnabled);
			if (!lightEnabled) return;

			targetLight.transform.position = Ctx.Deps.InputController.GetInteractionPositionInWorldPoint();
		}
	}
}
