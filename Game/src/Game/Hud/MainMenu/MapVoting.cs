/*
 * Shows up and down voting for one map and sends the user's vote. SetupMapForVoting stores the map
 * and an optional callback, then asks the storage controller for the user's current vote. When
 * that vote arrives, the buttons are shown only for maps whose storage is Storage.Steam or
 * Storage.ModIo, and the callback fires when voting stays hidden. A vote click replays a punch
 * animation whose final callback sends the vote. A successful vote plays a fade that shows success
 * and then reloads the user's vote, while a failure shows the fail marker.
 */
using System;
using System.Collections;
using DG.Tweening;
using Game.Controller;
using Game.Level;
using Game.LevelStorage;
using UIElements;
using UnityEngine;
using UnityEngine.Localization.Settings;
#pragma warning disable 4014

namespace Game.Hud.MainMenu
{
    public class MapVoting : AbstractUiView
    {
        [Header("UI Elements")]
        [SerializeField]
        private CanvasGroup votingCanvasGroup;
        
        [SerializeField]
        private RectTransform voteUpRect;

        [SerializeField]
        private RectTransform voteDownRect;

        [SerializeField]
        private GameObject votingButtons;
        
        [SerializeField]
        private GameObject votingUpButton;
        
        [SerializeField]
        private GameObject votingDownButton;

        [Header("Voting state")]
        [SerializeField]
        private GameObject votingLoading;
        
        [SerializeField]
        private GameObject votingSuccess;
        
        [SerializeField]
        private GameObject votingFail;
        
        [SerializeField]
        private RectTransform votedUpRect;
        
        [SerializeField]
        private RectTransform votedDownRect;
        
        [SerializeField]
        private GameObject userVotedButtons;
        
        /// <summary>
        /// All three sequences have auto-kill off so Restart can replay them; each OnKill clears
        /// its own field.
        /// </summary>
        private Sequence voteUpClickedSequence;
        private Sequence voteDownClickedSequence;
        private Sequence voteSuccessSequence;
        private LevelDefinition mapToVoteFor;
        private Action votingDisabledCallback;
        
        protected override void Awake()
        {
            base.Awake();
            CreateSequences();
            // Rebuilds the sequences after a global tween kill; the handler is removed in
            // OnDestroy.
            Deps.EventManager.TweensKilled += CreateSequences;
            ResetVisuals();
        }

        private void CreateSequences()
        {
            // The punch scale runs for 0.5 s with 2 vibrations and 0.2 elasticity, so the vote is
            // sent only after the animation ends.
            voteUpClickedSequence = DOTween.Sequence()
                .Join(voteUpRect.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 0.5f, 2, 0.2f))
                .AppendCallback(() => VoteInternal(true))
                .SetAutoKill(false)
                .OnKill(() => voteUpClickedSequence = null);
            voteDownClickedSequence = DOTween.Sequence()
                .Join(voteDownRect.DOPunchScale(new Vector3(0.5f, 0.5f, 0.5f), 0.5f, 2, 0.2f))
                .AppendCallback(() => VoteInternal(false))
                .SetAutoKill(false)
                .OnKill(() => voteDownClickedSequence = null);
            // Shows the success marker, fades in over 0.5 s, holds for 1 s and fades out over 0.5
            // s. It then hides the marker, starts reloading the user's vote and fades back in over
            // 0.3 s without waiting for that reload.
            voteSuccessSequence = DOTween.Sequence().PrependCallback(() => votingSuccess.SetActive(true))
                .Append(votingCanvasGroup.DOFade(1f, 0.5f))
                .AppendInterval(1f)
                .Append(votingCanvasGroup.DOFade(0f, 0.5f))
                .AppendCallback(() =>
                {
                    votingSuccess.SetActive(false);
                    GetUserVote();
                })
                .Append(votingCanvasGroup.DOFade(1f, 0.3f))
                .SetAutoKill(false)
                .OnKill(() => voteSuccessSequence = null);
        }
        
        private void OnDestroy()
        {
            Deps.EventManager.TweensKilled -= CreateSequences;
            voteUpClickedSequence?.Kill();
            voteDownClickedSequence?.Kill();
            voteSuccessSequence?.Kill();
        }

        private void ResetVisuals()
        {
            votingLoading.SetActive(false);
            votingSuccess.SetActive(false);
            votingFail.SetActive(false);
            votingButtons.SetActive(false);
            userVotedButtons.SetActive(false);
            votedUpRect.gameObject.SetActive(false);
            votedDownRect.gameObject.SetActive(false);
        }

        public void SetupMapForVoting(LevelDefinition levelDefinition, Action votingDisabledCallback = null)
        {
            ResetVisuals();
            this.votingDisabledCallback = votingDisabledCallback;
            mapToVoteFor = levelDefinition;
            GetUserVote();
        }

        public void VoteUp()
        {
            voteUpClickedSequence.Restart();
        }

        public void VoteDown()
        {
            voteDownClickedSequence.Restart();
        }

        /// <summary>
        /// Hides the buttons and shows the loading marker while the request runs. This is async
        /// void, so callers neither wait for it nor see its exceptions.
        /// </summary>
        private async void GetUserVote()
        {
            if (mapToVoteFor == null)
            {
                votingDisabledCallback?.Invoke();
                return;
            }

            votingButtons.SetActive(false);
            votingLoading.SetActive(true);
            var state = await Deps.UgcStorageController.GetUserVoteAsync(mapToVoteFor);

            // If the object is inactive when the request returns, it waits one end of frame before
            // checking again.
            if (!gameObject.activeInHierarchy)
                await new WaitForEndOfFrame();

            // if the object is still deactivated, don't bother and don't update the buttons
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("voting screen not active");
                return;
            }

            // Unity cannot start a coroutine on an inactive object, which is why the activity
            // checks come before this call.
            StartCoroutine(UpdateButtonsVisibilityDelayed(state));
        }

        private IEnumerator UpdateButtonsVisibilityDelayed(UserVote userVote)
        {
            yield return new WaitForEndOfFrame();
            votingLoading.SetActive(false);
            // Voting buttons appear only for those two storage kinds; for every other map the
            // disabled callback fires.
            votingButtons.SetActive(mapToVoteFor.Storage is Storage.Steam or Storage.ModIo);
            if (!votingButtons.activeSelf)
            {
                votingDisabledCallback?.Invoke();
            }
            // With no vote, both vote buttons are shown. Otherwise the marker for the current vote
            // appears with only the opposite button; for example, an Up vote shows the voted-up
            // marker and the down button.
            if (userVote == UserVote.None)
            {
                userVotedButtons.SetActive(false);
                votingUpButton.SetActive(true);
                votingDownButton.SetActive(true);
            }
            else
            {
                votedUpRect.gameObject.SetActive(userVote == UserVote.Up);
                votedDownRect.gameObject.SetActive(userVote == UserVote.Down);
                votingUpButton.SetActive(userVote == UserVote.Down);
                votingDownButton.SetActive(userVote == UserVote.Up);
                userVotedButtons.SetActive(true);
            }
        }

        /// <summary>
        /// Both button groups stay hidden during the request, and on failure they stay hidden
        /// behind the fail marker.
        /// </summary>
        private async void VoteInternal(bool vote)
        {
            if (mapToVoteFor == null)
                return;
            
            votingButtons.SetActive(false);
            userVotedButtons.SetActive(false);
            votingLoading.SetActive(true);

            var successful = await Deps.UgcStorageController.VoteAsync(mapToVoteFor, vote);

            votingLoading.SetActive(false);
            if (!successful)
            {
                votingFail.SetActive(true);
                return;
            }

            // A success sequence still playing is completed before it is replayed from the start.
            if (voteSuccessSequence != null && voteSuccessSequence.IsPlaying())
            {
                voteSuccessSequence.Complete();
            }

            voteSuccessSequence.Restart();
        }
    }
}
