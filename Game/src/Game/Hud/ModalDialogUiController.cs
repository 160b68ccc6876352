/*
 * Holds the modal prefabs and creates modal instances through the shared Ctx.Deps.UI.ModalDialog
 * controller. It answers queries about open modals by scanning the scene with FindObjectsOfType on
 * every call. Show routes a builder to a GenericModal after closing the game panels.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Hud.Menu;
using Game.Hud.Modals;
using static Game.Hud.Modals.GenericModal;
using Game.Score;
using UnityEngine;

namespace Game.Hud {
	public class ModalDialogUiController : MonoBehaviour {
		public GameButtons GameButtons;
		public AbstractModal[] ModalPrefabs;

		public void RegisterModal(AbstractModal modal) {
			// Grows the array by one copy on each call, for example from 3 prefabs to 4;
			// duplicates are kept, and CreateCustomModal uses the first match.
			var modalRegistry = new AbstractModal[ModalPrefabs.Length + 1];
			Array.Copy(ModalPrefabs, modalRegistry, ModalPrefabs.Length);
			modalRegistry[ModalPrefabs.Length] = modal;
			ModalPrefabs = modalRegistry;
		}

		[Obsolete("Use <c>CreateStatic</c> instead.")]
		public ModalDialogBuilder Create() => new ModalDialogBuilder(this);

		/// <returns><code>true</code> if a modal was closed.</returns>
		public static bool CloseWithEscape() {
			var modals = FindObjectsOfType<AbstractModal>();
			foreach (var modal in modals) {
				if (modal.IsBlockingEscape()) {
					return true;
				}

				if (modal.CanBeClosedWithEscape()) {
					modal.Hide();
					return true;
				}
			}

			return false;
		}

		public int ModalsWithFadeOverlayOpenCount() {
			return FindObjectsOfType<AbstractModal>()
				.Count(modal => modal.OverlayType == OverlayController.OverlayType.Fade && modal.IsShown());
		}

		public int ModalsWithBlurOverlayOpenCount() {
			return FindObjectsOfType<AbstractModal>()
				.Count(modal => modal.OverlayType == OverlayController.OverlayType.Blur && modal.IsShown());
		}

		public bool ModalsWithFocusOpen() {
			return FindObjectsOfType<AbstractModal>().Any(modal => modal.HideOtherUIForFocus && modal.IsShown());
		}
		
		public bool AnyOtherModalOpen(AbstractModal excludedModal) {
			return FindObjectsOfType<AbstractModal>()
				.Where(modal => !modal.Equals(excludedModal))
				.Any(modal => modal.IsShown());
		}

		public bool IsOptionsConfirmationModalOpened() {
			// Counts any instance of these two types in the scene, whether or not it is shown.
			return FindObjectsOfType<AbstractModal>()
				.Where(modal => modal is UIScaleConfigurationModal || modal is ResolutionConfigurationModal).Count() > 0;
		}

		public bool IsWaveEndScreenOpened() {
			return FindObjectsOfType<VictoryScreenRushHour>().Any();
		}

		public bool ModalOpenPreventingMenuClose(bool shakeModal = false) {
			var foundModalsBlockingMenuClose = FindObjectsOfType<AbstractModal>()
				.Where(modal => modal.PreventsClosingMainMenu && modal.IsShown());

			if (foundModalsBlockingMenuClose.Any() && shakeModal) {
				foundModalsBlockingMenuClose.ForEach(modal => modal.ShakeModal());
			}

			return foundModalsBlockingMenuClose.Any();
		}
		
		public static ModalDialogBuilder CreateStatic() => new ModalDialogBuilder(Ctx.Deps.UI.ModalDialog);

		public static ModalDialogBuilder CreateTopmostModalDialog() {
			return CreateStatic().OnTop(true);
		}

		public static T CreateCustom<T>() where T : AbstractModal => Ctx.Deps.UI.ModalDialog.CreateCustomModal<T>();

		public T CreateCustomModal<T>() where T : AbstractModal {
			var foundModal = FindObjectOfType<T>();

			// A modal that allows only one instance is reused rather than created again.
			if (foundModal != null && foundModal.MultipleInstancesPossible == false) {
				return foundModal;
			}

			var modalPrefab = ModalPrefabs.OfType<T>().FirstOrDefault();

			if (modalPrefab == null) {
				Debug.LogWarning("Modal " + typeof(T).Name + " not found");
				return null;
			}

			// New modals are created under this controller's parent.
			return Instantiate(modalPrefab, transform.parent);
		}

		public void Show(ModalDialogBuilder builder) {
			if (builder.ButtonTexts.Count > 2) {
				throw new NotImplementedException("Button count for modal is limited to 2");
			}

			if (GameButtons != null) {
				GameButtons.CloseAllPanels();
			}

			// If no GenericModal prefab is registered, this yields null and nothing is shown.
			CreateCustom<GenericModal>()?.Show(builder);
		}
	}
}
