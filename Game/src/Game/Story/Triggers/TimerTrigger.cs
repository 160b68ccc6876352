/*
 * Trigger driven only by its Timer. On each fixed update, after the base update, it fires once
 * with no payload as soon as Timer.ShouldActivate is true.
 */
namespace Game.Story.Triggers {
	public class TimerTrigger : AbstractChapterTrigger<object> {
		public TimerTrigger(Timer timer) : base(timer) { }

		private TimerTrigger() : base(null)
		{ }
		
		public override void OnFixedUpdateCall()
		{
			base.OnFixedUpdateCall();
			
			if (HasBeenTriggered())
				return;

			if (Timer.ShouldActivate) {
				OnEventTriggered(null);
			}
		}

		[System.Serializable]
		public class TimerTriggerState : SavedTriggerState {
			private TimerTriggerState()
			{ }

			public TimerTriggerState(TimerTrigger item) : base(item)
			{
				
			}
			
			public override AbstractChapterTrigger<object> Load()
			{
				// Built with the private constructor, which passes no timer; LoadBase then applies
				// the saved base state.
				var timerTrigger = new TimerTrigger();
				
				LoadBase(timerTrigger);

				return timerTrigger;
			}
		}
	}
}
