/*
 * Renames a station through the station repository and raises the localization-changed event so
 * displayed names update.
 */
using System;
using Game.Context;
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game
{
    [CommandName("renameStation")]
    public class RenameStationCommand : AbstractCommand
    {
        public Station Station;
        public string NewName;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteStation(Station);
            writer.WriteString(NewName);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Station = reader.ReadStation();
            NewName = reader.ReadString();
        }

        public override void Run()
        {
            // Surrounding whitespace is trimmed first, so "  North " is stored as "North", and a
            // name of only spaces is ignored.
            string desired = NewName?.Trim();
            if (Station == null || string.IsNullOrEmpty(desired))
            {
                return;
            }

            bool nameUnchanged = Station.Name == desired;
            bool nameAvailable = !Ctx.Deps.StationRepository.ContainStation(desired);
            // Renaming to the current name, or to a name the repository already contains, is
            // silently ignored, so no event fires.
            if (nameUnchanged || !nameAvailable)
            {
                return;
            }

            Ctx.Deps.StationRepository.RenameStation(Station, desired);
            Ctx.Deps.EventManager.TriggerStationsLocalizationChanged();
        }

        public override string ToString()
        {
            return $"{nameof(RenameStationCommand)} station={Station?.Name} newName={NewName}";
        }
    }
}
