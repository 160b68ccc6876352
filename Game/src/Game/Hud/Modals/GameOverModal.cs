/*
 * Shows the end-of-game panel after a train crash. ShowGameOver fills the title and the
 * crash-specific description and sets up map voting and the score. It shows either the restart or
 * the load-save button and points the camera at the crashed train. It then starts a coroutine that
 * waits, calls Show and replays the intro tween sequence built in Awake. Awake sets every animated
 * element to its hidden, offset start state so that sequence can bring it in. While the panel is
 * shown it listens for deleted saves and swaps the buttons when the level has none left.
 */
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using System.Collections;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.Modals
{
	public class GameOverModal : AbstractModal {
		[Header("Text")]
		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private TextMeshProUGUI descriptionText;
		[SerializeField] private TextMeshProUGUI scoreText;

		[Header("Moving elements")]
		[SerializeField] private RectTransform titleRect;
		[SerializeField] private RectTransform descriptionRect;
		[SerializeField] private RectTransform scoreRect;
		
		[Space]
		[SerializeField] private CanvasGroup textGroup;
		[SerializeField] private CanvasGroup scoreGroup;
		[SerializeField] private CanvasGroup buttonsGroup;
		[SerializeField] private CanvasGroup ratingGroup;
		
		[Header("Buttons")]
		[SerializeField] private NormalButton restartButton;
		[SerializeField] private NormalButton loadLastSaveButton;

		[Space]
		[SerializeField] private MapVoting mapVoting;

		[SerializeField] private EventReference gameOverSound;
		
		[Header("Localizations")]
		[SerializeField] private CachedLocalizedString LsGameOverTrainCollisionTitle;
		[SerializeField] private CachedLocalizedString LsGameOverTrainCollisionDescription;
		[SerializeField] private CachedLocalizedString LsGameOverTrainWentOffTrackDescription;
		[SerializeField] private CachedLocalizedString LsScoreText;

		/// <summary>
		/// effectTime is the length of each step of the show sequence; hideTime is the length of
		/// the fades in the hide sequence.
		/// </summary>
		private const float effectTime = 1.0f;
		private const float hideTime = 0.5f;
		
		/// <summary>
		/// ShowGameOver waits sequenceDelayForCameraZoom before calling Show, then
		/// sequenceDelayForBlur more before the animation, so the intro starts 1.0 + 1.5 = 2.5 s
		/// after ShowGameOver.
		/// </summary>
		private const float sequenceDelayForBlur = 1.5f;
		private const float sequenceDelayForCameraZoom = 1.0f;

		private Sequence showSequence;
		private Sequence hideSequence;

		/// <summary>
		/// These are the start and end values of the score font-size tween in the show sequence.
		/// </summary>
		private readonly float scoreDefaultFontSize = 200;
		private readonly float scoreZoomedFontSize = 200;
		private readonly float scoreEndPosition;
		/// <summary>
		/// Start offsets: the title starts at x = +200, the description at x = -200 and the score
		/// at y = 200, and the show sequence moves them back.
		/// </summary>
		private readonly float scoreBeginPosition = 200;
		private readonly float textBeginPosition = 200;

		protected override void Awake() {
			base.Awake();
			
			// All four groups start fully transparent, so nothing is visible until the show
			// sequence fades them in.
			textGroup.alpha = 0;
			scoreGroup.alpha = 0;
			buttonsGroup.alpha = 0;
			ratingGroup.alpha = 0;

			titleRect.anchoredPosition = new Vector2(textBeginPosition, titleRect.anchoredPosition.y);
			descriptionRect.anchoredPosition = new Vector2(-textBeginPosition, descriptionRect.anchoredPosition.y);
			scoreRect.anchoredPosition = new Vector2(scoreRect.anchoredPosition.x, scoreBeginPosition);
			
			scoreText.fontSize = scoreDefaultFontSize;

			// Join runs a tween alongside the previous one and Append starts it after everything
			// before it. That gives four 1 s stages: text fade and slide, then score fade, size
			// and drop, then rating, then buttons, about 4 s in total. SetAutoKill(false) keeps
			// the sequence alive so Restart can replay it. OnKill clears the field so the
			// null-conditional Kill in OnDestroy skips it.
			showSequence = DOTween.Sequence()
				.Join(textGroup.DOFade(1, effectTime).SetEase(Ease.OutBounce))
				.Join(titleRect.DOLocalMoveX(0, effectTime).SetEase(Ease.OutBounce))
				.Join(descriptionRect.DOLocalMoveX(0, effectTime).SetEase(Ease.OutBounce))
				.Append(scoreGroup.DOFade(1, effectTime).SetEase(Ease.OutBounce))
				.Join(DOTween.To(() => scoreText.fontSize, value => scoreText.fontSize = value, scoreZoomedFontSize, effectTime).SetEase(Ease.InOutFlash, 7, 1.0f))
				.Join(scoreRect.DOAnchorPosY(scoreEndPosition, effectTime).SetEase(Ease.InOutFlash, 5, 1.0f))
				.Append(ratingGroup.DOFade(1, effectTime))
				.Append(buttonsGroup.DOFade(1, effectTime).SetEase(Ease.OutExpo))
				.SetAutoKill(false).OnKill(() => showSequence = null);

			// The hide sequence fades the text, score and button groups to 0 together over 0.5 s
			// and is kept alive the same way.
			hideSequence = DOTween.Sequence()
				.Join(textGroup.DOFade(0, hideTime))
				.Join(scoreGroup.DOFade(0, hideTime))
				.Join(buttonsGroup.DOFade(0, hideTime))
				.SetAutoKill(false).OnKill(() => hideSequence = null);
		}

		public override void Show() {
			base.Show();
			
			// The handler is subscribed only while the panel is shown. Removing a handler that was
			// never added is a no-op for C# events, so the extra removal in OnDestroy does no
			// harm.
			Ctx.Deps.EventManager.SaveDeleted += OnSaveDeleted;
			RuntimeManager.PlayOneShot(gameOverSound);
		}

		public override void Hide() {
			base.Hide();
			
			Ctx.Deps.EventManager.SaveDeleted -= OnSaveDeleted;
		}

		private void OnDestroy() {
			Ctx.Deps.EventManager.SaveDeleted -= OnSaveDeleted;
			
			showSequence?.Kill();
			hideSequence?.Kill();
		}

		/// <summary>
		/// This runs only while the load-save button is showing. It asks again whether saves exist
		/// for this level under its start-settings discriminator. When the last one has been
		/// deleted, hasSavesFromLevel is false, so restart appears and load-save hides.
		/// </summary>
		private void OnSaveDeleted(StorageController.SaveFile _) {
			if (loadLastSaveButton.gameObject.activeSelf) {
				var levelDiscriminator = Ctx.Deps.StorageController.LevelDiscriminator(Ctx.Deps.LevelController.StartSettings);
				var hasSavesFromLevel = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible && Ctx.Deps.StorageController.HasSaves(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, levelDiscriminator);
				restartButton.gameObject.SetActive(!hasSavesFromLevel);
				loadLastSaveButton.gameObject.SetActive(hasSavesFromLevel);
			}
		}

		/// <summary>
		/// Any crash type other than Collision or Derailment leaves the description text as it was.
		/// A zero-width space is appended to each train name before it is inserted.
		/// </summary>
		public void ShowGameOver(GameController.ECrashType crashType, bool loadSaveInsteadOfRestart, string train1, string collidedWith = null) {
			titleText.text = LsGameOverTrainCollisionTitle.GetLocalizedString();

			switch (crashType) {
				case GameController.ECrashType.Collision: 
					LsGameOverTrainCollisionDescription.FillLocalizedString(s => descriptionText.text = StringUtils.ReplaceHighlight(s), train1 + "\u200B",
						collidedWith + "\u200B");
					break;
				case GameController.ECrashType.Derailment:
					LsGameOverTrainWentOffTrackDescription.FillLocalizedString(s => descriptionText.text = StringUtils.ReplaceHighlight(s), train1 + "\u200B");
					break;
			}
			
			mapVoting.gameObject.SetActive(true);
			mapVoting.SetupMapForVoting(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, null);
			
			// The score line appears only for levels that use the Score scoring model; otherwise
			// the whole score rect is hidden.
			if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Score) {
				LsScoreText.FillLocalizedString(s => scoreText.text = s, Ctx.Deps.GameControllers.IncreasingScore.Score.ToString());
				scoreRect.gameObject.SetActive(true);
			} else
				scoreRect.gameObject.SetActive(false);

			// Exactly one of the restart and load-save buttons is active after this.
			restartButton.gameObject.SetActive(!loadSaveInsteadOfRestart);
			loadLastSaveButton.gameObject.SetActive(loadSaveInsteadOfRestart);

			// The camera is focused on train1, looked up by its reporting number.
			Ctx.Deps.CameraController.FocusCameraToTrain(Ctx.Deps.TrainRepository.GetTrainByReportingNumber(train1));

			StartCoroutine(ShowSequenceAfterBlur(showSequence, sequenceDelayForCameraZoom));
		}

		/// <summary>
		/// Waits the extra delay, then calls Show, which plays the sound and subscribes to save
		/// deletion. It waits the blur delay and restarts the sequence from its beginning. Finally
		/// it refreshes the score string.
		/// </summary>
		IEnumerator ShowSequenceAfterBlur(Sequence delayedSequence, float optionalExtraDelay = 0.0f) {
			yield return new WaitForSeconds(optionalExtraDelay);
			
			Show();

			yield return new WaitForSeconds(sequenceDelayForBlur);
			
			delayedSequence.Restart();
			LsScoreText.RefreshString();
		}

		public void MainMenuClicked() {
			Ctx.Deps.MenuController.ShowMainMenu();
		}

		public void LoadLastSaveClicked() {
			Ctx.Deps.GameController.LoadLastSave();
		}

		public void RestartClicked() {
			Ctx.Deps.GameController.RestartLevel();
		}

		/// <summary>
		/// Switches to the main menu first and then opens the saves list filtered to the current
		/// level and its start settings.
		/// </summary>
		public void ShowSavesClicked() {
			Ctx.Deps.MenuController.ShowMainMenu();
			Ctx.Deps.MenuController.GameMenu.ShowSaves(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, Ctx.Deps.LevelController.StartSettings);
		}
	}
}
