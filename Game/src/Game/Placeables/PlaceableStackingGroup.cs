/*
 * Arranges placeables that are stacked together, either collapsed into one visible item or
 * expanded into a row of offset items. Refresh sets the visibility, offset, offset index and
 * sorting order of every member from the sorted list and the Expanded flag. The group subscribes
 * to the event manager's EmptyPrimaryAction, which collapses it, and Clear must be called when the
 * group is dropped to remove that subscription. Half a second after construction it checks whether
 * any member requires expansion, and CheckExpansionWithDelay restarts that check so only the
 * latest request runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Context;
using UnityEngine;

namespace Game.Placeables
{
    public class PlaceableStackingGroup
    {
        public bool Expanded { get; private set; }
        
        public int Count => placeablesInGroup.Count;

        private readonly List<IStackingPlaceable> placeablesInGroup = new List<IStackingPlaceable>();

        private Coroutine delayedExpansionCoroutine;

        public PlaceableStackingGroup(IStackingPlaceable placeable)
        {
            Add(placeable);
            Ctx.Deps.EventManager.EmptyPrimaryAction += EmptyAction;
            // The first expansion check is delayed by half a second so members added soon after
            // construction are taken into account.
            Ctx.Deps.GameController.StartCoroutine(CheckExpansionDelayed());
        }

        private void EmptyAction()
        {
            // Collapses without looking at RequiresGroupToBeExpanded.
            Expanded = false;
            Refresh();
        }

        public void Clear()
        {
            Ctx.Deps.EventManager.EmptyPrimaryAction -= EmptyAction;
        }

        public void Add(IStackingPlaceable placeable)
        {
            placeablesInGroup.Add(placeable);
            // Sorting uses the members' default comparison, so their list order, and with it
            // sorting order and offsets, follows that comparison.
            placeablesInGroup.Sort();
            Refresh();
        }

        public void Remove(IStackingPlaceable stackingPlaceable)
        {
            // Removing a placeable that is not in the group does nothing.
            if (placeablesInGroup.Contains(stackingPlaceable))
            {
                placeablesInGroup.Remove(stackingPlaceable);
                Refresh();
            }
        }
    
        private void Refresh()
        {
            bool firstNonExpandedWasSet = false; 
            int offsetGroupIterator = 0;
            for (int i = 0; i < placeablesInGroup.Count; i++)
            {
                if (Expanded || placeablesInGroup[i].AlwaysExpanded)
                {
                    placeablesInGroup[i].Visible = true;
                    // Only expanded members advance the counter, so offsets stay contiguous;
                    // expanded with three members gives step*0, step*1 and step*2.
                    placeablesInGroup[i].OffsetInGroup = placeablesInGroup[i].OffsetStep * offsetGroupIterator;
                    placeablesInGroup[i].OffsetInGroupIndex = offsetGroupIterator;
                    ++offsetGroupIterator;
                }
                else
                {
                    placeablesInGroup[i].OffsetInGroup = Vector3.zero;
                    placeablesInGroup[i].OffsetInGroupIndex = 0;
                    // When collapsed, only the first non-expanded member stays visible. For
                    // example, with three members where the second is AlwaysExpanded, the first
                    // shows at zero, the second shows at step*0 with index 0, and the third is
                    // hidden.
                    if (!firstNonExpandedWasSet)
                    {
                        placeablesInGroup[i].Visible = true;
                        firstNonExpandedWasSet = true;
                    }
                    else placeablesInGroup[i].Visible = false;
                }
                // The sorting order follows the list index whether a member is expanded or not.
                placeablesInGroup[i].SortingOrderByIndexInGroup = i;
            }
        }

        public void Expand()
        {
            Expanded = true;
            Refresh();
        }

        private void Collapse()
        {
            Expanded = false;
            Refresh();
        }

        private IEnumerator CheckExpansionDelayed()
        {
            yield return new WaitForSeconds(0.5f);
            CheckExpansion();
        }

        public void CheckExpansion()
        {
            foreach (var placeable in placeablesInGroup)
            {
                if (placeable.RequiresGroupToBeExpanded)
                {
                    // One member requiring expansion is enough to expand the whole group.
                    Expand();
                    return;
                }
            }

            Collapse();
        }

        public void CheckExpansionWithDelay()
        {
            if (delayedExpansionCoroutine != null)
            {
                // Stops any check still pending so the group settles half a second after the last
                // call; the coroutine started by the constructor is not tracked here and still
                // runs.
                Ctx.Deps.GameController.StopCoroutine(delayedExpansionCoroutine);
            }

            delayedExpansionCoroutine = Ctx.Deps.GameController.StartCoroutine(CheckExpansionDelayed());
        }
    }
}
