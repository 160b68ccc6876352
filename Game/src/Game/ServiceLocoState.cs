namespace Game
{
  /// <summary>
  /// State a service loco is in.
  /// </summary>
  public enum ServiceLocoState
  {
      /// <summary>
      /// Idle is the default value (0) for a new loco state.
      /// </summary>
      Idle,
      Dispatched,
      Maintaining,
      Repairing,
      Returning,
      Rescuing
  }
}
