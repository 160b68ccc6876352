/*
 * Rewrites type names read from serialized save data before resolving them, so older data maps
 * onto current class names. The rewritten name is then resolved with the unchanged assembly name.
 */
using System;
using System.Runtime.Serialization;

namespace Game.Level {

sealed class RailRouteDeserializationBinder : SerializationBinder {
    // backwards compatibility for renamed structs and classes
    public override Type BindToType(string assemblyName, string typeName) {
        typeName = typeName
            .Replace("Game.GameController+SavedGame", "Game.SavedGame")
            .Replace("Game.Narration.", "Game.Narrations.")
            .Replace("SavedNodeReference", "SavedNodeFull")
            .Replace("SavedStationSelectorState", "SavedRoutingSensorState")
            .Replace("SavedPlatformSelectorState", "SavedArrivalSensorState");
        // Type.GetType without a throw flag returns null when the rewritten name cannot be
        // resolved.
        return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
    }
}

} // namespace Game.Level
