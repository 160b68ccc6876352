/*
 * Shows another player's highlighted track path. The id and node list go on the wire, with -1
 * marking a null list so it differs from an empty one. Receivers build a TrackPathPlaceable, start
 * placing it and file it under the commander by Id, which RemoveTrackPathHighlightCommand uses to
 * take it down.
 */
using System.Collections.Generic;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Railroad;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("trackPathHighlight")]
    public class TrackPathHighlightCommand : AbstractCommand
    {
        public string Id;
        public List<Node> Nodes;
        
        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteString(Id);
            if (Nodes == null)
            {
                // -1 marks a null list; an empty list is written as 0, and NetworkDeserialize
                // rebuilds it as empty, not null.
                writer.WriteInt(-1);
            }
            else
            {
                writer.WriteInt(Nodes.Count);
                foreach (var node in Nodes)
                {
                    writer.WriteModelObjectRef(node);
                }
            }
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Id = reader.ReadString();
            var listLength = reader.ReadInt();
            if (listLength < 0)
            {
                Nodes = null;
                return;
            }
         
            // The starting capacity is capped by the bytes left in the reader, so a large count
            // does not presize a huge list; the loop still reads listLength entries.
            Nodes = new List<Node>(System.Math.Min(listLength, reader.Remaining));
            for (int i = 0; i < listLength; i++)
            {
                Nodes.Add(reader.ReadModelObjectRef<Node>());
            }
        }
        
        public override void Run()
        {
            // Only other peers place the highlight; the issuing peer does nothing.
            if(!IsLocalCommander)
            {
                var placeable = new TrackPathPlaceable(Nodes, 70, 10);
                Ctx.Deps.PlaceableController.PlaceCoroutine(placeable);
                // The placeable is stored under Id so a later RemoveTrackPathHighlightCommand with
                // the same id can find it.
                Commander.AddTrackPathPlaceable(Id, placeable);
            }
        }

        public override string ToString()
        {
            return $"{nameof(TrackPathHighlightCommand)} nodesCount={Nodes?.Count}";
        }
    }
}
