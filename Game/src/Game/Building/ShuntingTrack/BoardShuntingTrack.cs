/*
 * Displays a shunting track and keeps its label in step with the model. Refresh sets the colour,
 * the group letter and the invalid-configuration marker, and configuring opens the group focus
 * view. Hovering a built track highlights every shunting track that shares its group until the
 * pointer leaves. Ghost previews skip both the tint and the hover highlighting.
 */
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.FocusViews;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;

namespace Game.Building.ShuntingTrack
{
    public class BoardShuntingTrack : BoardTrackAccessory
    {
        [SerializeField] 
        private TMP_Text shuntingGroup;

        /// <summary>
        /// Null when the view holds no ShuntingTrack model, which Refresh guards against before
        /// reading the group.
        /// </summary>
        private ShuntingTrack ShuntingTrack => (ShuntingTrack) TrackAccessory;

        public override void Refresh()
        {
            base.Refresh();

            // Ghost previews keep the ghost display's colour. Every view first shows the group that a
            // newly built track would receive, and the model's own group replaces it below once one exists.
            if (State != VisualState.Ghost)
            {
                SpriteRenderer.color = CurrentColor;
            }
            shuntingGroup.text = Building.ShuntingTrack.ShuntingTrack.NextShuntingGroup;

            if (ShuntingTrack == null) 
                return;
            
            shuntingGroup.text = ShuntingTrack.ShuntingGroup;
            // The marker appears for a null or empty group, for example after ClearConfiguration
            // has set the group to null.
            InvalidConfiguration.SetActiveWithCheck(string.IsNullOrEmpty(ShuntingTrack.ShuntingGroup));
        }

        public override bool OnConfigureAction()
        {
            Ctx.Deps.FocusViewController.ShowView(new ShuntingTrackConfigurationFocusView(), ShuntingTrack);
            return true;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            if (State == VisualState.Ghost)
                return;
            
            foreach (var node in Ctx.Deps.NodeRepository.GetNodes())
            {
                // Only shunting tracks whose group equals this one's match, and null groups never
                // match, so a track with no group highlights nothing. For example, hovering a
                // group "b" track highlights every "b" track.
                if (node is not ShuntingTrack shuntingTrack || shuntingTrack.ShuntingGroup == null || shuntingTrack.ShuntingGroup != ShuntingTrack.ShuntingGroup)
                    continue;
                    
                node.BoardNode.HighlightForSelection();
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            if (State == VisualState.Ghost)
                return;
            
            foreach (var node in Ctx.Deps.NodeRepository.GetNodes())
            {
                if (node is not ShuntingTrack shuntingTrack || shuntingTrack.ShuntingGroup == null || shuntingTrack.ShuntingGroup != ShuntingTrack.ShuntingGroup)
                    continue;
                    
                // Uses the same filter as OnPointerEnter, so the tracks highlighted on entry are
                // the ones deselected here, as long as no group changed in the meantime.
                node.BoardNode.Deselect();
            }
        }
    }
}
