/*
 * Spins this UI element clockwise at 200 degrees per second, independent of frame rate through
 * deltaTime.
 */
using UnityEngine;

namespace Game.Hud
{
	using Time = UnityEngine.Time;

	public class CircleLoader : MonoBehaviour
	{
		private float rotateSpeed = 200f;
		private RectTransform rectComponent;

		private void Start()
		{
			rectComponent = GetComponent<RectTransform>();
		}

		private void Update()
		{
			rectComponent.Rotate(0f, 0f, -rotateSpeed * Time.deltaTime);
		}
	}
}
