/*
 * Forwards every OnWaveFinished event as a payload that pairs the wave ordinal with its failure
 * flag, without a HasBeenTriggered check. It listens from construction until Destroy.
 */
using Game.Context;

namespace Game.Story.Triggers
{
    public class WaveFinishedTrigger : AbstractChapterTrigger<System.Tuple<int, bool>>
    {
	    public WaveFinishedTrigger() : base(null)
	    {
		    Ctx.Deps.EventManager.OnWaveFinished += OnWaveFinished;
	    }

	    public override void Destroy()
	    {
		    Ctx.Deps.EventManager.OnWaveFinished -= OnWaveFinished;
	    }

	    void OnWaveFinished(int waveOrdinal, bool wasFailed)
	    {
		    OnEventTriggered(new System.Tuple<int, bool>(waveOrdinal, wasFailed));
	    }
    }
}
