/*
 * Fires once, with no payload, the first time a speed other than Connection.Speeds[0] shows up.
 * That happens either when a track is built with a different MaxSpeedKmph or when a connection's
 * speed is changed to a different value. Both listeners are attached in the constructor and
 * removed in Destroy.
 */
using Game.Context;
using Game.Railroad;
using UnityEngine.Events;

namespace Game.Story.Triggers
{
	public class StoryS3P1Trigger : AbstractChapterTrigger<object>
	{
		public StoryS3P1Trigger(Timer timer = null) : base(timer)
		{
			Ctx.Deps.EventManager.ConnectionSpeedChanged += OnConnectionSpeedChanged;
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
		}

		public override void Destroy()
		{
			base.Destroy();
			
			Ctx.Deps.EventManager.ConnectionSpeedChanged -= OnConnectionSpeedChanged;
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
		}

		private void OnTrackBuilt(object[] args)
		{
			if (HasBeenTriggered())
				return;

			// The first TrackBuilt argument is the built track; a null track is ignored.
			Track track = (Track)args[0];

			if (track == null)
				return;

			if (track.MaxSpeedKmph.Equals(Connection.Speeds[0]))
				return;
			
			OnEventTriggered(null);
		}

		private void OnConnectionSpeedChanged(Connection connection, int oldSpeed, int newSpeed)
		{
			if (HasBeenTriggered())
				return;

			if (newSpeed == Connection.Speeds[0])
				return;

			OnEventTriggered(null);
		}

		[System.Serializable]
		public class StoryS3P1TriggerState : SavedTriggerState
		{
			private StoryS3P1TriggerState()
			{ }

			public StoryS3P1TriggerState(StoryS3P1Trigger item) : base(item)
			{ }

			public override AbstractChapterTrigger<object> Load()
			{
				// Rebuilt without a timer; LoadBase then applies the saved base state.
				var storyS3P1Trigger = new StoryS3P1Trigger();

				LoadBase(storyS3P1Trigger);

				return storyS3P1Trigger;
			}
		}
	}
}
