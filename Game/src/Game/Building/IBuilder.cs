using Game.Board.Build;
using UnityEngine;

namespace Game.Building
{
    /// <summary>
    /// A construction worker that places one building item at a time.
    /// </summary>
    public interface IBuilder : IConstructionWorker
    {
        /// <summary>
        /// True when the building snaps to half-cell positions instead of whole cells.
        /// </summary>
        bool HalfCell { get; }

        /// The prefab instance used for the focus/further configuration.
        IBoardObject Ghost { get; }

        /// <summary>
        /// Must run before the ghost is shown; it sets the model to place and its start point.
        /// </summary>
        void InitWith(IModelObject modelObject, Vector2 at);

        /// The building has been placed from the builder into the world.
        /// Time to wrap-up initialization and maybe prepare again for the next building?
        void OnBuildingFinished();
    }
}
