/*
 * Pooled row showing one train's reporting number, first scheduled time and station, with
 * highlight elements shown while the train is highlighted or selected. Hovering toggles the
 * train's highlight, and a click opens its bottom bar. Events are handled only while the row is
 * enabled. A row whose train has no first scheduled visit returns itself to the pool. When the
 * train or the hint's visibility changes, the horizontal layout is recalculated a frame later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Context;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Train;
using Pool;
using TMPro;
using UIElements.Layout;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Utils;
using Ctx = Game.Context.Ctx;

namespace Game.Hud.Schedule
{
	public class UpcomingTrain : PooledObject, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		[SerializeField]
		private TextMeshProUGUI trainName;
		[SerializeField]
		private TextMeshProUGUI arrivalTime;
		[SerializeField]
		private StationSignUi stationSign;
		[SerializeField]
		private GameObject highlightElements;
		[SerializeField]
		private GameObject selectTrainKeybind;
		[SerializeField]
		private HugContentLayout hugContentLayout;
		[SerializeField]
		private FMODUnity.StudioEventEmitter clickAudio;

		private bool selectTrainKeybindShown;
		/// <summary>
		/// Write-only. Setting the current value does nothing; any other value re-evaluates the
		/// hint visibility.
		/// </summary>
		public bool SelectTrainKeybindShown {
			set {
				if (selectTrainKeybindShown == value)
				{
					return;
				}

				selectTrainKeybindShown = value;
				SetTrainKeybindVisibility();
			}
		}
		public Train.Train Train { get; private set; }

		private void Awake()
		{
			// Starts hidden, so the first visibility check compares against an inactive hint.
			selectTrainKeybind.SetActive(false);
		}

		public void SetTrain(Train.Train train)
		{
			// Reassigning the same train does nothing, so the list can call this on every refresh
			// without redrawing or replaying the shake.
			if (train == Train)
			{
				return;
			}

			Train = train;
			UpdateInfo();
			SetTrainKeybindVisibility();

			// Completes any running tween on the label first, so each shake starts from the final
			// scale. SetLink ties the new tween to this GameObject.
			trainName.rectTransform.DOComplete();
			trainName.rectTransform.DOShakeScale(0.2f, 0.2f, 2, 90)
				.SetLink(gameObject)
				.Play();
			StartCoroutine(CalculateSizeLate());
		}

		private void OnEnable()
		{
			// Mirrored in OnDisable, so a disabled pooled row receives no events.
			Ctx.Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
			Ctx.Deps.EventManager.TrainSelectedStateChanged += OnTrainHighlightChanged;
			Ctx.Deps.EventManager.TrainHighlightedStateChanged += OnTrainHighlightChanged;
			Ctx.Deps.EventManager.LocalizationChanged += OnLocalizationChanged;
			Ctx.Deps.EventManager.CurrentControlSchemeChanged += OnControlSchemeChanged;
		}

		private void OnDisable()
		{
			Ctx.Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
			Ctx.Deps.EventManager.TrainSelectedStateChanged -= OnTrainHighlightChanged;
			Ctx.Deps.EventManager.TrainHighlightedStateChanged -= OnTrainHighlightChanged;
			Ctx.Deps.EventManager.LocalizationChanged -= OnLocalizationChanged;
			Ctx.Deps.EventManager.CurrentControlSchemeChanged -= OnControlSchemeChanged;
		}

		private void OnControlSchemeChanged(string currentControlScheme, string previousControlScheme)
		{
			StartCoroutine(LateControlSchemeChangedCallback());
		}

		private IEnumerator LateControlSchemeChangedCallback()
		{
			yield return null;
			SetTrainKeybindVisibility();
		}

		private void OnTrainScheduleChanged(Train.Train train, IEnumerable<Game.Schedule.StationVisit> a, TimeSpan? __)
		{
			if (train != Train)
			{
				return;
			}
			UpdateInfo();
		}

		private void OnTrainHighlightChanged(Train.Train train)
		{
			if (train != Train)
			{
				return;
			}
			UpdateInfo();
		}

		private void OnLocalizationChanged(Locale locale)
		{
			UpdateInfo();
		}

		private void UpdateInfo()
		{
			// Train must be set before this runs. Without a first scheduled visit the row goes
			// back to the pool, and its labels keep their old text.
			if (Train.FirstScheduled == null)
			{
				ReturnToPool();
				return;
			}
			trainName.text = Train.ReportingNumber;
			arrivalTime.text = StringUtils.TimeHHMM(Train.FirstScheduled.From);
			stationSign.SetStationVisit(Train.FirstScheduled);
			highlightElements.SetActiveWithCheck(Train.IsHighlighted || Train.IsSelected);
		}

		private void SetTrainKeybindVisibility()
		{
			var oldActive = selectTrainKeybind.activeSelf;
			// Shown only when requested, which the list does for its first row, and for any
			// control scheme other than Keyboard. Layout is redone only when the active state
			// flips.
			selectTrainKeybind.SetActiveWithCheck(selectTrainKeybindShown && Ctx.Deps.InputController.CurrentControlScheme != "Keyboard");
			if (selectTrainKeybind.activeSelf != oldActive)
			{
				StartCoroutine(CalculateSizeLate());
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			Train.IsHighlighted = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			Train.IsHighlighted = false;
		}

		/// <summary>
		/// eventData is unused, so the list can call this with null. The highlight is cleared
		/// before the bottom bar opens.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			clickAudio.Play();
			Train.IsHighlighted = false;
			Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(Train));
		}

		private IEnumerator CalculateSizeLate()
		{
			// has to be called a frame later otherwise some labels don not update
			yield return null;
			// Preferred widths are calculated before they are applied.
			hugContentLayout.CalculateLayoutInputHorizontal();
			hugContentLayout.SetLayoutHorizontal();
		}
	}
}
