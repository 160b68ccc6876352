using UnityEngine.InputSystem.UI;

namespace InputControl
{
    /// <summary>
    /// The software cursor used with a gamepad; PlayerInputController pairs its virtual mouse with
    /// the player and keeps it on screen.
    /// </summary>
    public class MyVirtualMouseInput : VirtualMouseInput
    {
    }
}
