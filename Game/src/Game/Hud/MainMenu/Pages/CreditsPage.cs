using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.MainMenu.Pages
{
    /// <summary>
    /// Credits overlay page: showing it scrolls the credits back to the top.
    /// </summary>
    public class CreditsPage : MenuPage
    {
        [SerializeField] private ScrollRect creditsScrollRect;

        public override void ShowPage()
        {
            base.ShowPage();
            if (creditsScrollRect != null)
            {
                creditsScrollRect.verticalNormalizedPosition = 1f;
            }
        }
    }
}
