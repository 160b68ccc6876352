/*
 * Wraps one command with its tick, id, revoked flag and sender so it can be carried and run. A
 * static constructor scans every loaded assembly for CommandNameAttribute and fills two mirrored
 * maps between command names and types, which RegisterHandler keeps one-to-one. DeserializeCommand
 * fills an already created Command from its stored bytes, and Run executes it and logs how long it
 * took.
 */
using System;
using System.Collections.Generic;
using Mirror;
using NetLogging;
using UnityEngine;

namespace Multiplayer.Commands {
    public sealed class CommandEnvelope {
        /// <summary>Contains mappings of command ids to their respective types. Command ids are used for API serialization.</summary>
        public static readonly Dictionary<string, Type> TypesById = new();

        /// <summary>Contains mappings of command types to their respective ids. Command ids are used for API serialization.</summary>
        public static readonly Dictionary<Type, string> IdsByType = new();
        
        // This is the serialized form of command, else it'll be null
        public byte[] CommandSerializedData { get; set; }
        public long Tick;
        public string Id;
        public ICommand Command;
        // Should do undo for the changes in this command
        public bool Revoked;
        public NetworkIdentity Sender;
        
        /// <summary>
        /// Runs once, before the type is first used; names and types found here must be unique, or
        /// Add throws inside the type initializer.
        /// </summary>
        static CommandEnvelope() {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                foreach (var type in assembly.GetTypes()) {
                    var attributes = type.GetCustomAttributes(typeof (CommandNameAttribute), false);
                    if (attributes.Length > 0) {
                        var commandNameAttribute = (CommandNameAttribute) attributes[0];
                        RegisterHandler(commandNameAttribute.CommandName, type);
                    }
                }
            }
        }
        
        public bool Validate() {
            return Command.Validate();
        }
        
        /// <summary>
        /// Command must already exist; when no bytes were stored it is left as it is.
        /// </summary>
        public void DeserializeCommand() {
            if (CommandSerializedData == null) {
                return;
            }
            Command.NetworkDeserialize(new NetworkReader(new ArraySegment<byte>(CommandSerializedData)));
        }

        public void Run() {
            // Real time is sampled just before Run, so the logged duration covers only the
            // command.
            var time = Time.realtimeSinceStartup;
            Command.Run();
            NetLogger.LogTime(time, Command.GetType().Name + ".Run");
        }
        
        public override string ToString() {
            return Command.GetType().Name + "#" + Id;
        }

        public static void RegisterHandler(string id, Type type) {
            if (string.IsNullOrEmpty(id)) {
                throw new ArgumentException("id must be not null", nameof(id));
            }

            // If the id or type is already being used, there's a problem
            TypesById.Add(id, type);
            IdsByType.Add(type, id);
        }
    }
}
