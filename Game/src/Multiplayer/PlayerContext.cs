/*
 * Which part of the game a player is in; it is byte-backed, with Game as 0.
 */
namespace Multiplayer
{
  public enum PlayerContext : byte
  {
    Game,
    Menu,
    Construction,
    Scheduling,
    SystemUpgrades,
    Configuration
  }
}
