/*
 * Runs the welcome dialog. At Start it syncs the subtitles checkbox and fills the language
 * dropdown with the locales that are not hidden and are marked finished. availableLocales is kept
 * in dropdown order, so a dropdown index maps straight into it. The handlers store settings
 * through PlayerSettings, open external pages, jump to the options page or hide the dialog.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Hud.MainMenu.Pages;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Utils;

namespace Game.Hud.Modals
{
	public class MainWelcome : AbstractModal {
		[SerializeField] private TMP_Dropdown languagesDropdown;
		[SerializeField] private CustomCheckbox subtitlesCheckbox;
		private Locale[] availableLocales;

		private void Start() {
			subtitlesCheckbox.SetIsOnWithoutNotify(PlayerSettings.GetSubtitlesEnabled());

			// Null and hidden locales are skipped and only finished ones are kept. With locales A
			// (hidden), B (finished) and C (unfinished), only B is listed.
			var availableLocalesList = new List<Locale>();
			foreach (var locale in LocalizationSettings.AvailableLocales.Locales) {
				if (locale == null || OptionsPage.HiddenLocales.Contains(locale.Identifier.Code))
					continue;
				
				if (OptionsPage.FinishedLocales.Contains(locale.Identifier.Code))
					availableLocalesList.Add(locale);
			}
			availableLocales = availableLocalesList.ToArray();
			OptionsPage.FillDropDown(languagesDropdown, availableLocales, locale =>
				OptionsPage.FinishedLocales.Contains(locale.Identifier.Code)
					? locale.name
					: StringUtils.ReplaceHighlight($"[f85d] {locale.name}"),
				locale => LocalizationSettings.SelectedLocale == locale);
		}

		public void ClickRelease() {
			Application.OpenURL(
				"https://store.steampowered.com/news/app/1124180/view/3061861227764226446");
		}

		public void ClickDiscord() {
			Application.OpenURL("https://go.dranolix.info/RailRouteGameDiscord");
		}

		public void ToggleSubtitles() {
			PlayerSettings.SetSubtitlesEnabled(subtitlesCheckbox.IsOn);
		}

		public void ClickDataPrivacy() {
			Hide();
			// Hides this dialog and opens the options page at index 5.
			Ctx.Deps.MenuController.GameMenu.ShowOptions(5);
		}

		public void DoNotShowClicked() {
			PlayerSettings.IntroTextSeen();
			Hide();
		}

		public void LanguageChanged() {
			// The dropdown value indexes availableLocales, which was built in the same order as
			// the dropdown entries.
			var newLocale = availableLocales[languagesDropdown.value];
			// This acts only on a real change. It switches the selected locale, stores its code
			// and raises the localization-changed event.
			if (LocalizationSettings.SelectedLocale != newLocale) {
				LocalizationSettings.SelectedLocale = newLocale;
				PlayerSettings.SetLanguage(newLocale.Identifier.Code);
				Ctx.Deps.EventManager.TriggerLocalizationChanged(newLocale);
			}
		}
	}
}
