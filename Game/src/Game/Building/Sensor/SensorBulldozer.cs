/*
 * Bulldozer for sensors. It adds a container-level state check after the base checks, and it
 * removes the accessory and then its container once the container becomes empty.
 */
namespace Game.Building.Sensor;

using Board;
using Railroad;
using Utils;
using static Context.Ctx;

public class SensorBulldozer<TBoardTrackAccessory, TBuildingItem>
    : PointBulldozer<TBoardTrackAccessory, TBuildingItem>
    where TBoardTrackAccessory : BoardTrackAccessory where TBuildingItem : IBuildingItem {
    public override void Reevaluate() {
        base.Reevaluate();
        // The container check runs only when the base checks already allow bulldozing.
        if (!canBulldoze) {
            return;
        }

        BoardTrackAccessory boardTrackAccessory = GetBoardNode<BoardTrackAccessory>();
        TrackAccessory trackAccessory = boardTrackAccessory.TrackAccessory;
        TrackAccessoryContainer container = trackAccessory.BelongsTo;

        // The container's state decides the final result and message, replacing the base outcome.
        EvaluateState(container, out bool canBulldoze0,
            out CachedLocalizedString cantBulldozeMessage0);
        canBulldoze = canBulldoze0;
        cantBulldozeMessage = cantBulldozeMessage0;
    }

    protected override void PerformBulldozing() {
        TrackAccessory toRemove =
            ((BoardTrackAccessory)GetOwnBoardObject()).TrackAccessory;
        TrackAccessoryContainer container = toRemove.BelongsTo;
        // The accessory always leaves the board. A null container ends the work there.
        GameBoard.RemoveTrackAccessory(toRemove);
        if (container == null) {
            return;
        }

        container.RemoveTrackAccessory(toRemove);
        // The container is removed only once it is empty, so accessories that remain in it keep
        // their container.
        if (container.IsEmpty()) {
            GameBoard.RemoveTrackAccessoryContainer(container);
        }
    }
}
