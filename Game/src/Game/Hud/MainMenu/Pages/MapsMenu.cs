/*
 * A main-menu page with four sub-tabs, selected by SubTabConfiguration.ActiveSubTabIndex: rush
 * hour maps (0), endless maps (1), timetable maps (2) and tutorials (3). That index picks which
 * list is shown, activated, asked for its first selectable item, or scrolled to keep the selected
 * item in view. Visibility of map details, difficulty and completion is held in three fields and
 * broadcast through Deps.EventManager. Details and difficulty are also saved to PlayerSettings and
 * restored in Awake, while completion is not saved. Selection changes arrive through the
 * LastSelectedUpdated event, which the page listens to only while enabled.
 */
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using Game.Level;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

using Color = UnityEngine.Color;
using Debug = UnityEngine.Debug;
using Hash128 = UnityEngine.Hash128;

namespace Game.Hud.MainMenu.Pages
{
	/// <summary>
	/// Unity also runs Awake, OnEnable and OnDisable in the editor for this component, so restoring
	/// visibility and subscribing to events happen outside play mode too.
	/// </summary>
	[ExecuteInEditMode]
	public class MapsMenu : MenuPage
	{
		[Header("UI Elements")]

		[SerializeField]				ToggleButton		difficultyToggle;
		[SerializeField]				ToggleButton		detailToggle;
		
		[Space]
		
		[SerializeField]				MapList				rushHourMapList;
		[SerializeField]				MapList				endlessMapList;
		[SerializeField]				MapList				timetableMapList;
		[SerializeField]				TutorialList		tutorialList;

		bool detailsShown;
		bool difficultyShown;
		/// <summary>
		/// Starts false on every new instance because it is never read from or written to
		/// PlayerSettings.
		/// </summary>
		bool completionShown;

		
		protected override void Awake()
		{
			base.Awake();
			
			detailsShown = PlayerSettings.GetMapDetailsVisibility();
			difficultyShown = PlayerSettings.GetMapDifficultyVisibility();
			
			// Setting the toggles without notify shows the saved state without raising their
			// change notification.
			detailToggle.SetIsOnWithoutNotify(detailsShown);
			difficultyToggle.SetIsOnWithoutNotify(difficultyShown);

			// Broadcasting the restored values, including completion's default false, lets
			// listeners start in step with the toggles.
			Deps.EventManager.TriggerDetailVisibilityChanged(detailsShown);
			Deps.EventManager.TriggerDifficultyVisibilityChanged(difficultyShown);
			Deps.EventManager.TriggerCompletionVisibilityChanged(completionShown);
		}

		
		protected override void OnEnable()
		{
			base.OnEnable();
			// Subscribing in OnEnable and unsubscribing in OnDisable keeps exactly one handler
			// registered while the page is enabled.
			Deps.EventManager.LastSelectedUpdated += OnLastSelectedUpdated;
		}

		
		protected override void OnDisable()
		{
			base.OnDisable();
			Deps.EventManager.LastSelectedUpdated -= OnLastSelectedUpdated;
		}

		
		/// <summary>
		/// Scrolls the active list so the newly selected item stays visible. A map item selected on
		/// tab 3, or a tutorial item on tabs 0 to 2, throws. A selected object that is neither kind
		/// is ignored.
		/// </summary>
		void OnLastSelectedUpdated()
		{
			if (EventSystem.current.currentSelectedGameObject == null)
			{
				return;
			}
			
			if (EventSystem.current.currentSelectedGameObject.TryGetComponent<MapItem>(out var mapItem))
			{
				switch (SubTabConfiguration.ActiveSubTabIndex)
				{
					case 0:
						rushHourMapList.EnsureSelectedIsVisible(mapItem.RectTransform);
						break;
					case 1:
						endlessMapList.EnsureSelectedIsVisible(mapItem.RectTransform);
						break;
					case 2:
						timetableMapList.EnsureSelectedIsVisible(mapItem.RectTransform);
						break;
					case 3:
						throw new NotImplementedException("Selected map on tutorial page");
					default: throw new IndexOutOfRangeException();
				}
				return;
			}

			if(EventSystem.current.currentSelectedGameObject.TryGetComponent<TutorialItem>(out var tutorialItem))
			{
				switch (SubTabConfiguration.ActiveSubTabIndex)
				{
					case 0:
					case 1:
					case 2:
						throw new NotImplementedException("Selected tutorial on map page");
					case 3:
						// Tutorial items are cast to RectTransform, which throws
						// InvalidCastException if the item's transform is not a RectTransform.
						tutorialList.EnsureSelectedIsVisible((RectTransform)tutorialItem.transform);
						break;
					default: throw new IndexOutOfRangeException();
				};
				return;
			}
		}

		/// <summary>
		/// When this returns null, MenuPage.GetSubPageFirstSelected falls back to the active
		/// sub-tab's FirstSelected.
		/// </summary>
		public override GameObject GetCalculatedSubPageFirstSelected()
		{
			switch (SubTabConfiguration.ActiveSubTabIndex)
			{
				case 0: return rushHourMapList.GetFirstSelectableMapItem();
				case 1: return endlessMapList.GetFirstSelectableMapItem();
				case 2: return timetableMapList.GetFirstSelectableMapItem();
				case 3: return tutorialList.GetFirstSelectableTutorialItem();
				default: throw new IndexOutOfRangeException();
			}
		}
		
		public void ToggleDetails()
		{
			// The new value is saved before it is broadcast, so listeners see the value that will
			// be restored next time.
			detailsShown = !detailsShown;
			PlayerSettings.SetMapDetailsVisibility(detailsShown);
			Deps.EventManager.TriggerDetailVisibilityChanged(detailsShown);
		}
	
		public void ToggleDifficulty()
		{
			difficultyShown = !difficultyShown;
			PlayerSettings.SetMapDifficultyVisibility(difficultyShown);
			Deps.EventManager.TriggerDifficultyVisibilityChanged(difficultyShown);
		}
	
		public void ToggleCompletion()
		{
			completionShown = !completionShown;
			Deps.EventManager.TriggerCompletionVisibilityChanged(completionShown);
		}

		/// <summary>
		/// The base method runs first. The map lists are hidden and then deactivated, while the
		/// tutorial list is only hidden.
		/// </summary>
		public override void HideSubPage(int subPageIndex)
		{
			base.HideSubPage(subPageIndex);
			
			switch (subPageIndex)
			{
				case 0:
					rushHourMapList.Hide();
					rushHourMapList.Deactivate();
					break;
				case 1:
					endlessMapList.Hide();
					endlessMapList.Deactivate();
					break;
				case 2:
					timetableMapList.Hide();
					timetableMapList.Deactivate();
					break;
				case 3:
					tutorialList.Hide();
					break;
				default: throw new IndexOutOfRangeException();
			}
		}

		
		/// <summary>
		/// This override does not call base.ShowSubPage, so the input navigation set there is not
		/// applied here.
		/// </summary>
		public override void ShowSubPage(int subPageIndex)
		{
			switch (subPageIndex)
			{
				case 0:
					rushHourMapList.Show();
					rushHourMapList.Activate();
					break;
				
				case 1:
					endlessMapList.Show();
					endlessMapList.Activate();
					break;
				
				case 2:
					timetableMapList.Show();
					timetableMapList.Activate();
					break;
				
				case 3:
					tutorialList.Show();
					tutorialList.Activate();
					break;
				
				default: throw new IndexOutOfRangeException();
			}
			
			// The two map toggles are shown on the map tabs and hidden only on the tutorial tab.
			difficultyToggle.gameObject.SetActive(subPageIndex != 3);
			detailToggle.gameObject.SetActive(subPageIndex != 3);
		}

		
		/// <summary>
		/// Activates the current tab's list before the base page logic runs. An index outside 0 to
		/// 3 activates nothing here instead of throwing.
		/// </summary>
		public override void ShowPage()
		{
			switch (SubTabConfiguration.ActiveSubTabIndex)
			{
				case 0:
					rushHourMapList.Activate();
					break;
				case 1:
					endlessMapList.Activate();
					break;
				case 2:
					timetableMapList.Activate();
					break;
				case 3:
					tutorialList.Activate();
					break;
			}
			
			base.ShowPage();
		}

		
		/// <summary>
		/// On the tutorial tab, or any index other than 0 to 2, this returns null, so callers must
		/// handle null.
		/// </summary>
		public List<LevelDefinition> GetShownMaps()
		{
			return SubTabConfiguration.ActiveSubTabIndex switch
			{
				0   => rushHourMapList.GetShownMaps(),
				1   => endlessMapList.GetShownMaps(),
				2   => timetableMapList.GetShownMaps(),
				_   => null
			};
		}
	}
}
