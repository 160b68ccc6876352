/*
 * Asks the player to set a switch so that two given connections are joined, and tags that switch
 * on the board. EvaluateState combines two checks: whether both connections are in the switch's
 * Connected set, and whether any train is on the switch. The saved state keeps the switch and both
 * connections as name references and casts them back on load.
 */
using System.Linq;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
	public class SetSwitchSubTask : AbstractNarrationSubTask
	{
		private readonly global::Game.Railroad.Switch swic;
		private readonly Connection connection1;
		private readonly Connection connection2;

		protected override string LsKey => "subtask_set_switch";

		public SetSwitchSubTask(global::Game.Railroad.Switch swic,
				Connection connection1,
				Connection connection2,
				string narrationKey = null,
				bool hasNarrationStart = false,
				bool hasNarrationRepeat = false,
				bool hasNarrationEnd = false) :
				base(narrationKey,
					hasNarrationStart,
					hasNarrationRepeat,
					hasNarrationEnd,
					null)
		{
			SetDescription();
			SetActionToDo();
			this.swic = swic;
			this.connection1 = connection1;
			this.connection2 = connection2;
		}

		public override Board.IFocusable GameBoardAreaToTag => swic.BoardNode;
		public override GameObject UiElementToTag => null;

		protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
		{
			var isConnected = swic.Connected.Contains(connection1) && swic.Connected.Contains(connection2);

			if (swic.Trains.Count == 0)
			{
				if (!isConnected)
				{
					return SubTaskStatus.ToDo;
				}
				else
				{
					return SubTaskStatus.Fulfilled;
				}
			}
			else
			{
				if (!isConnected)
				{
					return SubTaskStatus.Erroneous;
				}
				else
				{
					return SubTaskStatus.Done;
				}
			}
		}

		public override SavedSubTaskState GetSavedState()
		{
			return new SetSwitchSubTaskState(this);
		}

		[System.Serializable]
		public class SetSwitchSubTaskState : SavedAbstractNarrationSubTaskState
		{
			private SavedNodeReference swic;
			private SavedNodeReference connection1;
			private SavedNodeReference connection2;

			private SetSwitchSubTaskState() { }

			public SetSwitchSubTaskState(SetSwitchSubTask item) : base(item)
			{
				swic = new SavedNodeNameReference(item.swic);
				connection1 = new SavedNodeNameReference(item.connection1);
				connection2 = new SavedNodeNameReference(item.connection2);
			}

			public override SubTask Load()
			{
				// The explicit casts throw if a saved name resolves to a node of another type.
				var item = new SetSwitchSubTask((global::Game.Railroad.Switch) swic.GetNode(), (Connection) connection1.GetNode(), (Connection) connection2.GetNode());
				LoadBase(item);
				return item;
			}
		}
	}
}
