/*
 * Draws a track path placeable with a LineRenderer, either all at once or growing along the path
 * through a linear DOTween tween. The animation first measures every segment, then tweens a
 * travelled length from zero to the total. On each update it shows the points already passed plus
 * one point placed inside the current segment.
 */
using DG.Tweening;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables {
	public class TrackPathView : BoardPlaceable {
		[SerializeField]
		protected LineRenderer LineRenderer;

		protected ITrackPathPlaceable placeable;

		private float totalLength;
		private float[] segmentLengths;

		public override void SetPlaceable(IPlaceable placeable) {
			base.SetPlaceable(placeable);
			this.placeable = (ITrackPathPlaceable) placeable;
			// Clears any line left on this view by an earlier placeable.
			LineRenderer.positionCount = 0;
		}

		public override void Refresh() {
			base.Refresh();
			LineRenderer.startColor = LineRenderer.endColor = placeable.Color;
			LineRenderer.sortingOrder = placeable.SortOrder;
			LineRenderer.startWidth = LineRenderer.endWidth = placeable.Width;
			if(!placeable.Animate) {
				var points = placeable.ScaledGridPoints;
				LineRenderer.positionCount = points.Length;
				LineRenderer.SetPositions(points);
			}else{
				AnimateTrackPathDisplay(7);
			}
		}
		
		/// <summary>
		/// n points give n-1 segment lengths; null, empty or single-point input gives no segments
		/// and a total of zero.
		/// </summary>
		private void ComputeLengths(Vector3[] points) {
			totalLength = 0f;
			if (points == null || points.Length == 0) {
				segmentLengths = new float[0];
				return;
			}
			
			segmentLengths = new float[points.Length - 1];
			for (int i = 0; i < points.Length - 1; i++) {
				segmentLengths[i] = Vector3.Distance(points[i], points[i + 1]);
				totalLength += segmentLengths[i];
			}
		}

		private void AnimateTrackPathDisplay(float constantSpeed) {
			ComputeLengths(placeable.ScaledGridPoints);
			// Speed is in thousands of units per second: at speed 7 a path of 3500 units takes 0.5
			// seconds.
			float duration = totalLength / (constantSpeed * 1000f);
			float currentLength = 0f;
			DOTween.To(() => currentLength, x => {
						currentLength = x;
					}, totalLength, duration)
				.OnUpdate(() => UpdateLineRenderer(currentLength))
				.SetEase(Ease.Linear)
				.Play();
		}

		private void UpdateLineRenderer(float currentLength) {
			var points = placeable.ScaledGridPoints;
			// Once the tween reaches the total, the full line is drawn.
			if (currentLength >= totalLength) {
				LineRenderer.positionCount = points.Length;
				LineRenderer.SetPositions(points);
				return;
			}

			int segmentIndex = 0;
			float remainingLength = currentLength;
			
			// Subtracts each segment's length until the remainder falls inside one. For lengths 10
			// and 20 and currentLength 15, the remainder 5 lands in segment 1, so three positions
			// are drawn: points 0 and 1, then a point a quarter of the way to point 2.
			for (int i = 0; i < segmentLengths.Length && remainingLength > 0; remainingLength -= segmentLengths[i], i++) {
				if (remainingLength < segmentLengths[i]) {
					segmentIndex = i;
					break;
				}
			}

			LineRenderer.positionCount = segmentIndex + 2;

			for (int i = 0; i <= segmentIndex; i++) {
				LineRenderer.SetPosition(i, points[i]);
			}

			if (segmentIndex < points.Length - 1) {
				var lastPoint = points[segmentIndex];
				var nextPoint = points[segmentIndex + 1];
				var lerpFactor = remainingLength / segmentLengths[segmentIndex];
				var lerpedPoint = Vector3.Lerp(lastPoint, nextPoint, lerpFactor);
				LineRenderer.SetPosition(segmentIndex + 1, lerpedPoint);
			}
		}
	}
}
