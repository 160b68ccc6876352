/*
 * Saves a switch's setting, on top of the base node state, as the names of the two connections it
 * joins. After the node is recreated, it restores that setting by looking the names up in the node
 * repository.
 */
using System;

namespace Game.Railroad
{
    [Serializable]
    public class SavedSwitchState : SavedNodeState
    {
        public readonly string[] Connected;

        private SavedSwitchState()
        {
        }

        public SavedSwitchState(Switch svič) : base(svič)
        {
            var connected = svič.Connected;
            // If either end is unset, Connected stays null and Load leaves the switch's setting as
            // UpdateLinks chose it.
            if (connected[0] != null && connected[1] != null)
            {
                Connected = new string[2];
                Connected[0] = connected[0].Name;
                Connected[1] = connected[1].Name;
            }
        }

        public override void Load(Node newNode, INodeRepository nodeRepository)
        {
            base.Load(newNode, nodeRepository);

            if (!(newNode is Switch @switch)) return;
            if (Connected == null) return;

            @switch.SetConnected(nodeRepository.GetNodeByName(Connected[0]) as Connection,
                nodeRepository.GetNodeByName(Connected[1]) as Connection);
        }
    }
}
