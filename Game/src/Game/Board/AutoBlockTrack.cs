/*
 * Handles pointer and click input on one track segment of an auto block. Each action goes to the
 * owning BoardAutoBlock first, and this segment only acts itself when that call returns false.
 * Hovering highlights the train the auto block reports in this segment, and leaving clears the
 * highlight. A primary click tries buying, then selection, then routing, and otherwise opens the
 * train's bottom bar; a secondary click flips the train's reverse-once-stopped flag.
 * AddFirstSegment and AddSecondSegment set the drawn line's points around the local origin, with
 * the second call reusing the first call's start.
 */
using System.Linq;
using FMODUnity;
using Game.Context;
using Game.Railroad;
using Game.Train;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Board
{
    public class AutoBlockTrack : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IInteractable
    {
        public BoardAutoBlock BoardAutoBlock { get; set; }
        public BoardTrackLine Track;
        public bool InteractableInFocusView => false;
        public BoardTrain HighlightedBoardTrain { get; private set; }
        /// <summary>
        /// Start point saved by AddFirstSegment so AddSecondSegment can draw a three-point line
        /// through the origin; null until a first segment is added.
        /// </summary>
        private Vector3? firstSegmentStart;

        private void SetColor(Color blockColor)
        {
            Track.SetColor(blockColor);
            Track.SetSpeedColor(BoardAutoBlock.GetBySpeedColor());
        }

        /// <summary>
        /// direction is ignored; only the block color is applied, and the speed color is read again
        /// from the auto block on each refresh.
        /// </summary>
        public void Refresh(Color color, Connection.Direction direction)
        {
            SetColor(color);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (BoardAutoBlock != null && BoardAutoBlock.AutoBlock != null)
            {
                var trainInTrack = BoardAutoBlock.AutoBlock.GetTrainInTrack(this);
                if (trainInTrack != null && trainInTrack.BoardTrain != null)
                {
                    // Kept so OnPointerExit clears the flag on this same train, even if the
                    // track's train has changed since.
                    HighlightedBoardTrain = trainInTrack.BoardTrain;
                    HighlightedBoardTrain.Train.IsHighlighted = true;
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (HighlightedBoardTrain != null)
            {
                HighlightedBoardTrain.Train.IsHighlighted = false;
            }

            // Cleared even when nothing was highlighted, so no stale train survives a pointer
            // exit.
            HighlightedBoardTrain = null;
        }

        public string Name => BoardAutoBlock.Name;

        public bool OnPrimaryAction()
        {
            if (BoardAutoBlock.OnPrimaryAction())
            {
                return true;
            }

            // In buying mode the click buys the auto block node and then stops with false.
            if (Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                Ctx.Deps.GameControllers.BuyController.BuyNode(BoardAutoBlock.AutoBlock, true);
                return false;
            }

            if (Ctx.Deps.SelectionController.CheckAndExecuteSelection(BoardAutoBlock.AutoBlock))
            {
                return false;
            }

            // Route selection is queried before NodeClicked is raised, and the event fires
            // whatever the result.
            var nodeSelected = Ctx.Deps.RoutingController.NodeSelectedForRoute(BoardAutoBlock.AutoBlock);
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, BoardAutoBlock.AutoBlock);

            if (nodeSelected)
            {
                // Plays the green signal sound at this segment only when the click added the node
                // to a route.
                RuntimeManager.PlayOneShot(BoardAutoBlock.AutoSignalGreenSound, transform.position);
                return true;
            }

            var train = BoardAutoBlock.AutoBlock.GetTrainInTrack(this);
            if (train != null)
            {
                Ctx.Deps.UI.BottomBarController.ShowBottomBar(
                    new Hud.InGame.BottomBar.Variants.TrainBottomBarPlaceable(train));
                return false;
            }

            return false;
        }

        public bool OnSecondaryAction()
        {
            if (BoardAutoBlock.OnSecondaryAction())
            {
                return true;
            }

            var train = BoardAutoBlock.AutoBlock.GetTrainInTrack(this);
            // Flips the reverse-once-stopped flag of the train in this segment; does nothing when
            // no train is there.
            train?.ToggleReverse(!train.ReverseOnceStopped);

            return false;
        }

        public bool OnConfigureAction() => BoardAutoBlock.OnConfigureAction();

        public void PlayClickSound()
        {
            BoardAutoBlock.PlayClickSound();
        }

        public void SetSpeedIndicatorActive(bool active)
        {
            Track.SetSpeedIndicatorActive(active);
        }

        public void AddFirstSegment(Vector3 from)
        {
            firstSegmentStart = from;
            Track.SetPositions(new [] {new Vector3(0f, 0f), from});
        }

        public bool HasConfiguration => true;

        /// <summary>
        /// Example: after AddFirstSegment(a), AddSecondSegment(b) draws a, origin, b; without a
        /// first segment it draws origin, b.
        /// </summary>
        public void AddSecondSegment(Vector3 to)
        {
            Track.SetPositions(firstSegmentStart.HasValue
                ? new[] {firstSegmentStart.Value, new Vector3(0f, 0f), to}
                : new[] {new Vector3(0f, 0f), to});
        }
    }
}
