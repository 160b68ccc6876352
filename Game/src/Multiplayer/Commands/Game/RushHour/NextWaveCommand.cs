/*
 * Network command with no payload. On each peer, it triggers the rush hour victory screen's
 * next-wave action if that screen exists in the scene; otherwise it does nothing.
 */
using Game.Score;
using Mirror;

namespace Multiplayer.Commands.Game.RushHour
{
    [CommandName("nextWaveCommand")]
    public class NextWaveCommand : AbstractCommand
    {
        public override void NetworkSerialize(NetworkWriter writer) { }

        public override void NetworkDeserialize(NetworkReader reader) { }

        public override void Run()
        {
            var victoryScreen = UnityEngine.Object.FindObjectOfType<VictoryScreenRushHour>();
            victoryScreen?.NextWaveClicked();
        }
    }
}
