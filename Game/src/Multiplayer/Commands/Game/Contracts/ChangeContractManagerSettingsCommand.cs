/*
 * Changes settings of the automated contract manager. Each nullable field is sent in a fixed
 * order, and null means the setting is left as it is. The mandatory station carries its own flag,
 * so that clearing it to null can be told apart from leaving it unchanged. Urban, regional and
 * freight are applied only when the panel model reports them as available. After applying the
 * settings, an open manager panel is told to update.
 */
using Game.Context;
using Game.Hud.InGame.ConfigurationPanel.Variants;
using Mirror;
using Utils.Extensions;
using Game.Railroad;
using Game.Hud.InGame.ConfigurationPanel;

namespace Multiplayer.Commands.Game.Contracts;

[CommandName("changeContractManagerSettings")]
public class ChangeContractManagerSettingsCommand : AbstractCommand
{
    public bool? IntercityEnabled;
    public bool? CommuterEnabled;
    public bool? UrbanEnabled;
    public bool? RegionalEnabled;
    public bool? FreightEnabled;
    public int? MinimumReward;
    private Station mandatoryStation;
    public Station MandatoryStation
    {
        get => mandatoryStation;
        // Any assignment marks the station for propagation, including an assignment of null, which
        // clears the station.
        set
        {
            mandatoryStation = value;
            propagateStation = true;
        }
    }
    bool propagateStation;


    public override void NetworkSerialize(NetworkWriter writer)
    {
        writer.WriteBoolNullable(IntercityEnabled);
        writer.WriteBoolNullable(CommuterEnabled);
        writer.WriteBoolNullable(UrbanEnabled);
        writer.WriteBoolNullable(RegionalEnabled);
        writer.WriteBoolNullable(FreightEnabled);
        writer.WriteIntNullable(MinimumReward);
        writer.WriteStation(MandatoryStation);
        writer.WriteBool(propagateStation);
    }

    public override void NetworkDeserialize(NetworkReader reader)
    {
        IntercityEnabled = reader.ReadBoolNullable();
        CommuterEnabled = reader.ReadBoolNullable();
        UrbanEnabled = reader.ReadBoolNullable();
        RegionalEnabled = reader.ReadBoolNullable();
        FreightEnabled = reader.ReadBoolNullable();
        MinimumReward = reader.ReadIntNullable();
        // This setter call sets propagateStation to true, so the flag read on the next line must
        // come after it to restore the sender's value.
        MandatoryStation = reader.ReadStation();
        propagateStation = reader.ReadBool();
    }

    public override void Run()
    {
        // A fresh model is created only to read which contract types are available at this moment.
        AutomatedContractsManagerPanelModel model = new();

        if (IntercityEnabled.HasValue)
        {
            Ctx.Deps.ContractController.ICEnabled = IntercityEnabled.Value;
        }
        if (CommuterEnabled.HasValue)
        {
            Ctx.Deps.ContractController.CommuterEnabled = CommuterEnabled.Value;
        }
        if (UrbanEnabled.HasValue && model.RecurrentUrbanAvailable)
        {
            Ctx.Deps.ContractController.UrbanEnabled = UrbanEnabled.Value;
        }
        if (RegionalEnabled.HasValue && model.RecurrentRegionalAvailable)
        {
            Ctx.Deps.ContractController.RegionalEnabled = RegionalEnabled.Value;
        }
        if (FreightEnabled.HasValue && model.OneTimeFreightAvailable)
        {
            Ctx.Deps.ContractController.FreightEnabled = FreightEnabled.Value;
        }
        if (MinimumReward.HasValue)
        {
            // Zero clears the minimum reward to null, while any other value is stored as it is.
            Ctx.Deps.ContractController.MinimumReward = MinimumReward.Value == 0 ? null : MinimumReward.Value;
        }
        if (propagateStation)
        {
            Ctx.Deps.ContractController.MandatoryStation = MandatoryStation;
        }

        Ctx.Deps.UI.ConfigurationPanelController.GetConfigurationPanelView<AutomatedContractsManagerPanelView>()?.UpdateSettings();
    }
}
