using Game.Context;
using Game.Hud.MainMenu.Pages;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

/// <summary>
/// Checks if the ScreenWidth and ScreenHeight are different from their previous values during an update of the RectTransform dimensions
/// and resets the UI scale when they are.
/// </summary>
public class ScreenSizeChangedHandler : UIBehaviour
{
    private int previousScreenWidth;
    private int previousScreenHeight;
    private bool initialized;

    /// <summary>
    /// A callback that is called when the dimensions of the RectTransform this is attached to change.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        // The first dimension change only records the size, so startup layout never resets the
        // scale.
        if (!initialized)
        {
            previousScreenWidth = Screen.width;
            previousScreenHeight = Screen.height;
            initialized = true;
            return;
        }
        // Fullscreen changes are ignored and the stored size stays the same, so leaving fullscreen
        // compares against the last windowed size.
        if (Screen.fullScreen) return;
        if (Screen.width != previousScreenWidth || Screen.height != previousScreenHeight) 
        { 
            OptionsPage.ApplyUIScale(UiScalingUtils.GetUiScaleSafeDefault());
            // Applies the default scale first, then raises the event so listeners read the new
            // scale.
            Ctx.Deps.EventManager.TriggerUIScaleReset();
        }
        previousScreenWidth = Screen.width;
        previousScreenHeight = Screen.height;
    }
}
