/*
 * Shows a skip hint icon while an illustration plays and hides it 5 seconds after it was last
 * shown. Awake subscribes to the event manager's illustration start and end events and to three
 * input actions, and OnDestroy removes the same handlers. Each illustration start, each of those
 * inputs and each hold start restarts the timer that Update checks. Update also hides the icon
 * while the main menu is shown, and it stops acting once a skip has been performed, until the next
 * illustration starts.
 */
using DG.Tweening;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static UnityEngine.InputSystem.InputAction;

namespace UIElements
{
    public class SkipHintIcon : MonoBehaviour
    {
        [SerializeField] private GameObject iconObject;

        /// <summary>
        /// Time.time when the icon was last shown; 0 means no hide timer is running.
        /// </summary>
        private float lastTimeIconWasShown;
        private float clickedTime;
        /// <summary>
        /// Set by SkipPerformed and cleared only when a new illustration starts.
        /// </summary>
        private bool wasSkipped;
        
        private void Awake()
        {
            Ctx.Deps.EventManager.IllustrationStarted += OnIllustrationStarted;
            Ctx.Deps.EventManager.IllustrationEnded += OnIllustrationEnded;
            Ctx.Deps.InputActions.UiControls.Skip.performed += OnSkipPerformed;
            Ctx.Deps.InputActions.UIEvents.Click.performed += OnSkipPerformed;
            Ctx.Deps.InputActions.UIEvents.RightClick.performed += OnSkipPerformed;
            
            // Starts hidden until an illustration start or an input shows it.
            iconObject.SetActive(false);
        }
        private void OnDestroy()
        {
            Ctx.Deps.EventManager.IllustrationStarted -= OnIllustrationStarted;
            Ctx.Deps.EventManager.IllustrationEnded -= OnIllustrationEnded;
            Ctx.Deps.InputActions.UiControls.Skip.performed -= OnSkipPerformed;
            Ctx.Deps.InputActions.UIEvents.Click.performed -= OnSkipPerformed;
            Ctx.Deps.InputActions.UIEvents.RightClick.performed -= OnSkipPerformed;
        }

        private void OnIllustrationStarted(string id)
        {
            // Cleared so that Update resumes its checks for the new illustration.
            wasSkipped = false;
            ShowSkipHintIcon();
        }
        
        private void OnIllustrationEnded(string id)
        {
            iconObject.SetActiveWithCheck(false);
        }

        /// <summary>
        /// Skip, left click and right click all share this handler, so any of them shows the icon
        /// again and restarts the 5-second window.
        /// </summary>
        private void OnSkipPerformed(CallbackContext obj)
        {
            ShowSkipHintIcon();
        }
        
        private void Update()
        {
            // Nothing is checked after a skip or while no illustration plays, so the timeout below
            // does not run in either case.
            if (wasSkipped || Ctx.Deps.IllustrationController.IsPlaying() == false)
            {
                return;
            }

            if (Ctx.Deps.MenuController.MainMenuShown)
            {
                iconObject.SetActiveWithCheck(false);
                return;
            }

            // hide icon after some time
            if (lastTimeIconWasShown != 0 && Time.time - lastTimeIconWasShown >= 5)
            {
                // For example, an icon shown at 12.0 s is hidden on the first frame at or after
                // 17.0 s, unless an input restarts the timer first.
                HideSkipHintIcon();
            }
        }

        private void ShowSkipHintIcon()
        {
            lastTimeIconWasShown = Time.time;
            iconObject.SetActiveWithCheck(true);
        }

        private void HideSkipHintIcon()
        {
            lastTimeIconWasShown = 0;
            iconObject.SetActiveWithCheck(false);
        }

        public void HoldStarted()
        {
            // Only the first hold start is recorded; later calls before HoldCancelled keep that
            // time but still show the icon and restart the timer.
            if (clickedTime == 0)
            {
                clickedTime = Time.time;                
            }

            ShowSkipHintIcon();
        }
        
        public void HoldCancelled()
        {
            clickedTime = 0;
        }

        public void SkipPerformed()
        {
            // Set before the skip request so that Update no longer touches the icon for this
            // illustration.
            wasSkipped = true;
            iconObject.SetActive(false);
            Ctx.Deps.IllustrationController.SkipActiveIllustration();
        }
    }
}
