/*
 * Maintains the upcoming trains list. It merges trains waiting to spawn with the next timetable
 * trains, drops duplicates and unscheduled trains, sorts them by first scheduled time and maps
 * them onto pooled UpcomingTrain rows. The refresh runs on show, then at most once per 0.1 s of
 * fixed time while no main menu, upgrades or contracts screen is open. A change in row count
 * triggers a layout rebuild one frame later. While the list is shown, an input action clicks its
 * first row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Controller;
using Game.Level;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;
using Ctx = Game.Context.Ctx;

namespace Game.Hud.Schedule
{
	using Time = UnityEngine.Time;

	public class UpcomingTrains : AbstractUiView
	{
		[SerializeField] private UpcomingTrain upcomingTrainPrefab;
		[SerializeField] private RectTransform upcomingTrainsHolder;
		[SerializeField] private GameObject noUpcomingTrainsText;

		[Space]
		[SerializeField] private int numberOfNextTrainsToPrepare = 3;

		[SerializeField] private RectTransform contentRect;

		private const float UpdateInterval = 0.1f;
		/// <summary>
		/// OnUiUpdate skips refreshing until this fixed time, e.g. a refresh at 5.00 blocks further
		/// refreshes until 5.10.
		/// </summary>
		private float nextUpdate;

		private bool hasToForceRefreshed;

		protected override void OnShow()
		{
			base.OnShow();
			UpdateUpcomingTrains();
			// Removed in OnHide, so the shortcut works only while the list is shown.
			Deps.InputActions.GameControls.GeneralBottomBarSelectFirstUpcomingTrain.performed += SelectFirstUpcomingTrain;
			StartCoroutine(ForceRefreshLate());
		}

		protected override void OnHide()
		{
			base.OnHide();
			Deps.InputActions.GameControls.GeneralBottomBarSelectFirstUpcomingTrain.performed -= SelectFirstUpcomingTrain;
		}

		private void SelectFirstUpcomingTrain(InputAction.CallbackContext obj)
		{
			SelectFirstUpcomingTrain();
		}

		protected override void OnUiUpdate()
		{
			base.OnUiUpdate();

			if (Ctx.Deps.MenuController.MainMenuShown || Ctx.Deps.MenuController.SystemUpgradesShown || Ctx.Deps.MenuController.ContractsShown)
			{
				return;
			}

			if (Time.fixedTime < nextUpdate)
			{
				return;
			}

			nextUpdate = Time.fixedTime + UpdateInterval;

			UpdateUpcomingTrains();
		}

		private void UpdateUpcomingTrains()
		{
			var childCount = upcomingTrainsHolder.childCount;

			var trains = new List<Train.Train>(Deps.GameControllers.TrainSpawnController.WaitingTrains);
			// Editor mode passes the current game time to the timetable query; other modes use the
			// overload without it.
			var trainsForTimetable = Deps.CurrentMode == GameMode.Editor ?
				Deps.Timetable.GetNextTrainToPrepare(numberOfNextTrainsToPrepare, Deps.GameControllers.TimeController.CurrentTime).ToList() :
				Deps.Timetable.GetNextTrainToPrepare(numberOfNextTrainsToPrepare).ToList();
			trains.AddRange(trainsForTimetable);

			// A train that is both waiting and next in the timetable appears only once.
			trains = trains.Distinct().ToList();
			trains.RemoveAll(train => train.FirstScheduled == null);
			// Sorts ascending by FirstScheduled.From; the removal above guarantees FirstScheduled
			// is non-null here.
			trains.Sort((trainA, trainB) => TimeSpan.Compare(trainA.FirstScheduled!.From, trainB.FirstScheduled!.From));

			var trainsEnumerator = trains.GetEnumerator();
			var setTrainKeybindShown = false;
			// Existing rows are reused in child order. Only the first row assigned a train gets
			// the keybind hint, and rows beyond the train count are just deactivated.
			foreach (Transform child in upcomingTrainsHolder)
			{
				if (child.TryGetComponent(out UpcomingTrain upcomingTrain))
				{
					// use existing train from pool
					if (trainsEnumerator.MoveNext() && trainsEnumerator.Current != null)
					{
						upcomingTrain.gameObject.SetActiveWithCheck(true);
						upcomingTrain.SelectTrainKeybindShown = !setTrainKeybindShown;
						upcomingTrain.SetTrain(trainsEnumerator.Current);
						setTrainKeybindShown = true;
						if (upcomingTrain.Train != trainsEnumerator.Current)
						{
							hasToForceRefreshed = true;
						}

						continue;
					}

					// disable unused
					upcomingTrain.gameObject.SetActiveWithCheck(false);
				}
			}

			// add more which are pooled
			while (trainsEnumerator.MoveNext())
			{
				var upcomingTrain = upcomingTrainPrefab.GetPooledInstance<UpcomingTrain>(upcomingTrainsHolder);
				// scale up isn't reverted when removing from pool
				upcomingTrain.transform.localScale = new Vector3(1, 1, 1);
				upcomingTrain.SetTrain(trainsEnumerator.Current);
			}

			trainsEnumerator.Dispose();

			// Shown only for an empty list on an Economy-scored level; with no current level it
			// stays hidden.
			noUpcomingTrainsText.SetActiveWithCheck(trains.Count == 0 && Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.Economy);

			if (upcomingTrainsHolder.childCount != childCount)
			{
				hasToForceRefreshed = true;
			}

			if (hasToForceRefreshed)
			{
				hasToForceRefreshed = false;
				StartCoroutine(ForceRefreshLate());
			}
		}

		private void SelectFirstUpcomingTrain()
		{
			// Unused rows are deactivated, so an inactive first row means there is no train to
			// select.
			if (upcomingTrainsHolder.childCount == 0 || !upcomingTrainsHolder.GetChild(0).gameObject.activeSelf)
			{
				return;
			}

			upcomingTrainsHolder.GetChild(0)?.GetComponent<UpcomingTrain>()?.OnPointerClick(null);
		}

		private IEnumerator ForceRefreshLate()
		{
			yield return null;
			LayoutRebuilder.ForceRebuildLayoutImmediate(contentRect);
		}

		private void OnDestroy()
		{
			// Collects all rows into a list before any of them is returned to the pool.
			upcomingTrainsHolder.Cast<Transform>()
				.Select(child => child.GetComponent<UpcomingTrain>())
				.Where(ObjectUtils.NotNull)
				.ToList()
				.ForEach(upcomingTrain => upcomingTrain.ReturnToPool());
		}
	}
}
