/*
 * Carries one change to a map's start settings as a Setting tag paired with an int. The typed Send
 * helpers cast each enum or bool to int and pass it to Send, which issues a command only while the
 * level controller has start settings. On each receiver, Run hands the start settings to ApplyTo,
 * which casts the int back and writes the matching property. Only one field changes per command.
 */
using Game.Context;
using Game.Level;
using Mirror;
using Context = Game.Context;

namespace Multiplayer.Commands.Game
{
    [CommandName("applyExpectDelaysSettings")]
    public class ApplyExpectDelaysSettingsCommand : AbstractCommand
    {
        /// <summary>
        /// Members are sent as their numeric values, so reordering or inserting members changes how
        /// commands from other peers are read.
        /// </summary>
        public enum Setting
        {
            DisruptionFrequency,
            DegradationSpeed,
            ArrivalJitterAmount,
            EnabledIncidents,
            ConstructionTimeEnabled,
            StartingDegradation
        }

        public Setting Field { get; set; }

        /// <summary>
        /// Holds the enum's underlying value, or 1 or 0 for ConstructionTimeEnabled.
        /// </summary>
        public int Value { get; set; }

        public static void SendDisruptionFrequency(global::Game.Maintenance.DisruptionFrequency value)
        {
            Send(Setting.DisruptionFrequency, (int) value);
        }

        public static void SendDegradationSpeed(DegradationSpeed value)
        {
            Send(Setting.DegradationSpeed, (int) value);
        }

        public static void SendArrivalJitterAmount(ArrivalJitterAmount value)
        {
            Send(Setting.ArrivalJitterAmount, (int) value);
        }
        
        public static void SendEnabledIncidents(global::Game.Maintenance.RandomIncidentTypes value)
        {
            Send(Setting.EnabledIncidents, (int) value);
        }
        
        public static void SendConstructionTimeEnabled(bool value)
        {
            // Booleans travel as 1 or 0; ApplyTo treats any nonzero value as true.
            Send(Setting.ConstructionTimeEnabled, value ? 1 : 0);
        }

        public static void SendStartingDegradation(StartingDegradation value)
        {
            Send(Setting.StartingDegradation, (int) value);
        }

        public static void Send(Setting field, int value)
        {
            // With no level controller or no start settings there is nothing to apply, so no
            // command is sent at all.
            if (Context.Ctx.Deps.LevelController?.StartSettings == null)
            {
                return;
            }

            Context.Ctx.Deps.CommandController.SendCommand(new ApplyExpectDelaysSettingsCommand
            {
                Field = field,
                Value = value
            });
        }

        public void ApplyTo(IMapSettings settings)
        {
            // Null settings are ignored, which is what Run passes when the level controller or its
            // start settings are missing.
            if (settings == null)
            {
                return;
            }

            // A Field outside the enum, such as one read from an out-of-range int, matches no case
            // and leaves the settings unchanged.
            switch (Field)
            {
                case Setting.DisruptionFrequency:
                    settings.DisruptionFrequency = (global::Game.Maintenance.DisruptionFrequency) Value;
                    break;
                case Setting.DegradationSpeed:
                    settings.DegradationSpeed = (DegradationSpeed) Value;
                    break;
                case Setting.ArrivalJitterAmount:
                    settings.ArrivalJitterAmount = (ArrivalJitterAmount) Value;
                    break;
                case Setting.EnabledIncidents:
                    settings.EnabledIncidents = (global::Game.Maintenance.RandomIncidentTypes) Value;
                    break;
                case Setting.ConstructionTimeEnabled:
                    settings.ConstructionTimeEnabled = Value != 0;
                    break;
                case Setting.StartingDegradation:
                    settings.StartingDegradation = (StartingDegradation) Value;
                    break;
            }
        }

        #region ICommand

        public override void NetworkSerialize(NetworkWriter writer)
        {
            // Field then Value, as two ints; NetworkDeserialize reads them back in this same
            // order.
            writer.WriteInt((int) Field);
            writer.WriteInt(Value);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Field = (Setting) reader.ReadInt();
            Value = reader.ReadInt();
        }

        public override void Run()
        {
            ApplyTo(Context.Ctx.Deps.LevelController?.StartSettings);
        }
        
        public override void Negative()
        {
        }

        public override string ToString()
        {
            return $"{nameof(ApplyExpectDelaysSettingsCommand)} field={Field} value={Value}";
        }
        #endregion
    }
}
