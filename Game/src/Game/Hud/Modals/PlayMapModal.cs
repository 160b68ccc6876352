/*
 * Confirmation dialog for playing a level. It shows the level's map item from main storage, wires
 * the yes and no buttons to the caller's actions and fades its parts in. Game time is paused while
 * it is open and resumed when it is hidden.
 */
using System;
using DG.Tweening;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using UIElements;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Hud.Modals
{
    public class PlayMapModal : AbstractModal
    {
        [SerializeField]
        private MapItem MapItem;

        [Space]
        [SerializeField]
        private CustomButton yesButton;

        [SerializeField]
        private CustomButton noButton;

        [Space]
        [SerializeField]
        private CanvasGroup titleGroup;

        [SerializeField]
        private CanvasGroup levelGroup;

        [SerializeField]
        private CanvasGroup buttonsGroup;

        private Sequence showSequence;

        public void Show(string levelUuid, Action yesClickedAction, Action noClickedAction)
        {
            Show();
            // Paired with ResumeTime in Hide, which undoes the pause when the dialog closes.
            Ctx.Deps.GameControllers.TimeController.PauseTime(false);
            MapItem.SetItem(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, levelUuid), false);
            // Listeners from any earlier Show are cleared so each click runs only the current actions.
            yesButton.OnClick.RemoveAllListeners();
            noButton.OnClick.RemoveAllListeners();
            yesButton.OnClick.AddListener(yesClickedAction.Invoke);
            noButton.OnClick.AddListener(noClickedAction.Invoke);

            titleGroup.alpha = 0f;
            levelGroup.alpha = 0f;
            buttonsGroup.alpha = 0f;
            // All three tweens are joined, so they start together and differ only by delay: the
            // level fades over 0.2–1.2 s, the buttons over 0.4–1.4 s and the title over 1–2 s.
            // Auto-kill is off so the sequence outlives completion and OnDestroy can kill it, and
            // OnKill then clears the field.
            showSequence = DOTween.Sequence()
                .Join(titleGroup.DOFade(1, 1).SetDelay(1))
                .Join(levelGroup.DOFade(1, 1).SetDelay(0.2f))
                .Join(buttonsGroup.DOFade(1, 1).SetDelay(0.4f))
                .SetAutoKill(false)
                .OnKill(() => showSequence = null);
            showSequence.Restart();
        }

        private void OnDestroy()
        {
            showSequence?.Kill();
        }

        public override void Hide()
        {
            Ctx.Deps.GameControllers.TimeController.ResumeTime();
            base.Hide();
        }
    }
}
