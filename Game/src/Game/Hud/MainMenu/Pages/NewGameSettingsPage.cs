/*
 * Shows a chosen map and lets the player adjust start settings before launching it. ShowForLevel
 * stores the map and its settings, shows only the setting rows that fit the map's scoring model,
 * then calls ResetSettingsClicked to load the controls from those settings. NewGameClicked reads
 * values back only from rows that are active and builds an IMapSettings from them. The narrated
 * story and happy passengers checkboxes exclude each other, a rule kept by both toggle handlers
 * and by the reset. Seed text is lowercased and validated, and invalid text is reverted with a
 * color flash.
 */
using System.Collections.Generic;
using DG.Tweening;
using Game.Controller;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Game.Hud.MainMenu.Pages
{
	public class NewGameSettingsPage : MapDetailPageBase
	{
		[Header("UI Elements - New Game Settings")]
		[SerializeField]	GameObject						difficultySetting;
		[SerializeField]	GameObject						enableNarratedStorySetting;
		[SerializeField]	GameObject						enableHappyPassengersSetting;
		[SerializeField]	GameObject						infiniteMoneySetting;
		[SerializeField]	GameObject						allUpgradesSetting;
		[SerializeField]	GameObject						allTiersSetting;
		[SerializeField]	GameObject						signalsConstructionAllowedSetting;
		[SerializeField]	GameObject						seedSetting;
		
		[Space]
		[SerializeField]	TMP_Dropdown					difficultyDropdown;
		[SerializeField]	CustomCheckbox					infiniteMoneyCheckbox;
		[SerializeField]	CustomCheckbox					enableNarratedStoryCheckbox;
		[SerializeField]	CustomCheckbox					enableHappyPassengersCheckbox;
		[SerializeField]	CustomCheckbox					allUpgradesCheckbox;
		[SerializeField]	CustomCheckbox					signalsConstructionAllowedCheckbox;
		[SerializeField]	CustomCheckbox					allTiersCheckbox;
		[SerializeField]	TMP_InputField					seedInputField;
		[SerializeField]	Color							erroneousSeedColor;

		[Space] 
		[SerializeField]	GameObject						getHappyPassengersText;
		
		[SerializeField]	Tooltip							canNotBeEnabledWithSoj;
		[SerializeField]	Tooltip							canNotBeEnabledWithHp;
		
		
		List<LevelDefinition>		maps;
		Texture						customScreenshot;
		bool						backGoesToMapDetail;
		string						lastValidSeed;
		/// <summary>
		/// Built once in Awake and never auto-killed, so it can be restarted on every error. OnKill
		/// clears the field.
		/// </summary>
		Sequence					seedErrorSequence;
		bool						happyPassengersDlcOwned;


		protected override void Awake()
		{
			base.Awake();


			// With DOTween's Flash ease, an overshoot of 2 gives two flashes toward
			// erroneousSeedColor, ending back at the field's original color.
			seedErrorSequence = DOTween.Sequence()
				.Join(seedInputField.image.DOColor(erroneousSeedColor, 0.2f).SetEase(Ease.Flash, 2.0f, 0.0f))
				.SetAutoKill(false)
				.OnKill(() => seedErrorSequence = null);

			// Each typed character passes through OnValidateInputSeedField before it is inserted.
			seedInputField.onValidateInput = OnValidateInputSeedField;
		}
		
		void OnDestroy()
		{
			seedErrorSequence?.Kill();
		}
		
		
		public void ShowForLevel(LevelDefinition levelDefinition, IMapSettings startSettings, bool backGoesToMapDetail, List<LevelDefinition> customMapList = null, Texture customScreenshot = null)
		{
			maps = customMapList;
			this.customScreenshot = customScreenshot;
			this.backGoesToMapDetail = backGoesToMapDetail;
			
			// The custom screenshot is applied even when the early return below skips the rest.
			if (customScreenshot != null)
			{
				mapItem.SetCustomScreenshot(customScreenshot);
			}

			// If the map and settings match what is already shown, the controls are left alone, so
			// earlier edits on this page are kept.
			if (Equals(shownMap, levelDefinition) && Equals(this.startSettings, startSettings))
			{
				return;
			}
			
			shownMap = levelDefinition;
			this.startSettings = startSettings;

			SetMapInfoOnPage();
			// The difficulty row is always hidden here, so the dropdown branch in
			// ResetSettingsClicked does not run on this path.
			difficultySetting.SetActive(false);
			// Economy maps get the money, happy passengers, upgrades and tiers rows. Narrated
			// story appears only on the Economy map with Uuid "prague". RushHour maps get the seed
			// row and Score maps get the signals row.
			infiniteMoneySetting.SetActive(shownMap.ScoringModel == ScoringModel.Economy);			
			enableNarratedStorySetting.SetActive(shownMap.ScoringModel == ScoringModel.Economy && shownMap.Uuid == "prague");
			enableHappyPassengersSetting.SetActive(shownMap.ScoringModel == ScoringModel.Economy);
			allUpgradesSetting.SetActive(shownMap.ScoringModel == ScoringModel.Economy);
			allTiersSetting.SetActive(shownMap.ScoringModel == ScoringModel.Economy);
			seedSetting.SetActive(shownMap.ScoringModel == ScoringModel.RushHour);
			signalsConstructionAllowedSetting.SetActive(shownMap.ScoringModel == ScoringModel.Score);
			
			// DLC ownership is checked on every show. Without the DLC, the hint text is shown and
			// the checkbox cannot be used.
			happyPassengersDlcOwned = Context.Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.HappyPassengers);
			getHappyPassengersText.SetActive(!happyPassengersDlcOwned);
			enableHappyPassengersCheckbox.Interactable = happyPassengersDlcOwned;
   
			ResetSettingsClicked();
		}

		
		/// <summary>
		/// Turning the story on clears the happy passengers checkbox without notify, so
		/// HappyPassengersToggled does not run. That checkbox becomes usable only if the DLC is
		/// owned and the story is off.
		/// </summary>
		public void StoryOfJozicToggled()
		{
			// Each tooltip is enabled only while its option is on.
			canNotBeEnabledWithHp.enabled = enableHappyPassengersCheckbox.IsOn;
			canNotBeEnabledWithSoj.enabled = enableNarratedStoryCheckbox.IsOn;
			
			if (enableNarratedStoryCheckbox.IsOn)
			{
				enableHappyPassengersCheckbox.SetIsOnWithoutNotify(false);
			}

			enableHappyPassengersCheckbox.Interactable = happyPassengersDlcOwned && !enableNarratedStoryCheckbox.IsOn;
		}

		
		public void HappyPassengersToggled()
		{
			canNotBeEnabledWithHp.enabled = enableHappyPassengersCheckbox.IsOn;
			canNotBeEnabledWithSoj.enabled = enableNarratedStoryCheckbox.IsOn;

			if (enableHappyPassengersCheckbox.IsOn)
			{
				enableNarratedStoryCheckbox.SetIsOnWithoutNotify(false);
			}

			enableNarratedStoryCheckbox.Interactable = !enableHappyPassengersCheckbox.IsOn;

			// The preference is saved only for maps other than "prague", so a choice made there
			// does not change the saved default.
			if (shownMap.Uuid != "prague")
			{
				PlayerSettings.SetHappyPassengersEnabledForNewGame(enableHappyPassengersCheckbox.IsOn);
			}
		}

		
		public void ResetSettingsClicked()
		{
			if (difficultySetting.activeSelf)
			{
				// Map difficulty is 1-based and the dropdown is 0-based. For example, Difficulty 3
				// selects index 2, and a Difficulty of 0 or less selects index 1.
				difficultyDropdown.SetValueWithoutNotify(shownMap.Difficulty > 0 ? shownMap.Difficulty - 1 : 1);
			}

			// Starts as DLC ownership and is cleared below if the narrated story row is shown and
			// ticked.
			bool enableHpInteractable = happyPassengersDlcOwned;
			
			if (infiniteMoneySetting.activeSelf)
			{
				infiniteMoneyCheckbox.SetIsOnWithoutNotify(startSettings.InfiniteMoney);
			}		
			
			if (enableNarratedStorySetting.activeSelf)
			{
				enableNarratedStoryCheckbox.SetIsOnWithoutNotify(startSettings.NarratedStoryEnabled);
				enableHpInteractable &= !enableNarratedStoryCheckbox.IsOn;
				enableNarratedStoryCheckbox.Interactable = true;
			}
			
			if (enableHappyPassengersSetting.activeSelf)
			{
				// Happy passengers is ticked only if it is usable, the player is not a first-time
				// player, and the saved preference is on. For example, with the story ticked it
				// stays off.
				enableHappyPassengersCheckbox.SetIsOnWithoutNotify(enableHpInteractable && !PlayerSettings.IsFirstTimePlayer() && PlayerSettings.GetHappyPassengersEnabledForNewGame());
				enableHappyPassengersCheckbox.Interactable = enableHpInteractable;
				enableNarratedStoryCheckbox.Interactable = !enableHappyPassengersCheckbox.IsOn;
			}
			
			
			canNotBeEnabledWithHp.enabled = enableHappyPassengersCheckbox.IsOn;
			canNotBeEnabledWithSoj.enabled = enableNarratedStoryCheckbox.IsOn;
			
			if (allUpgradesSetting.activeSelf)
			{
				allUpgradesCheckbox.SetIsOnWithoutNotify(startSettings.InfiniteMoney);
			}		
			
			if (allTiersSetting.activeSelf)
			{
				allTiersCheckbox.SetIsOnWithoutNotify(startSettings.AllTiersUnlocked);
			}
			
			if (signalsConstructionAllowedSetting.activeSelf)
			{
				signalsConstructionAllowedCheckbox.SetIsOnWithoutNotify(startSettings.SignalsConstructionAllowed);
			}
		}
		

		/// <summary>
		/// Empty text clears lastValidSeed. Otherwise the text is lowercased and parsed by
		/// StringToSeed. On failure it reverts to lastValidSeed and starts the flash, unless the
		/// flash is already playing.
		/// </summary>
		public void SeedFieldChanged()
		{
			if (string.IsNullOrEmpty(seedInputField.text))
			{
				lastValidSeed = null;
				return;
			}

			seedInputField.SetTextWithoutNotify(seedInputField.text.ToLower());

			if (!Utils.StringUtils.StringToSeed(seedInputField.text, out int seed))
			{
				seedInputField.SetTextWithoutNotify(lastValidSeed);

				if (!seedErrorSequence.IsPlaying())
				{
					seedErrorSequence.Restart(true);
				}
				return;
			}

			lastValidSeed = seedInputField.text;
		}

		
		char OnValidateInputSeedField(string text, int charIndex, char addedChar)
		{
			// Typing at index 6 or later, the seventh character onward, starts the flash, but the
			// character is still returned and accepted.
			if (charIndex >= 6 && !seedErrorSequence.IsPlaying())
			{
				seedErrorSequence.Restart(true);
			}

			return addedChar;
		}

		
		/// <summary>
		/// Starts from the shown settings' InitialTime. Only active rows add their values, so
		/// hidden rows leave the builder's defaults. An empty seed field passes null.
		/// </summary>
		public override void NewGameClicked()
		{
			MapStartSettings.MapSettingsBuilder settingsBuilder = new MapStartSettings.MapSettingsBuilder()
				.InitialTime(startSettings.InitialTime);
			
			if (infiniteMoneySetting.activeSelf)
			{
				settingsBuilder = settingsBuilder.InfiniteMoney(infiniteMoneyCheckbox.IsOn);
			}

			if (enableNarratedStorySetting.activeSelf)
			{
				settingsBuilder = settingsBuilder.EnableNarratedStory(enableNarratedStoryCheckbox.IsOn);
			}
			
			if (enableHappyPassengersSetting.activeSelf)
			{
				settingsBuilder = settingsBuilder.EnableHappyPassengers(enableHappyPassengersCheckbox.IsOn);
			}
			
			if (allUpgradesSetting.activeSelf)
			{
				settingsBuilder = settingsBuilder.AllUpgradesUnlocked(allUpgradesCheckbox.IsOn);
			}

			if (allTiersSetting.activeSelf)
			{
				settingsBuilder = settingsBuilder.AllTiersUnlocked(allTiersCheckbox.IsOn);
			}
			
			if (signalsConstructionAllowedSetting.activeSelf)
			{
				settingsBuilder = settingsBuilder.AllSignalsUnlocked(signalsConstructionAllowedCheckbox.IsOn);
			}

			if (seedSetting.activeSelf)
			{
				settingsBuilder = settingsBuilder.RandomGeneratorSeed(!string.IsNullOrEmpty(seedInputField.text)? seedInputField.text : null);
			}

			IMapSettings newStartSettings = settingsBuilder.Build();

			// Resume if game not changed
			if (Deps.CurrentMode == Game.Context.GameMode.Play && 
			    shownMap?.Equals(Deps.LevelController.CurrentLevel?.LevelDefinition)==true && 
			    Deps.LevelController.NewGameStarted && 
			    ReferenceEquals(startSettings, newStartSettings)
			   )
			{
				// Resumes only if the game is in Play mode, the shown map matches the loaded
				// level, a new game was started, and the built settings are the same instance as
				// startSettings.
				Deps.SceneController.ResumeCurrentlyLoadedGame();
			}
			else
			{
				Deps.SceneController.StartNewGameWithoutReloadingScene(shownMap, newStartSettings, true);
			}
		}

		
		/// <summary>
		/// Returns to map detail with the same map, settings, list and screenshot that ShowForLevel
		/// received, or else closes the overlay.
		/// </summary>
		public void BackClicked()
		{
			if (backGoesToMapDetail)
			{
				Deps.MenuController.GameMenu.ShowMapDetail(shownMap, startSettings, maps, customScreenshot);
			}
			else
			{
				Deps.MenuController.GameMenu.CloseOverlayPage();
			}
		}
	}
}
