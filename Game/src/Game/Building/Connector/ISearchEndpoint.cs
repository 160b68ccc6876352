using System.Collections.Generic;
using Game.Board.Build;

namespace Game.Building.Connector
{
    /// <summary>
    /// This interface is used by the connector construction tool and provides information where and how the construction
    /// tool can start to search for another connection. This can be a tunnel, an oversized crossing(!) or a dead end.
    /// </summary>
    public interface ISearchEndpoint
    {
        /// <summary>
        /// The cell from which the search starts.
        /// </summary>
        GridCell GridCell { get; }

        /// <summary>
        /// Allows to specify all search directions for scenarios like tunnels, dead ends, or tracks.
        /// </summary>
        List<GridDirection> SearchDirections { get; }
    }
}
