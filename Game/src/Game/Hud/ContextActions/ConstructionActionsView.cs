/*
 * Fills a fixed set of action views from a list of actions and runs an action when its view's
 * input fires. The setter gives item i to view i with ActionExecuted as the callback and clears
 * views past the list end. The background shows only when the list has items. Execution is skipped
 * while the pointer is over UI or the camera panned during this click.
 */
using System.Collections.Generic;
using Game.Board.Build;
using Game.Building;
using Game.Context;
using UIElements.ActionWheel;
using UnityEngine;

namespace Game.Hud.ContextActions
{
    public class ConstructionActionsView : MonoBehaviour
    {
        [Header("Context action icons & descs")]
        [SerializeField] private List<ConstructionActionView> constructionActionViews;
        [SerializeField] private GameObject background;

        private List<ConstructionAction> constructionActions = new List<ConstructionAction>();

        private void Awake()
        {
            foreach (ConstructionActionView constructionActionView in constructionActionViews)
                constructionActionView.gameObject.SetActive(false);
            
            background.SetActive(false);
        }

        public List<IExecutableAction> ConstructionActions
        {
            set
            {
                // Views past the list end, or all views when the list is null, get a null action
                // and are deactivated; actions beyond the number of views are not shown.
                for(int i = 0; i < constructionActionViews.Count && i < constructionActionViews.Count; i++)
                {
                    if (i >= (value?.Count ?? 0))
                    {
                        constructionActionViews[i].SetAction(null, null);
                    }
                    else
                    {
                        constructionActionViews[i].SetAction(value[i], ActionExecuted);
                    }
                }
                
                // A null list makes the comparison false, so the background hides just as for an
                // empty list.
                background.SetActiveWithCheck(value?.Count > 0);
            }
        }
        
        private void ActionExecuted(IExecutableAction action, ConstructionActionView view)
        {
            // Unity's overloaded equality reports a destroyed component as null, so a late input
            // callback exits here.
            if (this == null)
                return;

            if (Ctx.Deps.InputController.IsMouseOverUI() || Ctx.Deps.CameraController.BoardCamera.PannedThisClick)
            {
                return;
            }
            
            GetComponentInParent<ConstructionCursor>().ClearHighlight();

            // A non-executable result plays the error animation with the result's message on the
            // view that fired.
            ConstructionAction.ExecutionResult actionExecuted = action.Execute();
            if (!actionExecuted.Executable && view != null)
            {
                view.ErrorAnimation(actionExecuted.Message);
            }
        }
    }
}
