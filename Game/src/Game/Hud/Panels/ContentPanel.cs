/*
 * Shows one view at a time inside this panel. It hides every VisibilityPanel child found at Awake,
 * then shows the requested view, and can optionally resize the panel to fit that view.
 */
using System.Collections;
using Game.Controller;
using UnityEngine;

namespace Game.Hud.Panels
{
	public class ContentPanel : AbstractUiView
	{
		private VisibilityPanel[] panels;
		
		public bool ControlSizeAutomatically = true;

		protected override void Awake()
		{
			base.Awake();
			panels = GetComponentsInChildren<VisibilityPanel>();
		}

		public void ShowContent(AbstractUiView content)
		{
			if (ControlSizeAutomatically)
			{
				StartCoroutine(UpdateSizeLate(content));
			}

			foreach (var visibilityPanel in panels)
			{
				visibilityPanel.Hide();
			}

			content.Show();
		}

		public IEnumerator UpdateSizeLate(AbstractUiView content)
		{
			yield return new WaitForEndOfFrame();
			// Runs at the end of the frame and adds a 100-unit margin on each axis, e.g. a content
			// sizeDelta of 400x300 gives the panel 500x400.
			RectTransform.sizeDelta = content.RectTransform.sizeDelta + new Vector2(100, 100);
		}

		public void HideAll()
		{
			foreach (var visibilityPanel in panels)
			{
				visibilityPanel.Hide();
			}
		}
	}
}
