/*
 * This MonoBehaviour view renders a TrainRewardIconPlaceable over a platform. When the placeable
 * reports HasToBeDestroyed, it flies up, sparks, fades and destroys itself. Visibility depends on
 * both the player's reward-visibility setting and the placeable's HasHighestPriority, and every
 * event handler reruns CheckPriority to apply them. Update runs every frame to copy colors, hover
 * or selection expansion, and position from the placeable. The isExpanded flag is shared by hover
 * and selection, so the base expand and collapse each run once per transition.
 */
using DG.Tweening;
using Game.Context;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Game.Level;
using Game.Placeables;
using Game.Board;
using Game.Hud;

namespace Game.GameIcons.TrainReward
{
    public class TrainRewardIcon: GameIcon
    {
        [Header("VFX")] 
        [SerializeField] protected ParticleSystem shineParticles;
        [SerializeField] protected ParticleSystem sparkParticles;
        /// <summary>
        /// These are cached copies of the placeable's colors, so the sprites are only written when
        /// a color changes.
        /// </summary>
        private Color titleColor;
        private Color backGroundIconColor;
        private TrainRewardIconPlaceable trainRewardIconPlaceable;
        private Sequence flyingUpTween;
        /// <summary>
        /// This is a world y 300 units above the icon's position when the placeable was set.
        /// </summary>
        private float flyingUpEndPosition;
        private Hud.ButtonJuice buttonJuice;
        /// <summary>
        /// The train sprite's sorting order is used as an upper bound, keeping the icon drawn below
        /// its train.
        /// </summary>
        private int trainSortingOrder;
        private bool isVisibleByPlayerSettings;
        private bool isExpanded;
        private ScaleWithZoom scaleWithZoom;
        private Tooltip tooltip;
        /// <summary>
        /// This caches IsExperiencePointLost, so Update can detect a change and refresh the border.
        /// </summary>
        private bool experiencePointWasLost;

        protected override void Awake()
        {
            base.Awake();
            buttonJuice = GetComponent<Hud.ButtonJuice>();
            Ctx.Deps.EventManager.TrainSelectedStateChanged += TrainSelectedStateChanged;
            Ctx.Deps.EventManager.TrainHighlightedStateChanged += TrainHighlightedStateChanged;
            Ctx.Deps.EventManager.SettingsChanged += OnSettingsChanged;
            // Each subscription made here is removed in OnDestroy.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
            scaleWithZoom = GetComponent<ScaleWithZoom>();
            scaleWithZoom.enabled = false;
            tooltip = GetComponent<Tooltip>();
        }

        private void OnSettingsChanged()
        {
            // The setting is re-read here, and the shine is restarted or stopped to match it.
            isVisibleByPlayerSettings = PlayerSettings.GetTrainRewardVisibility();
            if (isVisibleByPlayerSettings)
            {
                StartShineParticles();
            }
            else
            {
                StopShineParticles();
            }
        }

        private void OnTrainScheduleFinished(object[] args)
        {
            CheckPriority();
        }

        private void TrainHighlightedStateChanged(Game.Train.Train train)
        {
            CheckPriority();
        }

        private void TrainSelectedStateChanged(Game.Train.Train train)
        {
            // A departing icon ignores selection changes.
            if (trainRewardIconPlaceable.HasToBeDestroyed) return;
            if (train == trainRewardIconPlaceable.Train)
            {
                // Selecting this icon's own train plays the juice click response.
                buttonJuice.OnPointerClick(null);
            }
            CheckPriority();
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws if the placeable has any other type.
            trainRewardIconPlaceable = (TrainRewardIconPlaceable)placeable;
            flyingUpEndPosition = transform.position.y + 300f;
            HasToHideDetails = true;
            // This reads the train's board sprite, so the placeable's train must already be on the
            // board.
            trainSortingOrder = trainRewardIconPlaceable.Train.BoardTrain.BoardVehiclePrefab.SpriteRenderer.sortingOrder;
            CheckPriority();
            tooltip.DynamicLocalizedText.FillLocalizedStringOnce(s => tooltip.Text = s, trainRewardIconPlaceable.Train.ReportingNumber);
            StartShineParticles();
            UpdateExperiencePointLostVisuals();
            // Sequence timing: a 2 s OutSine rise to flyingUpEndPosition, then a callback that
            // swaps the shine for sparks. Next comes a 0.2 s shake, and the four 0.5 s fades are
            // joined to it so they start together. A 1 s pause follows, and then the GameObject is
            // destroyed. Auto-kill is off so the tween can still be queried and played from
            // FlyReward. SetLink kills it along with the GameObject, and OnKill clears the field.
            flyingUpTween = DOTween.Sequence().Join(
                    transform.DOMoveY(flyingUpEndPosition, 2f)
                        .SetEase(Ease.OutSine))
                .AppendCallback(() =>
                    {
                        StopShineParticles();
                        Sparks();
                    }
                )
                .Append(transform.DOShakePosition(0.2f, 5f, 30, 90f, false, false)
                    .SetEase(Ease.OutSine))
                .Join(
                border.DOFade(0f, 0.5f)
                    .SetEase(Ease.OutSine)
                ).Join(
                background.DOFade(0f, 0.5f)
                    .SetEase(Ease.OutSine)
                ).Join(
                    backgroundIcon.DOFade(0f, 0.5f)
                        .SetEase(Ease.OutSine)
                ).Join(
                    details.DOFade(0f, 0.5f)
                        .SetEase(Ease.OutSine)
                )
                .AppendInterval(1f)
                .SetAutoKill(false)
                .SetLink(gameObject)
                .OnComplete(() => Destroy(gameObject))
                .OnKill((() =>  flyingUpTween = null));

            // This is read after the CheckPriority call above. On a fresh icon that call therefore
            // sees false and hides the icon, and the first Update reruns CheckPriority because the
            // icon is hidden.
            isVisibleByPlayerSettings = PlayerSettings.GetTrainRewardVisibility();

        }

        protected override void Update()
        {
            base.Update();
            
            if (trainRewardIconPlaceable == null) return;
            
            // While any of these menus is open the icon is frozen, and even a pending fly-away
            // waits.
            if (Ctx.Deps.MenuController.MainMenuShown || 
                Ctx.Deps.MenuController.SystemUpgradesShown || 
                Ctx.Deps.MenuController.ContractsShown) 
                return;
            
            // This branch runs every frame while the placeable is ending. FlyReward guards itself,
            // so only the first pass changes layers and starts the tween.
            if (trainRewardIconPlaceable.HasToBeDestroyed)
            {
                
                FlyReward();
                // OnPointerExit skips while the icon is selected and DeselectIcon skips while it
                // is highlighted. Calling both collapses an icon that is either selected or
                // highlighted, but not both.
                OnPointerExit(null);
                DeselectIcon();
                scaleWithZoom.enabled = true;
            }

            if (trainRewardIconPlaceable.IsExperiencePointLost != experiencePointWasLost)
            {
                UpdateExperiencePointLostVisuals();
            }
            
            // When the player hides rewards, the icon is hidden and the rest of the sync is
            // skipped, including the position.
            if (isVisibleByPlayerSettings)
            {
                if (IsHiddenVisually)
                {
                    CheckPriority();
                }
            }
            else
            {
                if (!IsHiddenVisually)
                {
                    HideVisually();
                }

                return;
            }
           
            if (titleColor != trainRewardIconPlaceable.TitleColor)
            {
                titleColor = trainRewardIconPlaceable.TitleColor;
                title.color = titleColor;
                
            }
            if (backGroundIconColor != trainRewardIconPlaceable.BackgroundIconColor)
            {
                backGroundIconColor = trainRewardIconPlaceable.BackgroundIconColor;
                backgroundIcon.color = backGroundIconColor;
                details.color = backGroundIconColor;
            }
            
            // A departing icon stops here, so neither hover sync nor the position write overrides
            // the fly-up movement.
            if(trainRewardIconPlaceable.HasToBeDestroyed)
            {
                ShowVisually();
                return;
            }

            // The train's highlight drives hover expansion, and the isExpanded guards turn
            // repeated calls into no-ops.
            if (trainRewardIconPlaceable.IsHighlighted)
                OnPointerEnter(null);
            else
                OnPointerExit(null);
            
            if (trainRewardIconPlaceable.IsSelected)
            {
                SelectIcon();
            }
            else
            {
                DeselectIcon();
            }

            transform.position = trainRewardIconPlaceable.PlacingPosition;
        }

        private void StartShineParticles()
        {
            // The shine only starts while the setting shows rewards; it is stopped
            // unconditionally.
            if (!PlayerSettings.GetTrainRewardVisibility()) return;

            shineParticles.Play();
        }
        
        private void StopShineParticles()
        {
            shineParticles.Stop();
        }

        private void Sparks()
        {
            if (!PlayerSettings.GetTrainRewardVisibility()) return;

            sparkParticles.Play();
        }

        private void UpdateExperiencePointLostVisuals()
        {
            experiencePointWasLost = trainRewardIconPlaceable.IsExperiencePointLost;
            border.color = trainRewardIconPlaceable.BorderColor;
            // A lost experience point ends the shine. It is only restarted by a settings change.
            if (experiencePointWasLost)
            {
                StopShineParticles();
            }
        }
        
        private void CheckPriority()
        {
            if (trainRewardIconPlaceable == null) return;
            
            // A hidden icon has to pass both checks again before it reappears.
            if (isVisibleByPlayerSettings && trainRewardIconPlaceable.HasHighestPriority)
            {
                ShowVisually();
            }
            else
            {
                HideVisually();
            }
        }

        private void FlyReward()
        {
            // The collider doubles as a run-once flag. The first call lifts every sprite to
            // LayerOverId, shows the details instead of the title, and blocks further clicks.
            if (collider.enabled)
            {
                details.sortingLayerID = LayerOverId;
                backgroundIcon.sortingLayerID = LayerOverId;
                background.sortingLayerID = LayerOverId;
                border.sortingLayerID = LayerOverId;
                HasToHideTitle = true;
                HasToHideDetails = false;
                collider.enabled = false;
            }

            // Play and the money popup only happen when the tween is not already playing.
            if (flyingUpTween.IsPlaying()) return;
            
            flyingUpTween.Play();

            // The payout text only appears under the Economy scoring model; MoneyAmount gives null
            // when there is no active contract leg.
            if (Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy)
            {
                ScrollText.ShowText(trainRewardIconPlaceable.MoneyAmount, transform.position, ScrollText.Type.Positive, true, 10);
            }
            
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (isExpanded) return;
            
            isExpanded = true;
            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            // A selected icon stays expanded when the pointer leaves.
            if (!isExpanded || trainRewardIconPlaceable.IsSelected) return;
            
            isExpanded = false; 
            base.OnPointerExit(eventData);
        }

        private void SelectIcon()
        {

            if (isExpanded) return;
            isExpanded = true;
            // This calls the base handler directly, bypassing this class's override and its
            // checks.
            base.OnPointerEnter(null);
        }

        private void DeselectIcon()
        {
            // A highlighted icon stays expanded when it is deselected.
            if (!isExpanded || trainRewardIconPlaceable.IsHighlighted) return;
            
            isExpanded = false; 
            base.OnPointerExit(null);
        }

        protected override void ShowVisually()
        {
            // While rewards are hidden by the setting, showing is refused entirely.
            if (!isVisibleByPlayerSettings) return;
            
            base.ShowVisually();
            // The order uses the seconds component (0 to 59) of the remaining time, not the total.
            // For example, background order 5 and 1:12 remaining gives 5+12=17, and a train order
            // of 10 clamps that to 9.
            SortingGroup.sortingOrder = Mathf.Clamp(background.sortingOrder + Mathf.Abs(trainRewardIconPlaceable.TimeUntilScheduled.Seconds), 0, trainSortingOrder - 1);
            if (trainRewardIconPlaceable.HasToBeDestroyed)
            {
                // A departing icon is drawn on the overlay layer and can no longer be clicked.
                SortingGroup.sortingLayerID = LayerOverId;
                collider.enabled = false;
            }
            else
            {
                HasToHideDetails = true;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.TrainSelectedStateChanged -= TrainSelectedStateChanged;
            Ctx.Deps.EventManager.TrainHighlightedStateChanged -= TrainHighlightedStateChanged;
            Ctx.Deps.EventManager.SettingsChanged -= OnSettingsChanged;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, OnTrainScheduleFinished);
        }
    }
}
