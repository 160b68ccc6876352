/*
 * Drives an info-panel view that lets the player accept or reject a contract adjustment, with a
 * two-step reject that first shows a confirmation pane. Init binds the panel to a
 * ContractAdjustmentsModel, prepares the two DOTween sequences that cross-fade the body and the
 * confirmation pane, and snaps the panel to the body state. Button handlers wired from Unity
 * Events either forward to the model (accept, confirm reject) or replay one of the sequences
 * (reject, cancel). OnUiUpdate turns the hint objects on or off from model flags. SetupAnimations
 * must run before RejectClicked or CancelRejectClicked, because those call Restart on the
 * sequences it builds.
 */
using DG.Tweening;
using Game.Context;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class ContractAdjustmentsView : InfoPanelView
    {
        [SerializeField] private ContractDetailView contractDetailView;

        [Space]
        [SerializeField] private CanvasGroup bodyContentGroup;
        [SerializeField] private CanvasGroup rejectConfirmationContentGroup;

        [Header("Hints")]
        [SerializeField] private GameObject improvementHint;
        [SerializeField] private GameObject fasterRun;
        [SerializeField] private GameObject delayedRun;

        [SerializeField] private TextMeshProUGUI rejectCost;

        [Space]
        [SerializeField] private NormalButton contractDetailButton;

        /// <summary>
        /// Set in Init by casting the passed model. Every click handler and OnUiUpdate read it, so
        /// Init must run before any of them.
        /// </summary>
        private ContractAdjustmentsModel contractAdjustmentsModel;

        /// <summary>
        /// Built once by SetupAnimations with auto-kill off, so Restart can replay them any number
        /// of times. OnKill clears each field, for example when the linked game object is
        /// destroyed, and a later SetupAnimations call then rebuilds it.
        /// </summary>
        private Sequence showRejectContractContent;
        private Sequence hideRejectContractContent;

        public override void Init(InfoPanelModel model)
        {
            base.Init(model);

            SetupAnimations();

            // Restarting and then completing the hide sequence snaps the panel to its resting
            // state at once: the body is active and interactive, and the confirmation pane is
            // inactive at alpha 0. The show sequence later fades the pane up from that alpha.
            hideRejectContractContent.Restart(true);
            hideRejectContractContent.Complete(true);

            contractAdjustmentsModel = model as ContractAdjustmentsModel;
            contractDetailView.Init(model);
            contractDetailView.AcceptButton.gameObject.SetActiveWithCheck(contractAdjustmentsModel.IsTrialConfirm);
            rejectCost.text = Utils.StringUtils.Money(contractAdjustmentsModel.RejectCost);
        }

        private void SetupAnimations()
        {
            // The null checks let Init run again on a reused view without stacking duplicate
            // sequences.
            if (null == showRejectContractContent)
            {
                // Timeline: at time 0 the prepended callback blocks input on the body and enables
                // it on the confirmation pane. The body then fades to 0 over 0.2 s. The appended
                // callback at 0.2 s swaps which object is active, and the joined fade raises the
                // pane to alpha 1 from 0.2 s to 0.4 s.
                showRejectContractContent = DOTween.Sequence()
                    .PrependCallback(() =>
                    {
                        bodyContentGroup.interactable = false;
                        bodyContentGroup.blocksRaycasts = false;
                        bodyContentGroup.alpha = 1f;

                        rejectConfirmationContentGroup.interactable = true;
                        rejectConfirmationContentGroup.blocksRaycasts = true;
                    })
                    .Join(bodyContentGroup.DOFade(0f, .2f))
                    .AppendCallback(() =>
                    {
                        bodyContentGroup.gameObject.SetActive(false);
                        rejectConfirmationContentGroup.gameObject.SetActive(true);
                    })
                    .Join(rejectConfirmationContentGroup.DOFade(1f, .2f))
                    .SetAutoKill(false)
                    .SetLink(gameObject)
                    .OnKill(() =>
                    {
                        showRejectContractContent = null;
                    });
            }

            if (null == hideRejectContractContent)
            {
                // Mirror of the show sequence with the two groups swapped, also 0.4 s in total.
                // Its end state is the one Init forces through Complete.
                hideRejectContractContent = DOTween.Sequence()
                    .PrependCallback(() =>
                    {
                        rejectConfirmationContentGroup.interactable = false;
                        rejectConfirmationContentGroup.blocksRaycasts = false;
                        rejectConfirmationContentGroup.alpha = 1f;

                        bodyContentGroup.interactable = true;
                        bodyContentGroup.blocksRaycasts = true;
                    })
                    .Join(rejectConfirmationContentGroup.DOFade(0f, .2f))
                    .AppendCallback(() =>
                    {
                        rejectConfirmationContentGroup.gameObject.SetActive(false);
                        bodyContentGroup.gameObject.SetActive(true);
                    })
                    .Join(bodyContentGroup.DOFade(1f, .2f))
                    .SetAutoKill(false)
                    .SetLink(gameObject)
                    .OnKill(() =>
                    {
                        hideRejectContractContent = null;
                    });
            }
        }

        protected override void OnUiUpdate()
        {
            // Each hint object is active only while its model flag is true. SetActiveWithCheck is
            // called on every update, whether or not the flag changed.
            fasterRun.SetActiveWithCheck(contractAdjustmentsModel.IsFasterThanSchedule);
            delayedRun.SetActiveWithCheck(contractAdjustmentsModel.IsSlowerThanSchedule);
            improvementHint.SetActiveWithCheck(contractAdjustmentsModel.ImprovementHintDisplayed);
        }

        // Called from Unity Event
        public void AcceptedClicked()
        {
            contractAdjustmentsModel.AcceptContract();
        }

        // Called from Unity Event
        public void RejectClicked()
        {
            // Replays the show sequence from its start, so a second click restarts the cross-fade
            // rather than running it twice.
            showRejectContractContent.Restart(true);
        }

        // Called from Unity Event
        public void ConfirmRejectClicked()
        {
            contractAdjustmentsModel.RejectContract();
        }

        // Called from Unity Event
        public void CancelRejectClicked()
        {
            // Replays the hide sequence, which restores the body's input and fades it back to
            // alpha 1.
            hideRejectContractContent.Restart(true);
        }

        // Called from Unity Event
        public void ContractDetailsClicked()
        {
            Deps.MenuController.ShowContracts(contractAdjustmentsModel.Contract, false);
        }
    }
}
