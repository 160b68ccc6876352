using UnityEngine;

/// <summary>
///     Can be used to wait for the next update loop, as opposed to WaitForEndOfFrame which waits until rendering is
///     finished.
/// </summary>
public class WaitForUpdate : CustomYieldInstruction
{
    /// <summary>
    /// Returning false right away makes the coroutine resume on the next update.
    /// </summary>
    public override bool keepWaiting => false;
}
