namespace Game.Hud.InGame.InfoPanel.Variants
{
    /// <summary>
    /// Vehicle kinds of the contract editor's composition row; the value indexes the vehicle
    /// button's icon list.
    /// </summary>
    public enum VehicleCode
    {
        LOCOMOTIVE = 0,
        PASSENGER_CAR = 1,
        CARGO_CAR = 2
    }
}
