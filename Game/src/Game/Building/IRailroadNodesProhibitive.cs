namespace Game.Building
{
    /// <summary>
    /// A board object on whose cells no railroad nodes may be built.
    /// </summary>
    public interface IRailroadNodesProhibitive : IBoardObject
    {
    }
}
