/*
 * Carries the host's Expect Delays start settings to every peer and applies them there. The sender
 * fills the properties, which travel as ints and a bool; a receiver reads them back in the same
 * order. Only the first player in the network manager's list passes Validate. On a peer without
 * the Expect Delays DLC, Run shows a localized notice and stops the client instead of applying
 * anything. Otherwise it copies each setting into the level's StartSettings and seeds the starting
 * degradation. Only then does it turn the mode on, provision timetable service locos and raise the
 * enabled-changed event.
 */
using System.Linq;
using Game;
using Game.Context;
using Game.Level;
using Game.Maintenance;
using Mirror;

namespace Multiplayer.Commands.Game
{
    [CommandName("enableExpectDelays")]
    public class EnableExpectDelaysCommand : AbstractCommand
    {
        public DisruptionFrequency DisruptionFrequency { get; set; }
        public DegradationSpeed DegradationSpeed { get; set; }
        public ArrivalJitterAmount ArrivalJitterAmount { get; set; }

        public RandomIncidentTypes EnabledIncidents { get; set; }

        public bool ConstructionTimeEnabled { get; set; }

        public StartingDegradation StartingDegradation { get; set; }

        public int DegradationSeed { get; set; }

        /// <summary>
        /// Enums go over the wire as their int values, so this write order must stay identical to
        /// the read order in NetworkDeserialize; adding a field means appending it to both.
        /// </summary>
        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteInt((int)DisruptionFrequency);
            writer.WriteInt((int)DegradationSpeed);
            writer.WriteInt((int)ArrivalJitterAmount);
            writer.WriteInt((int)EnabledIncidents);
            writer.WriteBool(ConstructionTimeEnabled);
            writer.WriteInt((int)StartingDegradation);
            writer.WriteInt(DegradationSeed);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            DisruptionFrequency = (DisruptionFrequency)reader.ReadInt();
            DegradationSpeed = (DegradationSpeed)reader.ReadInt();
            ArrivalJitterAmount = (ArrivalJitterAmount)reader.ReadInt();
            EnabledIncidents = (RandomIncidentTypes)reader.ReadInt();
            ConstructionTimeEnabled = reader.ReadBool();
            StartingDegradation = (StartingDegradation)reader.ReadInt();
            DegradationSeed = reader.ReadInt();
        }

        public override bool Validate()
        {
            // A null Commander is rejected, and so is any player other than the first entry of
            // Players; with an empty list FirstOrDefault is null and every command fails.
            return Commander != null && Commander == Ctx.Deps.RailRouteNetworkManager.Players.FirstOrDefault();
        }

        public override void Run()
        {
            // Ownership is checked on the receiving peer, so a peer without the DLC drops out of
            // the session and its StartSettings stay exactly as they were.
            if (!Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.ExpectDelays))
            {
                Utils.CachedLocalizedString localizedMessage =
                    new Utils.CachedLocalizedString(
                        Ctx.Deps.LocalizationController.UiTableReference, "multiplayer_expect_delays_missing_dlc");
                Ctx.Deps.UI.InfoPanelsController.ShowNotificationInfoPanel(null, localizedMessage.GetLocalizedString());

                // The return skips every assignment below, so a disconnected client never ends up
                // half-configured.
                Ctx.Deps.RailRouteNetworkManager.StopClient();
                return;
            }

            Ctx.Deps.LevelController.StartSettings.DisruptionFrequency = DisruptionFrequency;
            Ctx.Deps.LevelController.StartSettings.DegradationSpeed = DegradationSpeed;
            Ctx.Deps.LevelController.StartSettings.ArrivalJitterAmount = ArrivalJitterAmount;
            Ctx.Deps.LevelController.StartSettings.EnabledIncidents = EnabledIncidents;
            Ctx.Deps.LevelController.StartSettings.ConstructionTimeEnabled = ConstructionTimeEnabled;
            Ctx.Deps.LevelController.StartSettings.StartingDegradation = StartingDegradation;
            // The seed travels with the command, so every peer that runs it passes the same
            // StartingDegradation and seed to SeedStartingDegradationOnEnable.
            Ctx.Deps.LevelController.SeedStartingDegradationOnEnable(StartingDegradation, DegradationSeed);

            // The flag is set only after all settings are copied and degradation is seeded, and
            // before loco provisioning and the event fire, so both of those run with Expect Delays
            // already on.
            Ctx.Deps.LevelController.StartSettings.ExpectDelaysEnabled = true;
            Ctx.Deps.LevelController.ProvisionTimetableServiceLocos();
            Ctx.Deps.EventManager.TriggerExpectDelaysEnabledChanged();
        }

        /// <summary>
        /// Nothing is undone here: Negative leaves the applied settings in place.
        /// </summary>
        public override void Negative()
        {
        }

        public override string ToString()
        {
            return nameof(EnableExpectDelaysCommand);
        }
    }
}
