namespace Game.Hud
{
    /// <summary>
    /// A hover label attached to a UI element.
    /// </summary>
    public interface Tag
    {
        /// <summary>
        /// Makes the tag visible.
        /// </summary>
        void Show();

        /// Sets a text that is always shown before the tag passed with the trigger properties are displayed
        void SetText(string standardLabel, string onHoverLabel = null);

        /// <summary>
        /// Hides the tag.
        /// </summary>
        void Hide();

        /// Call this when attached to any EventTrigger of type PointerEnter
        void OnPointerEnter();

        /// Call this when attached to any EventTrigger of type PointerExit
        void OnPointerExit();
    }
}
