/*
 * Passes wheel scrolling to the closest other ScrollRect among this object's parents, and scrolls
 * itself only when none exists.
 */
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIElements
{
	public class RelayUpScrollRect : ScrollRect
	{
		public override void OnScroll(PointerEventData data)
		{
			var scrollRect = gameObject.GetComponentsInParent<ScrollRect>().FirstOrDefault(c => c != this);

			if (scrollRect == null)
				base.OnScroll(data);
			else
				scrollRect.OnScroll(data);
		}
	}
}
