/*
 * Shows and hides screen overlays: a blur, a general overlay that can optionally show over the
 * main menu, and a blackout that fades over fadeTime (default 0.5).
 */
namespace Game
{
	public interface IOverlayController
	{
		void HideFirstLoadImage();
		void ShowBlurOverlay();
		void HideBlurOverlay();
		void ShowOverlay(bool showOverMainMenu = false);
		void HideOverlay();
		bool IsBlackoutOverlayShown();
		void ShowBlackoutOverlay(float fadeTime = 0.5f);
		void HideBlackoutOverlay(float fadeTime = 0.5f);
		void Clear();
	}
}
