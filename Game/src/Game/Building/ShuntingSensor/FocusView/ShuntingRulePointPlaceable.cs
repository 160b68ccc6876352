/*
 * Places a button on the point a shunting rule heads towards, at board coordinates scaled from the
 * point's grid position. The button offers adding only when the point is reachable and is a
 * Semaphore; otherwise it offers only removal. Clicks and hover events go to handlers given at
 * construction, which receive the point, or the whole rule for removal.
 */
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;

namespace Game.Building.ShuntingSensor.FocusView
{
  public class ShuntingRulePointPlaceable : 
    AddressablePlaceable,
    IAutoPositionPlaceable,
    IPlaceable,
    IFocusViewCollisionStaticPlaceable
  {
    private readonly bool reachable;
    private readonly ClickHandler onClick;
    private readonly RemoveHandler removeHandler;
    private readonly MouseOverHandler enterHandler;
    private readonly MouseExitHandler exitHandler;

    public override bool UsingCanvas => true;

    public UnityEngine.Vector3 PlacingPosition
    {
      get => GameBoard.ScalePoint(this.DestinationPoint);
    }

    /// <summary>
    /// E.g. a reachable point that is not a Semaphore still shows only the remove button.
    /// </summary>
    public bool RemoveOnly => !this.reachable || !this.Rule.IsPointValid;

    private UnityEngine.Vector2 DestinationPoint => this.Point.GridPoint;

    public Point Point { get; }

    private IShuntingRule Rule { get; }

    public ShuntingRulePointPlaceable(
      IShuntingRule rule,
      bool reachable,
      ClickHandler onClick,
      RemoveHandler removeHandler,
      MouseOverHandler enterHandler = null,
      MouseExitHandler exitHandler = null)
      : base("Assets/Prefabs/Placeables/Focus Views/Shunting Sensor/Shunting Rule Point View.prefab")
    {
      this.Rule = rule;
      this.Point = rule.TowardsPoint;
      this.reachable = reachable;
      this.onClick = onClick;
      this.removeHandler = removeHandler;
      this.enterHandler = enterHandler;
      this.exitHandler = exitHandler;
    }

    /// <summary>
    /// onClick is required: unlike the other three handlers, it is called without a null check.
    /// </summary>
    public void AddClicked() => this.onClick(this.Point);

    public void RemoveClicked() => this.removeHandler?.Invoke(this.Rule);

    public void HighlightPath() => this.enterHandler?.Invoke(this.Point);

    public void ClearHighlight() => this.exitHandler?.Invoke(this.Point);

    public delegate void ClickHandler(Point point);

    public delegate void RemoveHandler(IShuntingRule rule);

    public delegate void MouseOverHandler(Point point);

    public delegate void MouseExitHandler(Point point);
  }
}
