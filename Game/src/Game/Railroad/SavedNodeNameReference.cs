/*
 * Reference to a node by name, resolved through the node repository when asked. Legacy type names
 * inside saved names are rewritten before lookup, so those references map to the current types.
 */
using System;
using JetBrains.Annotations;

namespace Game.Railroad
{
    // only these are exported to savegames!
    
    [Serializable]
    public class SavedNodeNameReference : SavedNodeReference
    {
        [CanBeNull]
        public string NameReference;
        
        private SavedNodeNameReference()
        {
        }

        /// <summary>
        /// A null node leaves NameReference null, and GetNode then returns null.
        /// </summary>
        public SavedNodeNameReference([CanBeNull] Node node)
        {
            if (node == null)
                return;

            NameReference = node.Name;
        }

        [CanBeNull]
        public Node GetNode()
        {
            if (string.IsNullOrEmpty(NameReference))
                return null;
            
            return Context.Ctx.Deps.NodeRepository.GetNodeByName(FixOldNames(NameReference));
        }
        
        /// <summary>
        /// Replacements run in order over the whole string, so "Node:StationSensor:1:2" becomes
        /// "Node:DepartureSensor:1:2".
        /// </summary>
        public static string FixOldNames(string name)
        {
            return name
                .Replace("AutoBlockRoutingSensor", "RoutingSensor")
                .Replace("StationSelector", "RoutingSensor")
                .Replace("PlatformSelector", "ArrivalSensor")
                .Replace("AutoBlockArrivalSensor", "ArrivalSensor")
                .Replace("StationSensor", "DepartureSensor");
        }
    }
}
