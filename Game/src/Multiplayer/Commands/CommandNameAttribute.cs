/*
 * Marks a command class with the unique name under which CommandEnvelope registers it; subclasses
 * do not inherit it.
 */
using System;

namespace Multiplayer.Commands {
    [AttributeUsage(System.AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class CommandNameAttribute : Attribute {
        public string CommandName { get; }
        public CommandNameAttribute(string commandName) {
            this.CommandName = commandName;
        }
    }
}
