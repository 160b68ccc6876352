using Game.Railroad;

namespace Game.FocusViews
{
    /// Used for marking IFocusViewModel objects which can save position (e.g. map, stations, trains)
    public interface ISavedPositionPlaceable
    {
        /// The key for saving position (e.g. station shortname)
        string KeyForPositionCache { get; }

        /// The field keeping the data is typed as Node, to avoid actually
        /// concrete type pollution (e.g. BoardAutoblock).
        /// The "Node" objects stored in the FocusViewController should be named using
        /// the "...ForPositionCache" suffix.
        /// The cast to the actual, e.g. AutoBlock, can be obtained like this:
        ///     try { board = (BoardAutoBlock) item.NodeForPositionCache; } ...
        Node NodeForPositionCache { get; }
    }
}
