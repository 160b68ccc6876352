/*
 * Shows a waypoint on the board as a station sign: a sprite, an optional sign background and a
 * single-line station label, all colored from the waypoint's station. Refresh does most of the
 * work: it links the station's marker to this object, shows the invalid-configuration indicator
 * when there is no station, and either starts a looping highlight pulse or applies a fixed color.
 * Highlight and ClearHighlight switch a focus presentation (enlarged sign, LOD 1 sprite, a
 * dedicated material) and grow or restore the collider. While enabled, station color and
 * localization events call Refresh, and clicks either report the station to an active station
 * selection or open the configuration view.
 */
using DG.Tweening;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using TMPro;
using UnityEngine;
using Game.Board;

namespace Game.Building.Waypoint
{
	public class BoardWaypoint : BoardTrackAccessory, IStationBoardMarker
	{
		/// <summary>
		/// A null accessory casts to null, which Refresh and OnPrimaryAction check for.
		/// </summary>
		private Waypoint Waypoint => (Waypoint)TrackAccessory;

		public bool Highlighted { get; private set; }

		bool signEnabled = true;
		/// <summary>
		/// Setting this always calls Refresh, even when the value is unchanged; a disabled sign
		/// shows the non-active color and a half-transparent label.
		/// </summary>
		public bool SignEnabled
		{
			get => signEnabled;
			set
			{
				signEnabled = value;
				Refresh();
			}
		}

		[SerializeField]
		private TMP_Text stationName;

		[SerializeField]
		private SpriteRenderer signBackground;

		[SerializeField] private Material focusPresentationMaterial;
		private const float FocusPresentationScale = 2.5f;
		private bool focusPresentation;
		/// <summary>
		/// The setter returns early on an unchanged value, so scale, sprite and material are only
		/// re-applied on a real change; true scales the sign background by 2.5 on each axis.
		/// </summary>
		public bool FocusPresentation
		{
			get => focusPresentation;
			set
			{
				if (focusPresentation == value) return;
				focusPresentation = value;
				if (signBackground != null)
					signBackground.transform.localScale = value ? Vector3.one * FocusPresentationScale : Vector3.one;
				ApplyFocusPresentationSprite();
				ApplyChevronMaterial();
			}
		}

		/// <summary>
		/// Fallback color, replaced in Awake by the sign background's own color; StopHighlightPulse
		/// always returns the background to it.
		/// </summary>
		Color signBackgroundDefaultColor = new Color(0.082352944f, 0.082352944f, 0.082352944f, 1f);
		DG.Tweening.Sequence highlightSequence;
		Station markerStation;
		Vector2 colliderDefaultSize;
		Vector2 colliderDefaultOffset;

		/// <summary>
		/// One four-element buffer, shared by every instance, that RectWorldBounds fills with the
		/// label's world corners on each call.
		/// </summary>
		private static readonly Vector3[] cornerBuffer = new Vector3[4];

		protected override void Awake()
		{
			base.Awake();
			if (signBackground != null) signBackgroundDefaultColor = signBackground.color;
			// The collider's size and offset are captured before any highlight, so that
			// SetColliderExpanded(false) can restore them.
			if (Collider != null)
			{
				colliderDefaultSize = Collider.size;
				colliderDefaultOffset = Collider.offset;
			}
			// never wrap, always single line
			if (stationName != null)
			{
				stationName.enableWordWrapping = false;
				stationName.overflowMode = TextOverflowModes.Overflow;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			// These handlers are removed in OnDisable with the same method group, so only enabled
			// markers repaint on station color or name changes.
			Ctx.Deps.EventManager.StationColorChanged += Refresh;
			Ctx.Deps.EventManager.StationsLocalizationChanged += Refresh;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			Ctx.Deps.EventManager.StationColorChanged -= Refresh;
			Ctx.Deps.EventManager.StationsLocalizationChanged -= Refresh;
			// Disabling kills any running pulse and resets the sign background color.
			StopHighlightPulse();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			StopHighlightPulse();
			// never clear another marker's station link
			if (markerStation != null && markerStation.WaypointMarker == this)
				markerStation.WaypointMarker = null;
		}

		public void Highlight()
		{
			Highlighted = true;
			// FocusPresentation is set before the collider is expanded, so the measured bounds
			// include the sign background at its enlarged scale.
			FocusPresentation = true;
			SetColliderExpanded(true);
			Refresh();
		}

		public void ClearHighlight()
		{
			Highlighted = false;
			FocusPresentation = false;
			SetColliderExpanded(false);
			Refresh();
		}

		/// <summary>
		/// While highlighted, the collider grows to the union bounds of sign background,
		/// sprite and station label so all of them are clickable. Clearing the highlight
		/// restores the default size and offset. World corners convert the label's
		/// RectTransform to bounds, which are then mapped into collider coordinates.
		/// </summary>
		private void SetColliderExpanded(bool expanded)
		{
			if (Collider == null) return;
			if (!expanded)
			{
				Collider.size = colliderDefaultSize;
				Collider.offset = colliderDefaultOffset;
				return;
			}
			Bounds combined = default;
			bool has = false;
			void Add(Bounds candidate)
			{
				if (!has)
				{
					combined = candidate;
					has = true;
				}
				else combined.Encapsulate(candidate);
			}
			if (signBackground != null) Add(signBackground.bounds);
			if (SpriteRenderer != null) Add(SpriteRenderer.bounds);
			if (stationName != null && !string.IsNullOrEmpty(stationName.text))
				Add(RectWorldBounds(stationName.transform as RectTransform));
			if (!has) return;
			// The union is in world space, but the collider's offset and size are local: the
			// center goes through InverseTransformPoint and each extent is divided by the absolute
			// lossy scale. Example: a union 4 units wide under a lossy x scale of 2 gives a
			// collider width of 2; a scale of about zero keeps the world size rather than dividing
			// by it.
			var lossy = transform.lossyScale;
			Collider.offset = transform.InverseTransformPoint(combined.center);
			Collider.size = new Vector2(
				Mathf.Approximately(lossy.x, 0) ? combined.size.x : combined.size.x / Mathf.Abs(lossy.x),
				Mathf.Approximately(lossy.y, 0) ? combined.size.y : combined.size.y / Mathf.Abs(lossy.y));
		}

		private static Bounds RectWorldBounds(RectTransform rt)
		{
			rt.GetWorldCorners(cornerBuffer);
			// The bounds start as a zero-size box at corner 0 and grow to cover the other three
			// corners.
			var b = new Bounds(cornerBuffer[0], Vector3.zero);
			for (int i = 1; i < cornerBuffer.Length; i++) b.Encapsulate(cornerBuffer[i]);
			return b;
		}

		public override void Refresh()
		{
			base.Refresh();
			if (Waypoint == null) return;
			var stationForRefresh = Waypoint.Station;
			// The indicator is shown exactly when there is no station; in that case the label is
			// emptied and no colors change.
			GameObjectExtensions.SetActiveWithCheck(
				InvalidConfiguration, stationForRefresh == null);
			if (stationForRefresh == null)
			{
				stationName.text = string.Empty;
				return;
			}
			// unlinked markers recover the link
			stationForRefresh.WaypointMarker = this;
			// This remembers the station this marker last claimed, so that OnDestroy releases only
			// its own link.
			markerStation = stationForRefresh;
			var color = Colors.GetStationColor(stationForRefresh);
			// ghost markers keep their ghost appearance: no color change, no pulse
			if (State != VisualState.Ghost)
			{
				if (Highlighted)
				{
					// StartHighlightPulse stops any running sequence first, so every Refresh while
					// highlighted restarts the pulse from its beginning.
					StartHighlightPulse(color);
				}
				else
				{
					StopHighlightPulse();
					SpriteRenderer.color = signEnabled ? color : Ctx.Deps.Colors.NonActiveColor;
				}
			}
			stationName.text = stationForRefresh.Name;
			var textColor = Color.white;
			// The label is white, and only drops to half alpha when the sign is disabled and not
			// highlighted.
			if (!signEnabled && !Highlighted) textColor.a = 0.5f;
			stationName.color = textColor;
		}

		protected override void LodChanged(int newLevel)
		{
			base.LodChanged(newLevel);
			if (Waypoint != null) Refresh();
			// Sprite and material are re-applied after the base LOD change, so a focus
			// presentation keeps its LOD 1 sprite and focus material at every LOD.
			ApplyFocusPresentationSprite();
			ApplyChevronMaterial();
		}

		/// <summary>
		/// In focus presentation the sprite of LOD level 1 (or the highest available)
		/// is used; otherwise the sprite of the current LOD level.
		/// </summary>
		private void ApplyFocusPresentationSprite()
		{
			if (SpriteRenderer == null || Sprites == null || Sprites.Length == 0) return;
			// Example: with three sprites, focus picks index 1 and LOD 2 picks index 2; with one
			// sprite both pick index 0. Only index 2 is drawn at full scale.
			int level = focusPresentation ? Mathf.Min(1, Sprites.Length - 1) : Mathf.Min(LODLevel, Sprites.Length - 1);
			SpriteRenderer.sprite = Sprites[level];
			SpriteRenderer.transform.localScale = level == 2 ? Vector3.one : halfScale;
		}

		/// <summary>
		/// In focus presentation the focus presentation material is used; otherwise the
		/// material of the current LOD level.
		/// </summary>
		private void ApplyChevronMaterial()
		{
			if (SpriteRenderer == null) return;
			// Without a focus material, the focus presentation falls back to the per-LOD material,
			// with the index clamped to the last entry.
			if (focusPresentation && focusPresentationMaterial != null)
			{
				SpriteRenderer.sharedMaterial = focusPresentationMaterial;
				return;
			}
			if (Materials != null && Materials.Length > 0)
				SpriteRenderer.sharedMaterial = Materials[Mathf.Min(LODLevel, Materials.Length - 1)];
		}

		/// <summary>
		/// Highlight pulse: the sign background's color loops between the highlight
		/// color and the station color. Without a sign background the sprite itself pulses.
		/// </summary>
		private void StartHighlightPulse(Color stationColor)
		{
			StopHighlightPulse();
			// Without a sign background, the sprite itself cycles from the station color to the
			// highlight color and back, 0.4 seconds each way; SetLoops(-1) repeats this without
			// end.
			if (signBackground == null)
			{
				SpriteRenderer.color = stationColor;
				highlightSequence = DG.Tweening.DOTween.Sequence()
					.Append(SpriteRenderer.DOColor(Ctx.Deps.Colors.HighlightedColor, 0.4f).SetEase(Ease.InOutSine))
					.Append(SpriteRenderer.DOColor(stationColor, 0.4f).SetEase(Ease.InOutSine))
					.SetLoops(-1)
					.Play();
				return;
			}
			var highlight = Ctx.Deps.Colors.HighlightedColor;
			// With a background, the sprite turns black and the background cycles from the
			// highlight color to the station color and back, 0.5 seconds each way.
			SpriteRenderer.color = Color.black;
			signBackground.color = highlight;
			highlightSequence = DG.Tweening.DOTween.Sequence()
				.Append(signBackground.DOColor(stationColor, 0.5f).SetEase(Ease.InOutSine))
				.Append(signBackground.DOColor(highlight, 0.5f).SetEase(Ease.InOutSine))
				.SetLoops(-1)
				.Play();
		}

		private void StopHighlightPulse()
		{
			if (highlightSequence != null)
			{
				// Killing the tween leaves colors wherever they stopped, so the background is
				// reset here; the sprite color is left for Refresh to set.
				highlightSequence.Kill();
				highlightSequence = null;
			}
			if (signBackground != null)
				signBackground.color = signBackgroundDefaultColor;
		}

		public override bool OnPrimaryAction()
		{
			Station stationForPrimary = Waypoint?.Station;
			// While a station is being picked, the click is reported as this station and false is
			// returned without running the base action.
			if (stationForPrimary != null && Ctx.Deps.SelectionController.IsSelectingStation)
			{
				Ctx.Deps.SelectionController.StationClicked(stationForPrimary);
				return false;
			}

			return base.OnPrimaryAction();
		}

		public override bool OnConfigureAction()
		{
			// Opens the configuration view for this waypoint and returns true.
			Ctx.Deps.FocusViewController.ShowView<Waypoint>(new WaypointConfigurationFocusView(), Waypoint);
			return true;
		}
	}
}
