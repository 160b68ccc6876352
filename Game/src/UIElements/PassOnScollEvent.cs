/*
 * Forwards every scroll event it receives to the assigned ScrollRect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIElements
{
	public class PassOnScollEvent : MonoBehaviour, IScrollHandler
	{
		[SerializeField] private ScrollRect passedOnObject;

		public void OnScroll(PointerEventData eventData)
		{
			passedOnObject.OnScroll(eventData);
		}
	}
}
