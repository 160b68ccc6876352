/*
 * Network command that replaces one entry in a survey office's transport demand list. The sender
 * supplies a live TransportDemand and an index, and the demand is sent in saved form. The receiver
 * rebuilds it in Validate and finds the survey office whose station is the demand's origin. Run
 * then swaps the demand in at the index and repoints the matching demand icon.
 */
using System.Linq;
using Game.Building.SurveyOffice;
using Game.Context;
using Game.GameIcons.Demand;
using Game.TransportDemand;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.HappyPassengers
{
    [CommandName("synchronizeTransportDemand")]
    public class SynchronizeTransportDemandCommand : AbstractCommand
    {
        public TransportDemand TransportDemand;
        public int Index;

        /// <summary>
        /// Set only by NetworkDeserialize; Validate turns it into TransportDemand when no live
        /// demand is present.
        /// </summary>
        private TransportDemand.SavedTransportDemand savedTransportDemand;
        /// <summary>
        /// Found in Validate and reused by Run, so Validate must run first.
        /// </summary>
        private SurveyOffice office;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTransportDemand(new TransportDemand.SavedTransportDemand(TransportDemand));
            writer.WriteInt(Index);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            savedTransportDemand = reader.ReadTransportDemand();
            Index = reader.ReadInt();
        }

        public override bool Validate()
        {
            if (TransportDemand == null)
            {
                TransportDemand = savedTransportDemand.Load();
            }
            // If several survey offices share the origin station, the first one is used.
            office = Ctx.Deps.PlaceableController.GetModelObjectsOfType<SurveyOffice>().FirstOrDefault(office => office.Station == TransportDemand.Origin);
            // The index must lie within the office's current list; for example, with 3 demands
            // only 0 to 2 pass.
            return office != null && Index >= 0 && Index < office.TransportDemands.Count();
        }

        public override void Run()
        {
            var officeTransportDemand = office.TransportDemands[Index];
            // The icon is looked up by the old demand before the list entry is overwritten, since
            // afterwards the old object can no longer be reached through the list.
            var icon = Ctx.Deps.PlaceableController.GetPlaceablesOfType<DemandIconPlaceable>().FirstOrDefault(placeable => placeable.TransportDemand == officeTransportDemand);
            office.TransportDemands[Index] = TransportDemand;
            if (icon != null)
            {
                icon.TransportDemand = TransportDemand;
            }
        }

        public override string ToString()
        {
            return $"{nameof(SynchronizeTransportDemandCommand)} transportDemandOrigin={TransportDemand.Origin}";
        }
    }
}
