/*
 * Sets the passenger intermission time of a contract leg. The time travels as ticks. The change is
 * applied through the owning contract's SetIntermissionTime with the leg passed in, not on the leg
 * directly. Validate refuses a missing leg and an unchanged time.
 */
using System;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.InfoPanel.Variants;
using Mirror;
using Newtonsoft.Json;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Contracts
{
    /// <summary>
    /// A command sent by the commander client to set the new passenger intermission (waiting time) for a stopover (stop at a station, waypoint).
    /// </summary>
    [CommandName("setIntermission")]
    public class SetIntermissionCommand : AbstractCommand
    {
        public ContractLeg AdjustedLeg;
        public TimeSpan Value;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteContractLegReference(AdjustedLeg);
            writer.WriteLong(Value.Ticks);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            AdjustedLeg = reader.ReadContractLegReference();
            Value = new TimeSpan(reader.ReadLong());
        }

        public override bool Validate() => AdjustedLeg != null && AdjustedLeg.Intermission != Value;

        public override void Run() => AdjustedLeg.Contract.SetIntermissionTime(Value, AdjustedLeg);
    }
}
