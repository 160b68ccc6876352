/*
 * Board view for a coach yard. It pushes its own visual state to the entry's board object and
 * refreshes that, and adds a route-destination particle effect and padded bounds.
 */
using Game.FocusViews;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Board
{
    public class BoardCoachYard : BoardConnectionStub<CoachYard>
    {
        public ParticleSystem possibleRouteDestinationParticles;

        bool? longTagFormat;

        CoachYard CoachYard => TConnection;

        public override void OnPlaced()
        {
            base.OnPlaced();
            Refresh();
        }

        public override void Refresh()
        {
            // Nothing happens until the yard, its entry and the entry's board view all exist.
            if (CoachYard?.Entry?.BoardCoachYardEntry == null)
            {
                return;
            }

            CoachYard.Entry.BoardCoachYardEntry.State = State;
            CoachYard.Entry.BoardCoachYardEntry.Refresh();
        }

        protected override void StopParticles()
        {
            base.StopParticles();
            possibleRouteDestinationParticles.Stop();
        }

        public override void PossibleToRouteTo()
        {
            base.PossibleToRouteTo();
            // All particles are stopped first, so only the destination effect runs.
            StopParticles();
            possibleRouteDestinationParticles.Play();
        }

        public override Bounds GetBounds()
        {
            var b = base.GetBounds();
            // Expand grows the size by the given amount, so the 1x1 base bound becomes 65x65, 32
            // units more on each side.
            b.Expand(new Vector3(64f, 64f));
            return b;
        }
    }
}
