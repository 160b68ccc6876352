namespace Game.Contract
{
    /// <summary>
    /// Decides whether a contract repeats or runs one train.
    /// </summary>
    public enum ContractType
    {
        Recurrent, // repeats itself periodically
        OneOff // a single long-distance train
    }
}
