/*
 * Wraps one station visit of a contract leg as a canvas placeable for the contract focus view. It
 * exposes read-only state for the HUD and commands that edit the visit's times and platform and
 * the leg's reversed dispatching. Each edit is handed to the owning contract's shift or platform
 * methods, and then the injected onTimeChanged or onPlatformChanged callback runs so the caller
 * can redraw. Displayed arrival and departure times are the visit's own times plus a fixed display
 * offset, and the "in the past" checks compare those shifted times with the game clock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Contract;
using Game.Context;
using Game.Hud.InGame.InfoPanel;
using Game.Level;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;
using ScoringModel = Game.Level.ScoringModel;

namespace Game.FocusViews.Placeables {
	public class StationVisitPlaceable : AddressablePlaceable, IFocusViewCollisionDynamicPlaceable {
		private readonly StationVisit stationVisit;
		private readonly ContractLeg contractLeg;
		/// <summary>
		/// Added to the visit's From and To for display and for the past and history checks; zero
		/// when the constructor gets null.
		/// </summary>
		private readonly TimeSpan displayOffset;
		/// <summary>
		/// Run after every time edit, and never null, because the constructor puts in a no-op when
		/// none is given.
		/// </summary>
		private readonly Action onTimeChanged;
		private readonly Action onPlatformChanged;
		
		public override bool UsingCanvas => true;

		public bool AlwaysExpanded { get; set; }
		public bool Expanded { get; private set; }

		#region HudData

		public bool CustomContract => contract.IsCustom;

		public Station Station => stationVisit.Station;

		public StationVisit StationVisit => stationVisit;

		public int VisitNumber { get; }

		public TimeSpan DepartureTime => stationVisit.To + displayOffset;

		public TimeSpan ArrivalTime => stationVisit.From + displayOffset;

		public int StopDuration => stationVisit.StopDurationMinutes;

		/// <summary>
		/// Platform numbers of the station's active tracks only, in ascending order.
		/// </summary>
		public List<int> PlatformsNumbers => Station.Tracks.Values.Where(track => track.Active).Select(track => track.Platform.StationNumber).OrderBy(i => i).ToList();

		/// <summary>
		/// Only intermediate visits can be removed, and only while the contract editor focus view
		/// is active.
		/// </summary>
		public bool ShowRemoveVisitButton =>
			stationVisit.RoutingRole == StationVisit.ERoutingRole.Intermediate &&
			Ctx.Deps.FocusViewController.IsFocusViewActive<EditorContractFocusView>();

		public int? SelectedPlatform => stationVisit.Platform?.Platform.StationNumber;

		public bool TargetStationActive => stationVisit.Station.Active;

		public Color StationSignColor => Colors.GetStationColor(stationVisit.Station);
		public Color StationTextColor => !Colors.GetStationColorRequireContrast(stationVisit.Station)
			? Ctx.Deps.Colors.ContentDefaultContrastColor
			: Ctx.Deps.Colors.ContentDefaultColor;

		/// <summary>
		/// Offered only on the leg's first visit, at a station with a coach yard, and only when the
		/// leg's DispatchReversed has a value.
		/// </summary>
		public bool ReversedDispatchingApplicable =>
			contractLeg.DispatchReversed != null &&
			stationVisit == contractLeg.Schedule.First() &&
			stationVisit.Station.CoachYard != null;

		public bool? ReversedDispatchingOn => contractLeg.DispatchReversed;

		public bool IsPassage => stationVisit.NonStop;

		public bool IsTimeModificationAllowed =>
			isTrialOrOffered ||
			Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.BasicContractMgmt);

		public bool IsPlatformModificationAllowed =>
			isTrialOrOffered ||
			Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.PlatformMgmt);

		/// <summary>
		/// True for an active, non-trial contract once the first leg's prepare time, shifted by the
		/// display offset, is earlier than the current game time.
		/// </summary>
		public bool IsTimingFixedByHistoryPreservation =>
			contract.IsActive
			&& contract.Status != ContractStatus.TRIAL
			&& contract.Legs.First().Prototype.PrepareTime + displayOffset < Ctx.Deps.GameControllers.TimeController.CurrentTime;

		public bool MinusStopDurationAllowed => StopDuration > 0;

		/// <summary>
		/// Asks the contract whether moving this visit one minute earlier would need a schedule
		/// fix; always false on the contract's first leg.
		/// </summary>
		public bool ArrivalMinusShiftsPreviousLeg =>
			contractLeg != contract.Legs.First() && contract.ScheduleRequiresFixIfShiftedEarlier(stationVisit, TimeSpan.FromMinutes(-1));

		/// <summary>
		/// Matches the branch in MinusDepartureTime that moves the arrival and earlier visits back
		/// once the stop is at or below its minimum; a missing MinimalDuration counts as zero.
		/// </summary>
		public bool DepartureMinusShiftsPreviousLeg =>
			contractLeg != contract.Legs.First() &&
			stationVisit.StopDuration <= (stationVisit.MinimalDuration ?? TimeSpan.Zero);

		private readonly TimeSpan oneMinute = TimeSpan.FromMinutes(1);
		private readonly TimeSpan tenMinutes = TimeSpan.FromMinutes(10);

		public bool InRushHour => Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour;

		public bool ArrivalIsInThePast =>
			contract.Status != ContractStatus.TRIAL && ArrivalTime < Ctx.Deps.GameControllers.TimeController.CurrentTime;

		public bool DepartureIsInThePast =>
			contract.Status != ContractStatus.TRIAL && DepartureTime < Ctx.Deps.GameControllers.TimeController.CurrentTime;

		/// <summary>
		/// Offered and trial contracts skip the research checks in IsTimeModificationAllowed and
		/// IsPlatformModificationAllowed.
		/// </summary>
		private bool isTrialOrOffered => contract.Status is ContractStatus.OFFERED or ContractStatus.TRIAL;
		
		#endregion

		private Contract.Contract contract => contractLeg.Contract;

		/// <summary>
		/// Null callbacks become no-ops so the edit methods can call them without checks, and a
		/// null display offset becomes zero.
		/// </summary>
		public StationVisitPlaceable(StationVisit stationVisit, int visitNumber, ContractLeg contractLeg, Action onTimeChanged = null, Action onPlatformChanged = null, TimeSpan? displayOffset = null) : base("Assets/Prefabs/Placeables/Focus Views/Station Visit View.prefab"
		) {
			this.stationVisit = stationVisit;
			VisitNumber = visitNumber;
			this.contractLeg = contractLeg;
			this.displayOffset = displayOffset ?? TimeSpan.Zero;
			this.onTimeChanged = onTimeChanged ?? (() => {
			});
			this.onPlatformChanged = onPlatformChanged ?? (() => {
			});
		}

		/// <summary>
		/// When the requested number equals the current one, neither the contract nor the callback
		/// is called; null is passed on to the contract as it is.
		/// </summary>
		public void ChangePlatform(int? platformNumber) {
			if (platformNumber == stationVisit.PlatformNumber) {
				return;
			}

			contract.ChangePlatformAt(stationVisit, platformNumber);
			onPlatformChanged();
		}

		/// <summary>
		/// Negating a bool? leaves null as null, so a leg with no dispatch setting keeps none.
		/// </summary>
		public void DispatchReversedToggled() => contractLeg.DispatchReversed = !contractLeg.DispatchReversed;

		public void PlusArrivalTime(bool tenMinuteChange = false) {
			var change = tenMinuteChange ? tenMinutes : oneMinute;
			PlusArrivalTime(change);
		}

		/// <summary>
		/// Passes the same change for both time arguments of ShiftScheduleAt and then shifts the
		/// following schedule by it too.
		/// </summary>
		public void PlusArrivalTime(TimeSpan change) {
			contract.ShiftScheduleAt(stationVisit, change, change);
			contract.ShiftScheduleAfter(stationVisit, change);
			onTimeChanged();
		}

		public void MinusArrivalTime(bool tenMinuteChange = false) {
			var change = tenMinuteChange ? -tenMinutes : -oneMinute;
			MinusArrivalTime(change);
		}

		/// <summary>
		/// Runs the same shifts as PlusArrivalTime, preceded by ShiftScheduleTransitTimeFix with
		/// the same change.
		/// </summary>
		public void MinusArrivalTime(TimeSpan change) {
			// it would be negative time, therefore it is actually following day
			var arrivalTimeTotalMinutesWithChange = stationVisit.From.Add(change).TotalMinutes; 
			// If the shifted arrival would fall below zero, change is rebuilt as a positive span:
			// for From 00:05 and change -10 min the total is -5, 60 - 5 gives 55 minutes, and
			// change becomes 23:55:00.
			if (arrivalTimeTotalMinutesWithChange < 0) {
				change = TimeSpan.FromMinutes(60).Add(TimeSpan.FromMinutes(arrivalTimeTotalMinutesWithChange));
				change = new TimeSpan(23,change.Minutes,change.Seconds);
			}
			
			contract.ShiftScheduleTransitTimeFix(stationVisit, change);
			contract.ShiftScheduleAt(stationVisit, change, change);
			contract.ShiftScheduleAfter(stationVisit, change);
			onTimeChanged();
		}

		public void PlusStopDuration() => PlusDepartureTime();

		/// <summary>
		/// A zero stop duration does nothing, matching MinusStopDurationAllowed.
		/// </summary>
		public void MinusStopDuration() {
			if (StopDuration == 0) {
				return;
			}

			MinusDepartureTime();
		}
		
		/// <summary>
		/// Uses the raw From without the display offset. A positive gap goes through
		/// PlusArrivalTime, a negative one through MinusArrivalTime with its below-zero handling,
		/// and a zero gap changes nothing.
		/// </summary>
		public void SetArrivalTimeToCurrentTime() {
			var difference = Ctx.Deps.GameControllers.TimeController.CurrentTime - stationVisit.From;
			if (difference.CompareTo(TimeSpan.Zero) > 0) {
				PlusArrivalTime(difference);
			}
			else if (difference.CompareTo(TimeSpan.Zero) < 0) {
				MinusArrivalTime(difference);
			}
		}

		/// <summary>
		/// Only the departure end moves, and the following schedule moves by the same amount, so
		/// the stop gets longer.
		/// </summary>
		public void PlusDepartureTime(bool tenMinuteChange = false) {
			var change = tenMinuteChange ? tenMinutes : oneMinute;
			contract.ShiftScheduleAt(stationVisit, TimeSpan.Zero, change);
			contract.ShiftScheduleAfter(stationVisit, change);
			onTimeChanged();
		}

		/// <summary>
		/// Moves only the departure earlier, then decides whether later visits follow and whether
		/// the whole visit must move back.
		/// </summary>
		public void MinusDepartureTime(bool tenMinuteChange = false) {
			var change = tenMinuteChange ? -tenMinutes : -oneMinute;
			contract.ShiftScheduleAt(stationVisit, TimeSpan.Zero, change);
			// Single throws unless exactly one leg's schedule contains this visit.
			var containingLeg = contract.Legs.Single(leg => leg.Schedule.Contains(stationVisit));
			var shiftFollowing = true;
			// For the last visit of a leg that is not the final one, this visit's arrival is
			// compared with the next leg's first arrival minus this leg's intermission, and a
			// negative gap keeps later visits in place. An empty next leg gives a null gap, which
			// compares false, so shifting goes on.
			if (contract.Legs.Last() != containingLeg && containingLeg.Schedule.Last() == stationVisit) {
				//check whether the next leg does not start too soon after this one
				var nextLegFirstStationVisitFrom = contract.Legs[contract.Legs.IndexOf(containingLeg) + 1].Schedule.FirstOrDefault()?.From;
				var intermission = containingLeg.Intermission;
				TimeSpan? nextTo = nextLegFirstStationVisitFrom - intermission;
				var currentTo = stationVisit.From;
				var timeSpan = nextTo - currentTo;
				if (timeSpan < TimeSpan.Zero) {
					shiftFollowing = false;
				}
			}

			if (shiftFollowing) {
				contract.ShiftScheduleAfter(stationVisit, change);
			}
			if(stationVisit.MinimalDuration == null) {
				Debug.LogWarning($"No minimal duration for {stationVisit}");
			}
			// If the stop is now shorter than its minimum (zero when unset), the arrival also
			// moves back by change and earlier visits shift back, so the visit moves earlier
			// instead of shrinking further.
			if (stationVisit.StopDuration < (stationVisit.MinimalDuration ?? TimeSpan.Zero)) {
				contract.ShiftScheduleAt(stationVisit, change, TimeSpan.Zero);
				contract.ShiftScheduleBefore(stationVisit, change);
			}

			onTimeChanged();
		}

		public void Expand() {
			Expanded = true;
		}
		
		public void Collapse() {
			Expanded = false;
		}

		/// <summary>
		/// Warns only on the first visit of an arrive-type leg, for the currently selected
		/// platform, when its track has no sink; a null number or one missing from Tracks gives
		/// false.
		/// </summary>
		public bool ShowPlatformWarningIcon(int? platformNumber) {
			if (!contractLeg.IsArriveType ||
			    stationVisit != contractLeg.Schedule.FirstOrDefault())
				return false;

			if (!platformNumber.HasValue)
				return false;

			if (!Station.Tracks.ContainsKey(platformNumber.Value))
				return false;

			return SelectedPlatform == platformNumber && !Station.Tracks[platformNumber.Value].HasSink;
		}

		/// <summary>
		/// After removing the visit, the contract focus view is asked to show the leg again so it
		/// draws the shortened schedule.
		/// </summary>
		public void RemoveVisitFromContractSchedule() {
			contractLeg.Schedule.Remove(stationVisit);
			Ctx.Deps.FocusViewController.GetView<AbstractContractFocusView>().ShowLeg(contractLeg);
		}
	}
}
