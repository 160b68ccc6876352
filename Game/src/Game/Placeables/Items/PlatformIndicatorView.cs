/*
 * View for a platform label. SetPlaceable copies the number text once. Update then recolours it
 * every frame: highlighted with zoom scaling for a used platform, default for an active one,
 * disabled otherwise. Show and Hide toggle only the text background.
 */
using Game.Context;
using Game.Hud;
using TMPro;
using UnityEngine;

namespace Game.Placeables.Items
{
    public class PlatformIndicatorView : BoardPlaceable, IFocusViewCollisionStaticPlaceable
    {
        [SerializeField] private TMP_Text platformText;
        
        [SerializeField] private GameObject platformTextBackground;
        
        [SerializeField] private ScaleWithZoom scaleWithZoom;

        public Color Color
        { 
            set => platformText.color = value; 
        }

        public string PlatformText
        { 
            get => platformText.text;
            set
            {
                platformText.SetText(value); 
                // Forces TextMesh Pro to rebuild the mesh now, so the text's geometry matches the
                // new value at once.
                platformText.ForceMeshUpdate();
            }
        }
        
        private PlatformIndicatorPlaceable platformIndicatorPlaceable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // A placeable of another type throws InvalidCastException here.
            platformIndicatorPlaceable = (PlatformIndicatorPlaceable) placeable;
            PlatformText = platformIndicatorPlaceable.PlatformText;
        }

        private void Update()
        {
            if (platformIndicatorPlaceable == null)
            {
                return;
            }

            // The used state takes priority over the active state.
            if (platformIndicatorPlaceable.IsPlatformUsed)
            {
                Color = Ctx.Deps.Colors.HighlightedColor;
                scaleWithZoom.enabled = true;
            } else if (platformIndicatorPlaceable.IsPlatformActive)
            {
                Color = Ctx.Deps.Colors.DefaultColor;
                scaleWithZoom.enabled = false;
                // Resets the scale, so any zoom scaling from the used state does not remain once
                // zoom scaling is switched off.
                transform.localScale = new Vector3(1, 1, 1);
            }
            else
            {
                Color = Ctx.Deps.Colors.UiDisabledColor;
                scaleWithZoom.enabled = false;
                transform.localScale = new Vector3(1, 1, 1);
            }
        }

        public void Show()
        {
            platformTextBackground.gameObject.SetActiveWithCheck(true);
        }

        public void Hide()
        {
            platformTextBackground.gameObject.SetActiveWithCheck(false);
        }
    }
}
