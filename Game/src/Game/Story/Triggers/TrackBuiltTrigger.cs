/*
 * Fires once, with no payload, when a TrackBuilt event reports a non-null track as its first
 * argument. It listens from construction until Destroy.
 */
using Game.Context;
using Game.Railroad;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Story.Triggers {

	/// <summary>
	/// Triggers story chapter after player builds a track
	/// </summary>
	public class TrackBuiltTrigger : AbstractChapterTrigger<object>
	{
		public TrackBuiltTrigger() : base(null) {
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
		}

		public override void Destroy() {
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, OnTrackBuilt);
		}

		void OnTrackBuilt (object[] args) {
			if (HasBeenTriggered())
				return;
			
			// This is a direct cast, so a first argument of any other non-null type throws.
			var track = (Track) args[0];
			if (track != null)
				OnEventTriggered (null);
		}
	}
}
