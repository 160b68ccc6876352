/*
 * Unity view for a rule point. When a placeable is assigned, it shows exactly one of its add and
 * remove buttons according to RemoveOnly. It forwards button clicks and pointer enter/exit to the
 * placeable, which passes hovers on to its highlight handlers.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Building.ShuntingSensor.FocusView
{
  public class ShuntingRulePointView : 
    BoardPlaceable,
    IPointerEnterHandler,
    IEventSystemHandler,
    IPointerExitHandler
  {
    [SerializeField]
    private NormalButton AddButton;
    [SerializeField]
    private NormalButton RemoveButton;
    private ShuntingRulePointPlaceable placeable;

    public override void SetPlaceable(IPlaceable placeable)
    {
      base.SetPlaceable(placeable);
      // SetPlaceable must run before any click or pointer event, because the handlers use this
      // field without a check.
      this.placeable = (ShuntingRulePointPlaceable)placeable;
      this.AddButton.gameObject.SetActive(!this.placeable.RemoveOnly);
      this.RemoveButton.gameObject.SetActive(this.placeable.RemoveOnly);
    }

    public void AddClicked() => this.placeable.AddClicked();

    public void RemoveClicked() => this.placeable.RemoveClicked();

    public void OnPointerEnter(PointerEventData eventData) => this.placeable.HighlightPath();

    public void OnPointerExit(PointerEventData eventData) => this.placeable.ClearHighlight();
  }
}
