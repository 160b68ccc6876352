namespace Game.Board
{
    /// <summary>
    /// Any board object the player can click; the bool results report whether the click was
    /// handled.
    /// </summary>
    public interface IInteractable
    {
        string Name { get; }

        /// <summary>
        /// Left-click handler; returning true consumes the click.
        /// </summary>
        bool OnPrimaryAction();

        /// Right-click on objects (↓ implementing classes)
        /// <seealso cref="Game.Building.IBoardObject"/> 
        /// <seealso cref="global::PlatformBoardObject"/>
        bool OnSecondaryAction();

        /// <summary>
        /// Opens the object's configuration; only meaningful when HasConfiguration is true.
        /// </summary>
        bool OnConfigureAction();
        /// <summary>
        /// When false, clicks on the object are ignored while a focus view is open.
        /// </summary>
        bool InteractableInFocusView { get; }
        bool HasConfiguration { get; }
        /// Default clicking sound is low_select_small
        void PlayClickSound();
    }
}
