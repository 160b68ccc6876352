/*
 * Removes another player's track-path highlight, stored under Id by TrackPathHighlightCommand,
 * from that commander's placeables.
 */
using Mirror;
using UnityEngine;

namespace Multiplayer.Commands.Game
{
    [CommandName("removeTrackPathHighlight")]
    public class RemoveTrackPathHighlightCommand : AbstractCommand
    {
        public string Id;
        
        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteString(Id);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Id = reader.ReadString();
        }
        
        public override void Run()
        {
            // The issuing peer skips this step, matching TrackPathHighlightCommand, which also
            // registers placeables only for commands from other peers.
            if(!IsLocalCommander)
                Commander.RemoveTrackPathPlaceable(Id);
        }
    }
}
