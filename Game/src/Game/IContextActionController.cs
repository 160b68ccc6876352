namespace Game
{
    using Hud.ContextActions;

    /// <summary>
    /// Owns the set of context-action buttons on display; a registered action stays shown until it
    /// is unregistered or Clear is called.
    /// </summary>
    public interface IContextActionController
    {
        /// <summary>
        /// Registers a new button on display in this UI.
        /// </summary>
        /// <param name="contextAction">Action to register.</param>
        void RegisterContextAction(ContextAction contextAction);

        /// <summary>
        /// Unregisters the button and sets it off display in UI,
        /// </summary>
        /// <param name="contextAction">Action to unregister.</param>
        void UnregisterContextAction(ContextAction contextAction);

        /// <summary>
        /// Clear all buttons.
        /// </summary>
        void Clear();
    }
}
