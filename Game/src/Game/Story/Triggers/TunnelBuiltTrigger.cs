/*
 * Fires once, with no payload, on the first TunnelBuilt event after construction, whichever tunnel
 * was built. It is subscribed from the constructor until Destroy, which runs the base cleanup
 * first. Its saved state rebuilds it without a timer and then calls LoadBase.
 */
using Game.Context;
using Game.Railroad;

namespace Game.Story.Triggers
{
		
	/// <summary>
	/// Triggers story chapter after player builds tunnel
	/// </summary>
	public class TunnelBuiltTrigger : AbstractChapterTrigger<object>
	{
		public TunnelBuiltTrigger(Timer timer = null) : base (timer)
		{
			Ctx.Deps.EventManager.TunnelBuilt += TunnelBuilt;
		}

		public override void Destroy()
		{
			base.Destroy();
			
			Ctx.Deps.EventManager.TunnelBuilt -= TunnelBuilt;
		}

		void TunnelBuilt(Tunnel tunnel)
		{
			if (HasBeenTriggered())
				return;
			
			OnEventTriggered(null);
		}

		
		[System.Serializable]
		public class TunnelBuiltTriggerState : SavedTriggerState {
			private TunnelBuiltTriggerState()
			{ }

			public TunnelBuiltTriggerState(TunnelBuiltTrigger item) : base(item)
			{ }

			public override AbstractChapterTrigger<object> Load()
			{
				var tunnelTrigger = new TunnelBuiltTrigger(null);

				LoadBase(tunnelTrigger);

				return tunnelTrigger;
			}
		}
	}
}
