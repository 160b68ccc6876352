/*
 * Names the five train types a contract can use.
 */
namespace Game.Contract
{
    public enum TrainType
    {
        FREIGHT,
        IC,
        REG,
        COMMUTER,
        URBAN
    }
}
