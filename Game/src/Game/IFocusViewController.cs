/*
 * Contract for the controller that manages the current focus view. A view is shown with a model of
 * matching type, refreshed or refocused around a placeable group, and hidden with optional
 * game-mode and close-callback behaviour. It also stores placeable positions per node under a
 * string key so they can be read back.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;

namespace Game
{
  using Game.FocusViews;
  using Railroad;

  public interface IFocusViewController
  {
    /// <summary>
    /// The shared type parameter ties the view to its model type, so showing a view with a model of
    /// the wrong type fails at compile time.
    /// </summary>
    void ShowView<T>(IFocusView<T> focusView, T model) where T : IFocusViewModel;
    void RefreshCurrentView(PlaceableGroup placeableGroup, bool focus = true);
    Bounds RefocusCurrentView();
    T GetView<T>() where T : IFocusView;
    void Clear();

    /// <summary>
    /// Takes the same flags as HideView, but returns a bool so the caller can tell whether the view
    /// was hidden.
    /// </summary>
    bool AttemptHideView(bool changeGameMode = true, bool ignoreOnCloseCallback = false);
    void HideView(bool changeGameMode = true, bool ignoreOnCloseCallback = false);

    bool IsFocusViewActive();
    bool IsFocusViewStoppingTime();
    bool HandleSecondaryAction();
    bool IsFocusViewActive<TFocusView>() where TFocusView : IFocusView;

    bool TimeHiddenInFocusView { get; }

    void PlaceGroup(PlaceableGroup group);

    void SetMaterialsAlpha(float alpha);

    /// <summary>
    /// The return type is nullable, so an implementer can report that no position is stored for
    /// this node and key.
    /// </summary>
    Vector3? GetPlaceablePosition(Node node, string key);

    void SavePlaceablePosition(Node node, string key, Vector3 position);

  }
}
