/*
 * A placeable that puts the task icon prefab for a SubTask at the center of its tagged board area,
 * at PlaceableController's Z position. Interlinking hands the subtask to the prefab's
 * TaskBoardIcon with no setup delay.
 */
using Game.Placeables;
using Game.Placeables.Items;
using Game.Tasks.SubTasks;
using UnityEngine;

namespace Game.Tasks.Visuals
{
    public class TaskPlaceable : ModelObjectPlaceable<SubTask>
    {
        private SubTask SubTask
        {
            get => modelObject;
        }

        public TaskPlaceable( SubTask subTask ) : base( subTask, "Placeables/Task Icon.prefab" ) { }

        public override Vector3 PlacingPosition
        {
            // Requires GameBoardAreaToTag to be non-null; the z component comes only from
            // PlaceableController.ZPosition.
            get { return SubTask.GameBoardAreaToTag.GetBounds().center + new Vector3( 0, 0, PlaceableController.ZPosition ); }
        }

        protected override void Interlink()
        {
            GetBoardObject<TaskBoardIcon>()
                .SetTask( SubTask, 0 );
        }
    }
}
