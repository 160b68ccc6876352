/*
 * A tutorial subtask that counts as fulfilled once at least numOfContracts contracts are active,
 * with fixed narration that plays at both start and end. Its saved state stores only the count. On
 * load it rebuilds the subtask through the constructor, which also regenerates the description and
 * action text. LoadBase then restores the shared SubTask state.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Contract;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Game.Tasks.SubTasks
{
	public class AcceptContractsSubTask : SubTask
	{
		private readonly int numOfContracts;
		protected override string LsKey => "subtask_accept_contracts";

		public override bool SuspendedByPreceding => true;

		public override Board.IFocusable GameBoardAreaToTag => null;
		public override GameObject UiElementToTag => null;

		public override string NarrationKey => "accept_contracts_for_tier2";
		public override bool HasNarrationStart => true;
		public override bool HasNarrationEnd => true;
		protected override bool DoneWhenPrincipalGoalFulfilled => true;
		public override InputAction FirstInputAction => Ctx.Deps.InputActions.GameControls.ContractsPanel;

		public AcceptContractsSubTask( int numOfContracts )
		{
			this.numOfContracts = numOfContracts;
			// Both texts are built here from the count, so they never need to be saved.
			SetDescription( numOfContracts );
			SetActionToDo();
		}

		protected override SubTaskStatus EvaluateState( bool anyPreviousToDo )
		{
			if ( Ctx.Deps.ContractController.Contracts.Count( contract => contract.IsActive ) < numOfContracts )
				return SubTaskStatus.ToDo;
			return SubTaskStatus.Fulfilled;
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new AcceptContractsSubTaskState( this );
		}

		[Serializable]
		public class AcceptContractsSubTaskState : SavedSubTaskState
		{
			private readonly int numOfContracts;

			private AcceptContractsSubTaskState() { }

			public AcceptContractsSubTaskState( AcceptContractsSubTask item ) : base( item )
			{
				numOfContracts = item.numOfContracts;
			}

			public override SubTask Load()
			{
				// Going through the constructor rebuilds the description and action text before
				// LoadBase applies the saved base state.
				AcceptContractsSubTask subTask = new AcceptContractsSubTask( numOfContracts );
				LoadBase( subTask );
				return subTask;
			}
		}
	}
}
