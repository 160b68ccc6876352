/*
 * Draws an office's connector line and toggles an invalid-configuration icon. Init stores the
 * office placeable. Each frame, Update redraws the connector from the placeable's placing position
 * to its ConnectorTo target. Refresh shows the icon only when the state is not ghost and the
 * configuration is invalid. Completed research re-runs Refresh with the last stored state, so the
 * icon is re-evaluated without a new state being supplied.
 */
using System;
using Game.Board;
using UnityEngine;

namespace Game.Building.Office
{
    public class BoardOfficeBase : MonoBehaviour
    {
        [Header("UI Elements")] 
        [SerializeField] private DottedLineRenderer connector;
        [SerializeField] private GameObject invalidConfigurationIcon;
        
        private IOfficePlaceable officePlaceable;
        
        private VisualState visualState;
        
        public void Init(IOfficePlaceable officePlaceable)
        {
            this.officePlaceable = officePlaceable;
        }
        
        private void Awake()
        {
            Context.Ctx.Deps.EventManager.ResearchCompleted += ResearchCompleted;
            // Dims the serialized connector color to 70% once per instance. Color times float
            // scales all four channels, so white (1,1,1,1) becomes (0.7,0.7,0.7,0.7), alpha
            // included.
            connector.SetColor(connector.GetColor() * 0.7f);
        }

        private void OnDestroy()
        {
            Context.Ctx.Deps.EventManager.ResearchCompleted -= ResearchCompleted;
        }

        private void Update()
        {
            if (officePlaceable == null) return;
            
            UpdateConnector(officePlaceable.PlacingPosition, officePlaceable.ConnectorTo);
        }

        public void UpdateConnector(Vector3 from, Vector3? to)
        {
            // A null target passes no points at all; otherwise the line runs from `from` to the
            // target.
            connector.UpdatePositions(to != null ? new [] {from, to.Value} : Array.Empty<Vector3>());
        }
        
        private void ResearchCompleted(ResearchController.ResearchItem researchItem)
        {
            Refresh(visualState);
        }
        
        public void Refresh(VisualState visualState)
        {
            this.visualState = visualState;

            // Ghosts never show the icon. Before Init there is no placeable to check, so the icon
            // is hidden too.
            if(officePlaceable == null || this.visualState == VisualState.Ghost)
            {
                invalidConfigurationIcon.SetActiveWithCheck(false);
                return;
            }

            invalidConfigurationIcon.SetActiveWithCheck(!officePlaceable.IsConfigurationValid);
        }
    }
}
