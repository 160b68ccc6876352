/*
 * Declares board-element interfaces. Highlightable combines Unity's pointer enter and exit
 * handlers with IFocusable, so one highlightable object receives hover events and also reports the
 * Bounds that focus code can target.
 */
using Game.Configuration;
using UnityEngine.EventSystems;

namespace Game.Board
{
  public interface Highlightable : IPointerEnterHandler,
                                   IPointerExitHandler,
                                   IFocusable
  {
    void Hide();
    void HighlightForSelection();
    void Deselect();
    void Refresh();
    void Clear();
  }

  public interface IColors
  {
    /// <summary>
    /// A static field in an interface is one value for the whole program, not one per implementer.
    /// It holds its type's default until something assigns it.
    /// </summary>
    static ColorsProfile DefaultColors;
  }

  public interface IFocusable
  {
    UnityEngine.Bounds GetBounds();
  }
}
