/*
 * Shows every leg of a contract as a chain of timelines inside one container. Once the container's
 * board object loads, a coroutine on the GameController places a timeline for each leg, with an
 * intermission between consecutive legs, while the container stays inactive. Between placements it
 * checks that the contract's icon is still highlighted or selected, and tears everything down if
 * not. Destroy stops the coroutine and destroys every child placed so far.
 */
using System.Collections;
using System.Collections.Generic;
using Game.GameIcons.OfferedContract;
using System.Linq;
using Game.Context;
using Game.Contract;
using UnityEngine;

namespace Game.Placeables.Items
{
    public class MultiTimelinesPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private readonly Game.Contract.Contract contract;
        
        public Vector3 PlacingPosition { get; }

        private AbstractContractIconPlaceable contractIconPlaceable;

        /// <summary>
        /// The icon is looked up lazily by contract and cached once found. SingleOrDefault throws
        /// if more than one icon matches. With no icon, the timelines count as hidden.
        /// </summary>
        private bool IsTimelineHidden
        {
            get
            {
                if (contractIconPlaceable == null)
                {
                    contractIconPlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<AbstractContractIconPlaceable>()
                        .SingleOrDefault(placeable => Equals(placeable.Contract, contract));
                }

                if (contractIconPlaceable == null)
                {
                    return true;
                }
                return !contractIconPlaceable.IsHighlighted && !contractIconPlaceable.IsSelected;
            }
        }

        /// <summary>
        /// Each child is recorded before its placement starts, so Destroy also removes children
        /// that are only partly placed.
        /// </summary>
        private readonly List<IPlaceable> placeablesToDestroy = new List<IPlaceable>();

        private Coroutine placingCoroutine;
        
        public MultiTimelinesPlaceable(Game.Contract.Contract contract) : base("Assets/Prefabs/UI/Board/Multi Timelines View.prefab")
        {
            this.contract = contract;
        }
        
        private IEnumerator PlaceTimelines()
        {
            // Without a GameObject, nothing is placed.
            if (GameObject == null)
                yield break;
            // Kept inactive so the chain only appears once every leg is placed.
            GameObject.SetActive(false);
            
            foreach (var contractLeg in contract.Legs)
            {
                // Checked both before and after each awaited placement, because hover or selection
                // may end while the placement is running.
                if (IsTimelineHidden)
                {
                    Destroy();
                    yield break;
                }
                var contractTimelinePlaceable = new ContractTimelinePlaceable(contractLeg);
                placeablesToDestroy.Add(contractTimelinePlaceable);
                yield return Ctx.Deps.PlaceableController.PlaceCoroutine(contractTimelinePlaceable, GameObject.transform.position, GameObject);
                if (IsTimelineHidden)
                {
                    Destroy();
                    yield break;
                }

                // Legs are compared with Equals against the last leg, so any leg equal to it gets
                // no intermission after it.
                if (!Equals(contractLeg, contract.Legs.Last()))
                {
                    var timelineIntermissionPlaceable = new TimelineIntermissionPlaceable(contractLeg.Intermission);
                    placeablesToDestroy.Add(timelineIntermissionPlaceable);
                    yield return Ctx.Deps.PlaceableController.PlaceCoroutine(timelineIntermissionPlaceable, GameObject.transform.position, GameObject);
                }
            }
            
            GameObject.SetActive(true);
        }
        
        protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
        {
            base.OnBoardObjectLoaded(boardPlaceable);
            // The handle is kept so that Destroy can stop placement midway.
            placingCoroutine = Ctx.Deps.GameController.StartCoroutine(PlaceTimelines());
        }

        /// <summary>
        /// Stopping the coroutine first keeps it from adding children after teardown.
        /// </summary>
        public override void Destroy()
        {
            if (placingCoroutine != null)
            {
                Ctx.Deps.GameController.StopCoroutine(placingCoroutine);
                placingCoroutine = null;
            }
            
            base.Destroy();
            
            foreach (var placeable in placeablesToDestroy)
            {
                placeable.Destroy();
            }
        }
    }
}
