/*
 * Network command that assigns an office to a station. The office, the new station and the
 * previous station are sent as references. Run sets the office's assigned station and copies it
 * onto the office's configuration placeable, if one exists.
 */
using System.Linq;
using Game.Building.Office;
using Game.Building.Office.FocusView;
using Game.Context;
using Game.Railroad;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.FocusView
{
    [CommandName("assignOffice")]
    public class AssignOfficeCommand : AbstractCommand
    {
        public Office Office;
        public Station Station;
        public Station PreviousStation;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteModelObjectRef(Office);
            writer.WriteStation(Station);
            writer.WriteStation(PreviousStation);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Office = reader.ReadModelObjectRef<Office>();
            Station = reader.ReadStation();
            PreviousStation = reader.ReadStation();
        }

        public override void Run()
        {
            Office.SetAssignedStation(Station);
            // SingleOrDefault throws if more than one placeable refers to this office. If none
            // does, only the office model is updated and the null-conditional assignment below is
            // skipped.
            var contractOfficeConfigurationPlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<ContractOfficeConfigurationPlaceable>().SingleOrDefault(o => o.Office == Office);
            contractOfficeConfigurationPlaceable?.OfficeStation = Station;
        }

        public override string ToString()
        {
            return $"{nameof(AssignOfficeCommand)} office={Office?.Name}, station={Station?.Name}, previousStation={PreviousStation?.Name}";
        }
    }
}
