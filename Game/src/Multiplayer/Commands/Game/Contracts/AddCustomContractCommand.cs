/*
 * Fills an empty slot of a scheduler office with a custom contract. When no contract was supplied,
 * Run builds a default one: a commuter contract with one leg and one first visit at the office's
 * station at the current time. The contract is then given to the office's offered-contracts
 * placeable and registered with the contract controller. Only the local commander goes on to open
 * the contract editor, and closing it reopens the office configuration. The contract is built
 * before it is sent, so all ends receive the same object and do not each build their own.
 */
using Game.Building.SchedulerOffice;
using Game.Building.SchedulerOffice.FocusView;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Schedule;
using Game.Time;
using Mirror;
using Utils.Extensions;
using System;
using System.Linq;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("addCustomContract")]
public class AddCustomContractCommand : AbstractCommand
{
    

    public SchedulerOffice Office;
    public int Slot;
    /// <summary>
    /// May be null on the wire; in that case the receiver builds the default contract in Run.
    /// </summary>
    Contract contract;

    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteModelObjectRef(Office);
        writer.WriteInt(Slot);
        writer.WriteSavedContract(contract == null ? null : new Contract.SavedContract(contract));
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        Office = reader.ReadModelObjectRef<SchedulerOffice>();
        Slot = reader.ReadInt();
        contract = reader.ReadSavedContract()?.Load();
    }

    public override bool Validate()
    {
        // Slot must index an existing entry, so a slot count of 3 allows 0, 1 and 2 only.
        if (Office == null || Slot < 0 || Slot >= Office.Contracts.Count())
        {
            return false;
        }
        // Only an empty slot can take a contract, so a slot that is already filled is never
        // overwritten.
        return Office.Contracts[Slot] == null;
    }

    public override void Run()
    {
        if (contract == null)
        {
            contract = new Contract(null, null, TrainType.COMMUTER, Ctx.Deps.TrainRepository.GetRandomReportingNumber(), true, TimeSpan.FromHours(1), 1, null, null)
            {
                PrimaryResearchAward = 1,
                MaxSpeed = TrainTypeConfig.DefaultMaxSpeed(TrainType.COMMUTER),
                IsCustom = true,
            };
            ContractLeg leg = new(null, contract.ContractNumber, contract, ReuseMode.ARRIVE_EXIT, null, null, null, TimeSpan.Zero);
            contract.Legs.Add(leg);

            // Applies the defaults of the current level's scoring model before the first visit is
            // added, so the schedule and reward below are based on those values.
            Ctx.Deps.ContractController.ApplyModeDefaults(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel, contract);

            AddFirstVisit(contract);
        }

        // server side
        Ctx.Deps.PlaceableController.GetPlaceablesOfType<SchedulerOfficeOfferedContractsPlaceable>().Single(placeable => placeable.Office == Office).AssignCustomContract(contract, Slot);
        // Single throws unless exactly one offered-contracts placeable belongs to this office.
        Ctx.Deps.ContractController.AddContract(contract);

        // Everyone else has the contract registered by this point; only the player who issued the
        // command gets the editor.
        if (!IsLocalCommander)
        {
            return;
        }

        // client side updateView

        EditorContractFocusView contractView = new(Office.Station)
        {
            OnCloseCallback = () =>
            {
                // The configuration is reopened through a coroutine instead of directly inside the
                // close callback.
                Ctx.Deps.GameController.StartCoroutine(SchedulerOfficeConfigurationPlaceable.ReopenConfigurationLate(Office));
            },
        };
        Ctx.Deps.FocusViewController.ShowView(contractView, contract);
    }

    private void AddFirstVisit(Contract contract)
    {
        var time = Ctx.Deps.GameControllers.TimeController.CurrentTime;
        StationVisit visit = new(time, Office.Station, null)
        {
            RoutingRole = StationVisit.ERoutingRole.Contracted
        };
        var type = contract.TrainType;
        // Commuter and urban visits get a one-minute dwell; for example, a visit at 08:00 ends at
        // 08:01.
        if (type is TrainType.COMMUTER or TrainType.URBAN)
        {
            visit.To = time.Add(TimeSpan.FromMinutes(1));
        }
        contract.Legs[0].Schedule.Add(visit);

        // After the visit is added, the origin and destination rules and the leg structure are
        // corrected, then the route and the reward are recalculated, in that order.
        contract.CorrectOriginMandatoryDestinationAfterModification(0);
        contract.CorrectLegsAfterModification();
        Ctx.Deps.ContractController.RecalculateSchedule(contract.Legs[0], contract.Legs[0].Waypoints);
        contract.Legs[0].RecalculateReward();
    }
}
