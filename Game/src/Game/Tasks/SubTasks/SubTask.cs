using Game.Board;
using Game.Context;
using Game.Narrations;
using MessagePack;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Tasks.SubTasks
{
	using Time = UnityEngine.Time;

	public abstract class SubTask
	{
		/// <summary>
		/// Handles returned by NarrationController.Play. Null means none is active, and clearing a
		/// handle lets that narration play again later.
		/// </summary>
		protected Narration startNarration;
		protected Narration repeatNarration;
		protected Narration endNarration;
		protected abstract string LsKey { get; }

		public string Description { get; private set; }
		public string ActionToDo { get; private set; }
		/// <summary>
		/// Prefix for the default narration keys. With null, the three Get*Narration methods return
		/// null.
		/// </summary>
		public virtual string NarrationKey { get { return null; } }
		public virtual bool HasNarrationStart { get { return false; } }
		public virtual bool HasNarrationRepeat { get { return false; } }
		public virtual bool HasNarrationEnd { get { return false; } }
		/// <summary>
		/// Seconds of real time rather than game time, because schedules use
		/// Time.realtimeSinceStartup, which ignores time scaling.
		/// </summary>
		protected virtual float TimeBetweenStartAndRepeatNarration { get { return 1.5f; } }
		protected virtual float TimeBetweenRepeatNarrations { get { return 30; } }
		/// <summary>
		/// Starts as Suspended, the enum's zero value, until the first evaluation.
		/// </summary>
		SubTaskStatus status;

		public SubTaskStatus Status
		{
			get { return status; }
			private set
			{
				if (SlowTime && status == SubTaskStatus.ToDo && IsFinalState(value))
					Ctx.Deps.GameControllers?.TimeController.TimeNormal();
				status = value;
			}
		}

		public virtual bool RequiresAction { get { return true; } }
		public virtual bool SuspendedByPreceding { get { return false; } }
		public virtual bool DisplayTagWhenSuspended { get { return true; } }

		public virtual bool DisplayTagWhenDone { get { return true; } }

		protected virtual bool DoneWhenPrincipalGoalFulfilled
		{
			get { return false; }
		}

		public bool FirstToDo { get; private set; }

		public virtual InputAction FirstInputAction
		{
			get { return Ctx.Deps.InputActions.GameControls.PrimaryAction; }
		}

		public virtual InputAction SecondInputAction
		{
			get { return null; }
		}

		public abstract IFocusable GameBoardAreaToTag { get; }
		public abstract GameObject UiElementToTag { get; }
		public virtual Vector3 ExternalIconOffset { get; } = Vector3.zero;
		public virtual int SecondActionBindingIndex { get { return 0; } }
		public virtual bool ShowSecondKeyBindOnKeyboard { get { return false; } }
		public virtual bool ShowSecondKeyBindOnGameBad { get { return true; } }
		public virtual bool WithHighlighter { get { return true; } }
		public bool SlowTime { get; set; } = true;

		public enum SubTaskStatus
		{
			Suspended,
			ToDo,
			Fulfilled,
			Done,
			Erroneous
		}

		public enum TaskIconPlacement
		{
			Above,
			Below
		}

		public TaskIconPlacement IconIconPlacement = TaskIconPlacement.Below;

		protected void SetDescription(params object[] args)
		{
			// Looks up LsKey plus "_desc" in the tutorial table, for example
			// subtask_switch_introduction_desc, and stores the text after ReplaceHighlight. args
			// are passed through to the string fill.
			var ls =
				new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, LsKey + "_desc");
			ls.FillLocalizedStringOnce(s => Description = StringUtils.ReplaceHighlight(s), args);
		}

		protected void SetActionToDo(params object[] args)
		{
			var ls = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, LsKey + "_todo");
			ls.FillLocalizedStringOnce(s => ActionToDo = StringUtils.ReplaceHighlight(s), args);
		}

		public bool IsOk()
		{
			return Status == SubTaskStatus.Done || Status == SubTaskStatus.Fulfilled;
		}

		public bool IsFinal()
		{
			return IsFinalState(Status);
		}

		static bool IsFinalState(SubTaskStatus status)
		{
			return (status == SubTaskStatus.Done || status == SubTaskStatus.Erroneous);
		}

		public void OnPrincipalGoalFulfilled()
		{
			// Only latched here and takes effect at the next GetOrEvaluateState. Apart from
			// LoadBase restoring a saved value, nothing here sets it back to false.
			principalGoalFulfilled = true;
		}

		public void OnPrincipalGoalFailed()
		{
			principalGoalFailed = true;
		}

		public SubTaskStatus GetOrEvaluateState(bool anyPreviousToDo)
		{
			// Done and Erroneous are sticky: once either is reached, the subclass is no longer
			// asked.
			if (IsFinal())
				return Status;

			var lastStatus = Status;
			Status = EvaluateState(anyPreviousToDo);
			if (Status == SubTaskStatus.ToDo && lastStatus == SubTaskStatus.Suspended)
				StopNarrationsButEnd();
			if (principalGoalFailed)
				Status = SubTaskStatus.Erroneous;
			else if (DoneWhenPrincipalGoalFulfilled && principalGoalFulfilled)
				Status = SubTaskStatus.Done;
			else if (Status != SubTaskStatus.Erroneous && SuspendedByPreceding && anyPreviousToDo)
				Status = SubTaskStatus.Suspended;

			FirstToDo = !anyPreviousToDo && Status == SubTaskStatus.ToDo;

			// Covers Done, Erroneous and Fulfilled. Start and repeat audio stop, and the end
			// narration plays unless the status is Erroneous. The endNarration null check keeps
			// later evaluations from playing it again.
			if (IsFinal() || IsOk())
			{
				StopNarrationsButEnd();

				if (Status != SubTaskStatus.Erroneous && HasNarrationEnd && endNarration == null)
					endNarration = Ctx.Deps.NarrationController.Play(GetEndNarration());
			}
			else
			{
				StopEndNarration();
				if (FirstToDo)
					PlayNarrationsButEnd();
			}

			return Status;
		}

		void PlayNarrationsButEnd()
		{
			if (HasNarrationStart)
			{
				if (startNarration == null)
				{
					startNarration = Ctx.Deps.NarrationController.Play(GetStartNarration());
					nextRepeatNarrationTime = null;
				}
				else if (startNarration.Finished)
				{
					// The ?? keeps the first scheduled time, so further calls while waiting do not
					// push it back.
					nextRepeatNarrationTime = nextRepeatNarrationTime ?? Time.realtimeSinceStartup +
						TimeBetweenStartAndRepeatNarration;
				}
			}
			else
			{
				// Without a start narration, the first repeat is due immediately.
				nextRepeatNarrationTime = nextRepeatNarrationTime ?? Time.realtimeSinceStartup;
			}

			// A null time never fires. Repeats are also held while the main menu is shown; the due
			// time stays as it is, so the repeat plays at the first evaluation after the menu
			// closes.
			if (HasNarrationRepeat)
				if (nextRepeatNarrationTime <= Time.realtimeSinceStartup && nextRepeatNarrationTime != null &&
					!Ctx.Deps.MenuController.MainMenuShown)
				{
					repeatNarration = Ctx.Deps.NarrationController.Play(GetRepeatNarration());
					nextRepeatNarrationTime = Time.realtimeSinceStartup + TimeBetweenRepeatNarrations;
				}
		}

		void StopEndNarration()
		{
			if (endNarration != null)
			{
				// StopPlaying takes no narration argument, so it is called only while this one has
				// not finished. Marking it Finished and clearing the handle lets a later final
				// state play the end narration again.
				if (!endNarration.Finished)
					Ctx.Deps.NarrationController.StopPlaying();

				endNarration.Finished = true;
				endNarration = null;
			}
		}

		void StopNarrationsButEnd()
		{
			if (repeatNarration != null)
			{
				// Stops playback only if this narration is the one playing, so another narration
				// is not cut off.
				if (Ctx.Deps.NarrationController.IsPlaying(repeatNarration))
					Ctx.Deps.NarrationController.StopPlaying();
				repeatNarration.Finished = true;
				repeatNarration = null;
			}

			// Clearing the schedule makes the repeat cycle restart from the start narration's
			// finish the next time.
			nextRepeatNarrationTime = null;

			if (startNarration != null)
			{
				if (Ctx.Deps.NarrationController.IsPlaying(startNarration))
					Ctx.Deps.NarrationController.StopPlaying();
				startNarration.Finished = true;
				startNarration = null;
			}
		}

		/// <summary>
		/// Subclasses that override this must call the base to stop this subtask's audio.
		/// </summary>
		public virtual void OnDestroy()
		{
			StopNarrationsButEnd();
			StopEndNarration();
		}

		protected abstract SubTaskStatus EvaluateState(bool anyPreviousToDo);

		public abstract SavedSubTaskState GetSavedState();

		protected virtual NarrationDefinition GetStartNarration()
		{
			// Keys are NarrationKey plus _start, _repeat or _end. The second constructor argument
			// is true for start and end and false for repeat.
			return NarrationKey != null ? new NarrationDefinition(NarrationKey + "_start", true) : null;
		}

		protected virtual NarrationDefinition GetRepeatNarration()
		{
			return NarrationKey != null ? new NarrationDefinition(NarrationKey + "_repeat", false) : null;
		}

		protected virtual NarrationDefinition GetEndNarration()
		{
			return NarrationKey != null ? new NarrationDefinition(NarrationKey + "_end", true) : null;
		}

		public bool IsNarrationEndPlaying()
		{
			// True only while the end narration is active: it was created, has not finished and
			// has not been dequeued.
			return HasNarrationEnd && endNarration != null && !endNarration.Finished && !endNarration.Dequeued;
		}


		private bool onceFulfilled;
		/// <summary>
		/// Real-time point at which the next repeat narration is due; null means none is scheduled.
		/// </summary>
		private float? nextRepeatNarrationTime;
		private bool principalGoalFulfilled;
		private bool principalGoalFailed;


		/// <summary>
		/// Each MessagePack union tag maps a number to one concrete state type. Saved data stores
		/// the number, so changing or reusing a number would make existing saves load as a
		/// different type.
		/// </summary>
		[System.Serializable]
		[Union(0, typeof(AcceptContractSubTask.AcceptContractSubTaskState))]
		[Union(1, typeof(AcceptOrDeclineTrailTrainContractSubTask.AcceptOrRejectTrailTrainContractSubTaskState))]
		[Union(3, typeof(BuildClickSubTask.BuildEndClickSubTaskState))]
		[Union(5, typeof(CameraMoveSubTask.CameraMoveSubTaskState))]
		[Union(6, typeof(CameraZoomSubTask.CameraZoomSubTaskState))]
		[Union(7, typeof(CheckTimetableSubtask.CheckTimetableSubtaskState))]
		[Union(8, typeof(ClickBuyAutoblockButtonSubTask.ClickBuyAutoblockButtonSubTaskState))]
		[Union(9, typeof(ClickBuyPlatformButtonSubTask.ClickBuyPlatformButtonSubTaskState))]
		[Union(10, typeof(ClickShopButtonSubTask.ClickShopButtonSubTaskState))]
		[Union(11, typeof(ClickTrainCircleSubTask.ClickTrainCircleSubTaskState))]
		[Union(12, typeof(ClickUpgradeButtonSubtask.ClickUpgradeButtonSubtaskState))]
		[Union(13, typeof(CloseBuildMenuSubTask.CloseBuildMenuSubTaskState))]
		[Union(14, typeof(CloseUpgradesPanelSubtask.CloseUpgradesPanelSubtaskState))]
		[Union(15, typeof(ConnectStationsSubTask.ConnectStationsSubTaskState))]
		[Union(16, typeof(CreateRouteSubTask.SavedCreateRouteSubTask))]
		[Union(17, typeof(DispatchTrainOnTimeSubTask.DispatchTrainOnTimeSubTaskState))]
		[Union(18, typeof(EnableAutoAcceptTrainsOnStationSubtask.EnableAutoAcceptTrainsOnStationSubtaskState))]
		[Union(19, typeof(FindContractSubTask.FindContractSubTaskState))]
		[Union(21, typeof(GainRedResearchPointsSubtask.GainRedResearchPointsSubtaskState))]
		[Union(22, typeof(GainResearchGreenPointsSubtask.GainResearchGreenPointsState))]
		[Union(23, typeof(GetMoneySubTask.GetMoneySubTaskState))]
		[Union(25, typeof(LeftClickAutoSignalSubTask.LeftClickAutoSignalSubTaskState))]
		[Union(26, typeof(NoticeAutoAcceptTrainsCheckboxSubtask.NoticeAutoAcceptTrainsCheckboxSubtaskState))]
		[Union(27, typeof(NoticeItemInConstructionMenuSubTask.NoticeItemInConstructionMenuSubTaskState))]
		[Union(29, typeof(OpenBuildMenuSubTask.OpenBuildMenuSubTaskState))]
		[Union(31, typeof(OpenStationDetailSubTask.OpenStationDetailSubTaskState))]
		[Union(32, typeof(OpenStationPanelSubtask.OpenStationPanelSubtaskState))]
		[Union(33, typeof(OpenUpgradesPanelSubtask.OpenUpgradesPanelSubtaskState))]
		[Union(35, typeof(PlayWakefieldMapSubTask.PlayWakefieldMapSubTaskState))]
		[Union(36, typeof(PracticeRoutingIndependentlySubtask.PracticeRoutingIndependentlySubtaskState))]
		[Union(37, typeof(ReverseTrainSubTask.ReverseTrainSubTaskState))]
		[Union(38, typeof(RouteUsingAutoSignalSubTask.RouteUsingAutoSignalSubTaskState))]
		[Union(39, typeof(RunTrailTrainSubTask.RunTrailTrainSubTaskState))]
		[Union(40, typeof(SelectBuildingItemSubTask.SelectBuildingItemSubTaskState))]
		[Union(41, typeof(SelectPlatformSubTask.SelectPlatformSubTaskState))]
		[Union(42, typeof(SelectUpgradeSubtask.SelectUpgradeSubtaskState))]
		[Union(43, typeof(SetSwitchSubTask.SetSwitchSubTaskState))]
		[Union(44, typeof(SignalChangeStateSubTask.SignalChangeStateSubTaskState))]
		[Union(45, typeof(SignalIntroductionSubtask.SignalIntroductionSubtaskState))]
		[Union(46, typeof(SwitchIntroductionSubtask.SwitchIntroductionSubtaskState))]
		[Union(47, typeof(UnlockAutoAcceptTrainsUpgradeSubtask.UnlockAutoAcceptTrainsUpgradeSubtaskState))]
		[Union(48, typeof(WaitForArrivalSubTask.WaitForArrivalSubTaskState))]
		[Union(49, typeof(WaitForDepartureSubTask.WaitForDepartureSubTaskState))]
		[Union(50, typeof(WaitForTimeSubTask.WaitForTimeSubTaskState))]
		[Union(52, typeof(SelectBuildTrackSubTask.SelectBuildTrackSubTaskState))]
		[Union(53, typeof(ClickOfferedContractIconSubTask.ClickOfferedContractIconSubTaskState))]
		[Union(54, typeof(NoticeTrainVisitsSubTask.NoticeTrainVisitsSubTaskState))]
		[Union(55, typeof(AdjustContractVisitSubTask.AdjustContractVisitSubTaskState))]
		[Union(57, typeof(ReuseTrainSubTask.ReuseTrainSubTaskState))]
		[Union(58, typeof(ReviewLegSubTask.ReviewLegSubTaskState))]
		[Union(59, typeof(WaitForIntermissionTimeSubTask.WaitForIntermissionTimeSubTaskState))]
		[Union(60, typeof(AcceptContractsSubTask.AcceptContractsSubTaskState))]
		[Union(61, typeof(ReachTierSubTask.ReachTierSubTaskState))]
		[Union(62, typeof(WaitForUpcomingTrainSubtask.WaitForUpcomingTrainSubtaskState))]
		[Union(63, typeof(BuildConductorOfficeSubTask.BuildConductorOfficeSubTaskState))]
		[Union(64, typeof(OpenSystemUpgradePageSubTask.OpenSystemUpgradePageSubTaskState))]
		public abstract class SavedSubTaskState
		{
			protected readonly string description;
			protected readonly string actionToDo;
			protected readonly SubTaskStatus status;
			protected readonly bool onceFulfilled;
			protected readonly bool principalGoalFulfilled;
			protected readonly bool slowTime;

			protected SavedSubTaskState()
			{
			}

			// Captures the description texts, status, flags and SlowTime from a live subtask.
			protected SavedSubTaskState(SubTask item)
			{
				description = item.Description;
				actionToDo = item.ActionToDo;
				status = item.Status;
				onceFulfilled = item.onceFulfilled;
				principalGoalFulfilled = item.principalGoalFulfilled;
				slowTime = item.SlowTime;
			}

			public abstract SubTask Load();

			protected void LoadBase(SubTask item)
			{
				// The fresh subtask's constructor normally fills these from localization, so the
				// saved text is used only when that left them empty.
				if (string.IsNullOrEmpty(item.Description))
					item.Description = description;

				if (string.IsNullOrEmpty(item.ActionToDo))
					item.ActionToDo = actionToDo;

				item.Status = status;
				item.onceFulfilled = onceFulfilled;
				item.principalGoalFulfilled = principalGoalFulfilled;
				item.SlowTime = slowTime;
			}
		}
	}
}
