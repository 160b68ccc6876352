/*
 * Shows queued text messages one at a time in a panel. Update takes the next message, sizes the
 * panel to the text, and fades the panel out linearly over five seconds of real time. When the
 * queue is empty, the panel hides and stops blocking clicks. While a message is visible, clicking
 * the panel can open the bottom bar for that message's train.
 */
using System;
using System.Collections.Generic;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Game.Context;


namespace Game.Hud
{
    using Time = UnityEngine.Time;

    [System.Obsolete("Not used anymore, can this be removed?")]
    [RequireComponent(typeof(CanvasGroup))]
    public class ScoreMessagePanel : MonoBehaviour
    {
        public TextMeshProUGUI ScoreMessage;

        private readonly Queue<Message> messagesToDisplay = new Queue<Message>();
        private float animationStarted;
        private Message displayedMessage;

        private void Awake()
        {
        }

        private void Update()
        {
            if (displayedMessage == null)
            {
                if (messagesToDisplay.Count > 0)
                {
                    displayedMessage = messagesToDisplay.Dequeue();
                    ScoreMessage.text = displayedMessage.Text;
                    ScoreMessage.ForceMeshUpdate();
                    // Text width plus 20. Text 300 wide gives a 320-wide panel.
                    GetComponent<RectTransform>()
                        .SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ScoreMessage.textBounds.extents.x * 2 + 20);
                    // Real time keeps the fade running while game time is scaled or paused.
                    animationStarted = Time.realtimeSinceStartup;
                }
                else
                    Hide();
            }
            else
                Fade();

        }

        private void Fade()
        {
            const float animationLength = 5; // sec

            var elapsed = Time.realtimeSinceStartup - animationStarted;

            // The next message is taken on the following frame. Alpha falls linearly, so 2.5 s
            // gives 0.5.
            if (elapsed > animationLength)
                displayedMessage = null;

            CanvasGroup cg = GetComponent<CanvasGroup>();

            cg.alpha = 1f - elapsed / animationLength;

            // The panel only takes clicks while a message is showing, and Hide turns this off
            // again.
            cg.blocksRaycasts = true;
            cg.interactable = true;
        }

        private void Hide()
        {
            CanvasGroup cg = GetComponent<CanvasGroup>();

            cg.alpha = 0;

            cg.blocksRaycasts = false;
            cg.interactable = false;
        }

        private class Message
        {
            public readonly Train.Train Train;

            [NotNull]
            public readonly string Text;

            public Message([NotNull] Train.Train train, [NotNull] string text)
            {
                // Only the text is checked at runtime. The NotNull attributes are annotations for
                // analysis tools.
                if (text == null) throw new ArgumentNullException(nameof(text));
                Train = train;
                Text = text;
            }
        }
        
        public void EnqueueMessage(Train.Train train, [NotNull] string message)
        {
            messagesToDisplay.Enqueue(new Message(train, message));
        }

        public void ClearMessages()
        {
            // Only queued messages are dropped. The one on screen keeps fading.
            messagesToDisplay.Clear();
        }

        [UsedImplicitly] // referenced from prefab
        public void OpenTrainDetail()
        {
            // The default of a reference type is null, so a message without a train opens nothing.
            if (displayedMessage.Train == default)
                return;
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(displayedMessage.Train));
        }
    }
}
