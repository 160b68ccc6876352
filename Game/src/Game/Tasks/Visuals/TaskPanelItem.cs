/*
 * A list row for a Task, marked obsolete in favor of the task info panel. It shows the task's
 * description and subtask panel, and plays a sound and an icon shake once when the task becomes
 * fulfilled. Skipping takes two routes. Rush-hour levels swap the cross button for inline yes/no
 * buttons, whose Yes clears narration and tasks and finishes the chapter. Other levels open a
 * modal dialog whose Yes runs SkipLevelTutorial. In endless levels with no contracts,
 * SkipLevelTutorial also creates and accepts a starter commuter contract.
 */
using System;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Contract;
using Game.Controller;
using Game.Hud;
using Game.Hud.LeftPanel;
using Game.Level;
using Game.Schedule;
using Game.Tasks.SubTasks;
using Game.Time;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Game.Tasks.Visuals
{
    [Obsolete( "Replaced by Task info panel" )]
    public class TaskPanelItem : AbstractListPanelItem<Task>
    {
        public SubTaskPanel Panel;
        public TextMeshProUGUI Description;
        public GameObject Icon;
        public StudioEventEmitter CompleteSound;
        public GameObject SkipTaskButton;
        public GameObject yesNoButtons;
        
        public CachedLocalizedString LsSkipTutorialTitle;
        public CachedLocalizedString LsSkipTutorialText;
        public CachedLocalizedString LsYes;
        public CachedLocalizedString LsNo;

        /// <summary>
        /// Latch for the completion effect; SetItem resets it so a reused row can play the effect
        /// again for a new task.
        /// </summary>
        private bool wasFinished = false;
        private bool isFinished;

        public override void SetItem( Task item, bool even )
        {
            base.SetItem( item, even );
            Panel.Task = item;
            Description.text = item.Description;
            Icon.SetActive( false );
            Panel.gameObject.SetActive( true );
            wasFinished = false;

            // The skip button appears only for SkipAble tasks; the yes/no pair stays hidden until
            // SkipTaskClicked.
            SkipTaskButton.SetActive( item.SkipAble );
            yesNoButtons.SetActive( false );

        }

        protected override void OnUiUpdate()
        {
            if ( Item == null )
				return;
			isFinished = Item.Fulfilled;
			// Fires only on the first update where the task is fulfilled; after that wasFinished
			// stays true until SetItem.
			if ( isFinished && !wasFinished ) {
				CompleteSound.Play();
				Icon.SetActive( true );
				Icon.transform.DOShakeScale( 0.3f, 1, 10 ).Play();
				wasFinished = isFinished;
			}
		}

		public void TaskCrossButtonClicked()
        {
            // Rush-hour levels skip the modal dialog and show the row's own yes/no buttons
            // instead.
            if ( Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour ) {
				SkipTaskClicked();
                return;
            }

			Hud.ModalDialogUiController.CreateStatic()
				.WithTitle( LsSkipTutorialTitle )
				.WithText( LsSkipTutorialText )
				.WithButton( LsYes, () => {
					SkipLevelTutorial();
				} )
				.WithButton( LsNo )
				.Show();
        }
        
        public void SkipTaskClicked() {
            SkipTaskButton.SetActive( false );
            yesNoButtons.SetActive( true );
        }
        
        public void YesClicked() {
            // Narration and tasks are cleared before the chapter is finished.
            Context.Ctx.Deps.NarrationController.Clear();
			Context.Ctx.Deps.GameControllers.TasksController.Clear();
            Context.Ctx.Deps.StoryController.FinishChapter();

            if ( Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour ) {
				// Sets the PlayerSettings flag through SetPlayedWavesOfChaos, only for rush-hour
				// levels.
				PlayerSettings.SetPlayedWavesOfChaos( true );
			}
        }

        public void NoClicked() {
            yesNoButtons.SetActive( false );
            SkipTaskButton.SetActive( true );
        }

        private void SkipLevelTutorial()
        {
            // The story is finished and cleared, then narration and tasks. Non-endless levels stop
            // after this.
            Context.Ctx.Deps.StoryController.FinishChapter();
            Context.Ctx.Deps.StoryController.Clear();
            Context.Ctx.Deps.NarrationController.Clear();
			Context.Ctx.Deps.GameControllers.TasksController.Clear();
            
            if ( !Context.Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Endless )
                return;
            // Removes ResearchController's UnlockingConstraint for endless levels.
            Context.Ctx.Deps.ResearchController.UnlockingConstraint = null;

            // If any contract already exists, no starter contract is added.
            if ( Context.Ctx.Deps.ContractController.Contracts.Count != 0 )
                return;

            var time = Context.Ctx.Deps.GameControllers.TimeController.CurrentTime;
            
            // The train's start time comes from the current game time via CeilToNextMinute with a
            // 10-second argument.
            var dejvice = Time.TimeController.CeilToNextMinute( time, TimeSpan.FromSeconds( 10 ) );
            var train = TrainLibray.DejviceBubnyDejvice( "Com101", dejvice);
            
            // A commuter contract at the train's first scheduled station, with ARRIVE_EXIT reuse
            // and a one-hour span. It is created as OFFERED and accepted at once on the next line.
            var contract = Context.Ctx.Deps.ContractController.CreateContractFromPrototype( train, 
                                                                             TrainType.COMMUTER, 
                                                                             train.ScheduledVisits.First().Station, 
                                                                             ReuseMode.ARRIVE_EXIT, 
                                                                             "101",
                                                                             true,
                                                                             TimeSpan.FromHours( 1 ), 
                                                                             1, 
                                                                             null, 
                                                                             4000, 
                                                                             400, 
                                                                             100, 
                                                                             33, 
                                                                             1, 
                                                                             0, 
                                                                             ContractStatus.OFFERED );
            Context.Ctx.Deps.ContractController.AcceptContract( contract );
        }
    }
}
