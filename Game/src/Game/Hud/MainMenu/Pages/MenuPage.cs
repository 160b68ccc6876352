/*
 * Base class for main-menu pages. It provides empty virtual show and hide hooks and works out
 * which GameObject gets input focus first. GetPageFirstSelected first tries
 * GetCalculatedFirstSelected, which by default returns the sub-page choice when sub-tabs exist,
 * and then the page's own FirstSelected. GetSubPageFirstSelected first tries the subclass hook and
 * then the active sub-tab's FirstSelected. Both log a message and return null when nothing usable
 * is found.
 */
using Game.Controller;
using Game.Level;
using UIElements;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.MainMenu.Pages
{
	public class MenuPage : AbstractUiView
	{
		[Header("Tab configuration")]
		public SubTabLayer	SubTabConfiguration;

		public Selectable	FirstSelected;

		public virtual void ShowPage()
		{
		
		}

		public virtual void HidePage()
		{
		
		}

		public virtual void ShowSubPage(int subPageIndex)
		{
			GameObject firstSelectable = GetSubPageFirstSelected();
			if (firstSelectable != null)
			{
				// If Deps is null, the navigation call is skipped.
				Deps?.InputController.SetNavigationIfActive(firstSelectable);
			}
		}
		
		public virtual void HideSubPage(int subPageIndex)
		{
		
		}

		public virtual bool CanClosePage()
		{
			return true;
		}

		public virtual void RefreshPage()
		{
		
		}

		public GameObject GetPageFirstSelected()
		{
			GameObject calculatedFirstSelected = GetCalculatedFirstSelected();
			if (calculatedFirstSelected != null)
			{
				return calculatedFirstSelected;
			}

			// A fallback selectable must be enabled and active in the hierarchy, so a hidden
			// control never gets focus.
			if (FirstSelected != null &&
			    FirstSelected.isActiveAndEnabled &&
			    FirstSelected.gameObject.activeInHierarchy)
			{
				return FirstSelected.gameObject;
			}
			
			Debug.Log("Page first selected not found, navigation will be incorrect");
			return null;
		}

		public virtual GameObject GetCalculatedFirstSelected()
		{
			// A page with no sub-tabs returns null here, which leads to the FirstSelected
			// fallback.
			if (SubTabConfiguration.SubTabs.Length > 0)
			{
				return GetSubPageFirstSelected();
			}
		
			return null;
		}

		public GameObject GetSubPageFirstSelected()
		{
			GameObject calculatedFirstSelected = GetCalculatedSubPageFirstSelected();
			if (calculatedFirstSelected != null)
			{
				return calculatedFirstSelected;
			}
			
			if (SubTabConfiguration.ActiveSubTab.FirstSelected != null &&
			    SubTabConfiguration.ActiveSubTab.FirstSelected.isActiveAndEnabled &&
			    SubTabConfiguration.ActiveSubTab.FirstSelected.gameObject.activeInHierarchy)
			{
				return SubTabConfiguration.ActiveSubTab.FirstSelected.gameObject;
			}
		
			Debug.LogWarning("Subpage first selected not found, navigation will be incorrect");
			return null;
		}

		public virtual GameObject GetCalculatedSubPageFirstSelected()
		{
			return null;
		}
	}
}
