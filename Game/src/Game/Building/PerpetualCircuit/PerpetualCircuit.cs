/*
 * Holds a perpetual circuit as a model object bound to one semaphore, whose grid point it uses as
 * its own position and name. Changes to Executing are pushed to the attached board object as a
 * Normal or Disabled visual state. Saving stores only a reference to the semaphore; Executing is
 * not saved, and the board object derives it again from the semaphore's perpetual route when
 * placed.
 */
using System;
using Game.Board;
using Game.Context;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.PerpetualCircuit
{
    public class PerpetualCircuit : IGrabbableModelObject, IMovable
    {
        public Railroad.Semaphore Semaphore { get; private set; }
        public bool Executing
        {
            get => executing;
            set
            {
                executing = value;
                // Without a board object the flag still changes, but nothing is redrawn.
                if (BoardPerpetualCircuit != null)
                {
                    BoardPerpetualCircuit.State = executing ? VisualState.Normal : VisualState.Disabled;
                    BoardPerpetualCircuit.Refresh();
                }
            }
        }

        private bool executing;
        
        public Vector2? GrabbedFrom => GridPoint;

        public PerpetualCircuit(Railroad.Semaphore semaphore)
        {
            Semaphore = semaphore;
        }

        /// <summary>
        /// Moving rebinds the circuit to the semaphore at the new point, so its grid point and name
        /// follow. It expects a BoardSemaphore at that point.
        /// </summary>
        public void MoveTo(Vector2 gridPoint)
        {
            Semaphore = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(gridPoint).Semaphore;
        }
        public bool BuiltFromInventory { get; set; }

        public Vector2 GridPoint => Semaphore.GridPoint;

        public IBoardObject BoardObject => BoardPerpetualCircuit;
        /// <summary>
        /// Because the name comes from the grid point, two circuits on one semaphore would share a
        /// name; the builder refuses a second circuit on a point that already has one.
        /// </summary>
        public string Name => $"{nameof(PerpetualCircuit)}:{GridPoint.x}:{GridPoint.y}";
        public string FriendlyName => Name;
        public ISavedModelObjectData GetSavedModelObjectData() => new SavedPerpetualCircuit(this);
        // The name follows from the semaphore's grid point, which the saved data already restores.
        public void SetNameAfterLoad(string name) { }
        public BoardPerpetualCircuit BoardPerpetualCircuit { get; set; }

        
        public void OnBulldozedIrreversibly()
        {
            BoardPerpetualCircuit.Destroy();
        }

        [Serializable]
        public class SavedPerpetualCircuit : ISavedModelObjectData
        {
            /// <summary>
            /// A node reference rather than the semaphore object, resolved back to a node by
            /// GetNode when loading.
            /// </summary>
            private Railroad.SavedNodeReference semaphore;

            private SavedPerpetualCircuit() { }

            public SavedPerpetualCircuit(PerpetualCircuit perpetualCircuit)
            {
                semaphore = new Railroad.SavedNodeNameReference(perpetualCircuit.Semaphore);
            }

            public PerpetualCircuit Load()
            {
                // Loading builds a fresh circuit with Executing false and no board object.
                return new PerpetualCircuit((Railroad.Semaphore)semaphore.GetNode());
            }

            IModelObject ISavedModelObjectData.Create() => Load();
        }
    }
}
