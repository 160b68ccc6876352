using UnityEngine.InputSystem;

namespace InputControl
{
    /// <summary>
    /// A hold: pressing starts the action, holding it for <see cref="duration"/> seconds performs
    /// it once and keeps it performed until release; releasing earlier cancels it. Registered in
    /// Controllers.Awake before the input actions are built.
    /// </summary>
    public class CustomHoldingInteraction : IInputInteraction
    {
        public float duration = 0.4f;
        public float pressPoint = 0.5f;

        public void Process(ref InputInteractionContext context)
        {
            if (context.timerHasExpired)
            {
                context.PerformedAndStayPerformed();
                return;
            }

            switch (context.phase)
            {
                case InputActionPhase.Waiting:
                    if (context.ControlIsActuated(pressPoint))
                    {
                        context.Started();
                        context.SetTimeout(duration);
                    }
                    break;
                case InputActionPhase.Started:
                case InputActionPhase.Performed:
                    if (!context.ControlIsActuated(pressPoint))
                    {
                        context.Canceled();
                    }
                    break;
            }
        }

        public void Reset()
        {
        }
    }
}
