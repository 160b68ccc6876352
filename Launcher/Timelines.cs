// The illustration timelines of the main scene. A timeline's signal track calls the IllustrationController at its
// marks (a narration, a story step) and, at its end, the controller's Stop method; the director holds its last frame
// until then. The clips and art are not here, so each timeline is empty and reaches its end on its first frame.
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Launcher
{
    public class TimelineSignals : MonoBehaviour
    {
        public PlayableDirector Director;

        // The signals in timeline order; the last one is the end's.
        public Action[] Signals;

        private void Update()
        {
            if (Director.state == PlayState.Playing && Director.time >= Director.duration)
            {
                foreach (Action signal in Signals)
                {
                    signal();
                }
            }
        }
    }
}
