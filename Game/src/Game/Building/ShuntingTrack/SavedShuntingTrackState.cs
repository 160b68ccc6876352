/*
 * Saves a shunting track's group along with the base node state and writes it back on Load, but
 * only onto a ShuntingTrack.
 */
using System;
using Game.Railroad;

namespace Game.Building.ShuntingTrack
{
    [Serializable]
    public class SavedShuntingTrackState : SavedNodeState
    {
        public readonly string shuntingGroup;

        protected SavedShuntingTrackState()
        {
        }
        
        public SavedShuntingTrackState(ShuntingTrack shuntingTrack) : base(shuntingTrack)
        {
            shuntingGroup = shuntingTrack.ShuntingGroup;
        }
        
        public override void Load(Node toNode, INodeRepository nodeRepository)
        {
            base.Load(toNode, nodeRepository);
            if (toNode is not ShuntingTrack shuntingTrack)
                return;

            // Goes through the property setter, so loading also updates the shared next-group
            // default and refreshes the board view.
            shuntingTrack.ShuntingGroup = shuntingGroup;
        }
    }
}
