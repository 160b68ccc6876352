/*
 * Lists the states a contract can hold, from offered to purged.
 */
namespace Game.Contract
{
    public enum ContractStatus
    {
        OFFERED,
        TRIAL,
        REJECTED,
        ACCEPTED,
        MANDATORY_LOADING_ONLY,
        FULFILLED,
        PURGED
    }
}
