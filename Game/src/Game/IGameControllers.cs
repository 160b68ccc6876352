/*
 * Gathers the game's controllers behind read-only properties, so callers reach time, money, score,
 * routing, localization, spawning, timetable, buying, hints, tasks, trains and decorations through
 * one object. Some properties are interfaces and others are concrete classes.
 */
using Game.Decoration;
using Game.Score;
using Game.Schedule;
using Game.Tasks;
using Game.Time;

namespace Game
{
  public interface IGameControllers
  {
    ITimeController TimeController { get; }
    Wallet Wallet { get; }
    IncreasingScore IncreasingScore { get; }
    ManualRoutingController ManualRoutingController { get; }
    LocalizationController LocalizationController { get; }
    ITrainSpawnController TrainSpawnController { get; }
    ITimetable Timetable { get; }
    BuyController BuyController { get; }
    HintsController HintsController { get; }
    ITasksController TasksController { get; }
    TrainController TrainController { get; }
    IDecorationController DecorationController { get; }
  }
}
