/*
 * Board-side object for an office placeable. When a placeable is assigned, it hands that placeable
 * to a BoardOfficeBase child. It passes connector updates straight through to the child. After
 * each base refresh it pushes the current visual state to the child, unless the object is cleared.
 */
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.Office
{
    public abstract class BoardOffice<TOffice> : BuildableBoardPlaceable<TOffice>, IRailroadNodesProhibitive where TOffice : Office
    {
        [SerializeField] private BoardOfficeBase boardOfficeBase;
        
        public OfficePlaceable<TOffice> OfficePlaceable => (OfficePlaceable<TOffice>) Placeable;
        
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The `as` cast gives null for a placeable that is not an office placeable.
            // BoardOfficeBase then hides its icon and stops updating the connector in Update.
            boardOfficeBase.Init(placeable as IOfficePlaceable);
        }

        public void UpdateConnector(Vector3 from, Vector3? to)
        {
            boardOfficeBase.UpdateConnector(from, to);
        }

        public override void Refresh()
        {
            base.Refresh();
            
            if (IsCleared) return;
            
            boardOfficeBase.Refresh(State);
        }
    }
}
