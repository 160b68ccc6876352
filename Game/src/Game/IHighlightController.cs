/*
 * Creates Highlighter handles for a UI rect, a bounds box (optionally expanded by a Vector2), or
 * an IFocusable. ClearHighlight takes a handle back.
 */
using Game.Board;
using Game.Hud;
using UnityEngine;

namespace Game
{
  public interface IHighlightController
  {
    Highlighter Highlight(RectTransform transform);
    Highlighter Highlight(Bounds bounds);
    Highlighter Highlight(Bounds bounds, Vector2 expands);
    void ClearHighlight(Highlighter highlighter);
    Highlighter Highlight(IFocusable focusable);
  }
}
