/*
 * Drives the world-space view of a GameIconPlaceable. SetPlaceable copies the placeable's texts
 * and colours, builds reusable tooltip expand and collapse tweens and starts the spawn animation.
 * Update then re-reads the texts each frame, so changes in the placeable show up. Pointer enter
 * and exit swap highlight colours, forward the event to the placeable and open or close the
 * tooltip, with tooltipShown keeping the two tweens alternating. ShowVisually and HideVisually
 * toggle renderers, the collider and the hide flags that Update honours, and the whole object is
 * deactivated while the focus view is active.
 */
using DG.Tweening;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Hud;
using Game.Level;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Train;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace Game.GameIcons
{
    /// <summary>
    /// <see cref="GameIcon"/> is visual element of <see cref="GameIconPlaceable"/>. It is responsible for receiving inputs, changing visual state etc.
    /// </summary>
    public class GameIcon : BoardPlaceable, IPointerEnterHandler, IPointerExitHandler, IFocusable, IInteractable
	{
		/* == Inspector == */

        [SerializeField] protected Transform tooltipParent = default;

        [Header("Texts and icons")]
        [SerializeField] protected TextMeshPro title = default;
        [SerializeField] protected TextMeshPro details = default;
        [SerializeField] protected TextMeshPro tooltipText = default;
        [SerializeField] protected TextMeshPro backgroundIcon = default;

        [Header("Sprites")]
        [SerializeField] protected SpriteRenderer border = default;
        [SerializeField] protected SpriteRenderer background = default;
        [SerializeField] protected SpriteRenderer tooltipBorder = default;
        [SerializeField] protected SpriteRenderer tooltipBackground = default;

        [Header("Audio")]
        [SerializeField] protected StudioEventEmitter iconClickedAudio = default;

        /* == Predefined variables == */

        public string Name => name;

        /// <summary>
        /// Icons take no part in the focus view and offer no configuration step.
        /// </summary>
        public bool InteractableInFocusView => false;

        public bool HasConfiguration => false;

        /// <summary>
        /// Guards ShowVisually and HideVisually so renderers and flags change only on a real state
        /// change, while the collider is still set on each call.
        /// </summary>
        protected bool IsHiddenVisually { get; private set; }

        /* == Internal variables == */

        protected bool HasToHideTitle, HasToHideDetails, HasToHideTooltipText, HasToHideBackgroundIcon;
        protected SortingGroup SortingGroup;

        /// <summary>
        /// Id of the sorting layer named Over, looked up in SetPlaceable and kept protected for
        /// derived icons.
        /// </summary>
        protected int LayerOverId;
        protected Collider2D collider;

        /// <summary>
        /// Both sequences are built once with auto-kill off so they can be restarted on each hover;
        /// OnKill nulls the field, so the null-conditional Kill in OnDestroy does nothing for a
        /// sequence already killed.
        /// </summary>
        private Sequence tooltipExpandTween;
        private Sequence tooltipCollapseTween;

        /// <summary>
        /// Tooltip scale from the prefab, captured before X is collapsed to zero; the expand tween
        /// grows back to this X.
        /// </summary>
        private Vector3 initialTooltipScale;

        private GameIconPlaceable iconPlaceable;

        /// <summary>
        /// Its IsSpawning flag keeps ShowVisually from enabling the collider while the spawn
        /// animation runs.
        /// </summary>
        protected GameIconSpawnJuice GameIconSpawnJuice;

        /* == Methods == */

		/* == Unity event functions == */

		protected virtual void Awake()
		{
            GameIconSpawnJuice = GetComponent<GameIconSpawnJuice>();
			SortingGroup = GetComponent<SortingGroup>();

            // Subscribed here and removed in OnDestroy, so the handler lasts exactly as long as
            // the component.
            Ctx.Deps.EventManager.FocusViewStateChanged += FocusViewStateChanged;
        }

        private void FocusViewStateChanged(bool isFocusViewActive)
        {
            // Deactivating the object also stops Update and disables the collider and pointer
            // handling until focus view ends.
            gameObject.SetActive(!isFocusViewActive);
        }

        public override void SetPlaceable(IPlaceable placeable)
		{
			base.SetPlaceable(placeable);

            // Starts at zero scale; PlaySpawnAnimation runs at the end of this method.
            transform.localScale = Vector2.zero;

			// The cast throws InvalidCastException for any other IPlaceable type.
			iconPlaceable = (GameIconPlaceable)placeable;

			title.text = iconPlaceable.Title;
			details.text = iconPlaceable.Detail;
			tooltipText.text = iconPlaceable.Tooltip;
			backgroundIcon.text = iconPlaceable.BackgroundIcon;
			background.color = iconPlaceable.Background;

			LayerOverId = SortingLayer.NameToID("Over");
			collider = GetComponent<Collider2D>();

            // Reapplies title and details through the hide flags, which are false unless
            // HideVisually already ran.
            title.text = HasToHideTitle ? string.Empty : iconPlaceable.Title;
            details.text = HasToHideDetails ? string.Empty : iconPlaceable.Detail;
            tooltipText.text = iconPlaceable.Tooltip;

            // Tween setup is skipped when the tooltip is inactive, and both Play methods check the
            // same condition before touching the tweens.
            if (tooltipParent.gameObject.activeInHierarchy)
            {
                AdjustTooltipSize();

                initialTooltipScale = tooltipParent.localScale;
                // The tooltip starts closed: only X is zeroed, Y and Z keep their prefab values.
                tooltipParent.localScale = new Vector3(0, initialTooltipScale.y, initialTooltipScale.z);

                // Expand snaps X to 0, then grows to the initial X over 0.1 s with OutSine while
                // shaking sideways by up to 3 units.
                tooltipExpandTween = DOTween.Sequence()
                    .Join(tooltipParent.DOScaleX(0f, 0f))
                    .Append(tooltipParent.DOScaleX(initialTooltipScale.x, 0.1f).SetEase(Ease.OutSine))
                    .Join(tooltipParent.DOShakePosition(0.1f, Vector3.right * 3f, 10, 90, false, true)).SetAutoKill(false)
                    .OnKill(() => tooltipExpandTween = null);

                // Collapse mirrors expand: it snaps to full width, then shrinks X to 0 over 0.1 s
                // with the same shake.
                tooltipCollapseTween = DOTween.Sequence()
                    .Join(tooltipParent.DOScaleX(initialTooltipScale.x, 0f))
                    .Append(tooltipParent.DOScaleX(0f, 0.1f).SetEase(Ease.OutSine))
                    .Join(tooltipParent.DOShakePosition(0.1f, Vector3.right * 3f, 10, 90, false, true)).SetAutoKill(false)
                    .OnKill(() => tooltipCollapseTween = null);
            }

            // In RushHour scoring the title and details renderers are disabled, though Update
            // still writes their text.
            if(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.RushHour)
            {
                title.enabled = false;
                details.enabled = false;
            }

            GameIconSpawnJuice.PlaySpawnAnimation();
		}

        private void AdjustTooltipSize()
        {
            Vector2 textSize = tooltipText.rectTransform.sizeDelta;
            Vector2 bgSize = tooltipBackground.size;
            Vector2 borderSize = tooltipBorder.size;

            float backgroundPadding = borderSize.x - bgSize.x;
            float textPadding = bgSize.x - textSize.x;

            bgSize = new Vector2(textSize.x + textPadding, bgSize.y);
            borderSize = new Vector2(textSize.x + textPadding + backgroundPadding, borderSize.y);

            tooltipBackground.size = bgSize;
            tooltipBorder.size = borderSize;
        }

		/// <summary>
		/// The collider is enabled on each call unless spawning; the rest runs only when hidden,
		/// re-enabling the four renderers and clearing the hide flags so Update restores the texts
		/// next frame.
		/// </summary>
		protected virtual void ShowVisually()
		{
            if (!GameIconSpawnJuice.IsSpawning)
            {
                collider.enabled = true;
            }

            if (!IsHiddenVisually) return;

			background.enabled = true;
			border.enabled = true;
            tooltipBorder.enabled = true;
            tooltipBackground.enabled = true;
            
            HasToHideTitle = HasToHideDetails = HasToHideBackgroundIcon = HasToHideTooltipText = false;

			IsHiddenVisually = false;
		}

		/// <summary>
		/// Disables the collider on every call, then, only if not already hidden, disables the four
		/// renderers and sets all hide flags so Update blanks the texts.
		/// </summary>
		protected virtual void HideVisually(bool everything = false)
		{
            collider.enabled = false;

            if (IsHiddenVisually) return;

            background.enabled = false;
			border.enabled = false;
            tooltipBorder.enabled = false;
            tooltipBackground.enabled = false;
            
            HasToHideTitle = HasToHideDetails = HasToHideBackgroundIcon = HasToHideTooltipText = true;

			IsHiddenVisually = true;
		}

        /// <summary>
        /// Rewrites texts every frame from the placeable, so values it computes on the fly stay
        /// current; title, details and tooltip are skipped while their objects are inactive, the
        /// background icon is written regardless.
        /// </summary>
        protected virtual void Update()
        {
            if (iconPlaceable == null) return;

            if (title.gameObject.activeInHierarchy) title.text = HasToHideTitle ? string.Empty : iconPlaceable.Title;
            if (details.gameObject.activeInHierarchy) details.text = HasToHideDetails ? string.Empty : iconPlaceable.Detail;
            if (tooltipText.gameObject.activeInHierarchy) tooltipText.text = HasToHideTooltipText ? string.Empty : iconPlaceable.Tooltip;
            backgroundIcon.text = HasToHideBackgroundIcon ? string.Empty : iconPlaceable.BackgroundIcon;
        }

		/* == PointerEnter / PointerExit functions == */

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
			// Only text still at the default colour is highlighted, so text given another colour
			// keeps it; OnPointerExit reverts only text that is still highlighted.
			if (title.gameObject.activeInHierarchy)
                if(title.color == iconPlaceable.DefaultColor)
					title.color = iconPlaceable.Highlighted;

			if (details.gameObject.activeInHierarchy)
                if (details.color == iconPlaceable.DefaultColor)
					details.color = iconPlaceable.Highlighted;

			iconPlaceable.OnPointerEnter();
			border.color = iconPlaceable.Highlighted;
			
			PlayTooltipExpandTween();
		}

        protected void PlayTooltipExpandTween() 
        {
            // Repeat enters are no-ops; the flag flips only when the tween actually plays, so an
            // inactive tooltip stays marked as not shown.
            if (tooltipShown)
                return;

            if (tooltipParent.gameObject.activeInHierarchy)
            {
                tooltipExpandTween.Restart();
                tooltipShown = true;
            }
        }

        /// <summary>
        /// True between a played expand and the next played collapse.
        /// </summary>
        private bool tooltipShown = false;

        public virtual void OnPointerExit(PointerEventData eventData)
		{
			if (title.gameObject.activeInHierarchy)
                if(title.color == iconPlaceable.Highlighted)
				    title.color = iconPlaceable.DefaultColor;

			if (details.gameObject.activeInHierarchy)
                if(details.color == iconPlaceable.Highlighted)
                    details.color = iconPlaceable.DefaultColor;

			iconPlaceable.OnPointerExit();
			// Exit restores BorderColor rather than DefaultColor, so a placeable can give its
			// border its own resting colour.
			border.color = iconPlaceable.BorderColor;

            PlayTooltipCollapseTween();
        }

        protected void PlayTooltipCollapseTween()
        {
            if (!tooltipShown)
                return;

            if (tooltipParent.gameObject.activeInHierarchy)
            {
                tooltipCollapseTween.Restart();
                tooltipShown = false;
            }
        }

		/* == Input == */

		public virtual bool OnPrimaryAction()
		{
			// The placeable broadcasts the click and then selects itself.
			iconPlaceable.OnPointerClick();

			return false;
		}

		public virtual bool OnSecondaryAction()
		{ 
			return true; 
		}

		public bool OnConfigureAction()
		{
			return false; 
		}

		/* == Other actions == */

        public void PlayClickSound() => iconClickedAudio.Play();

		/// <summary>
		/// Centred on the background's world position and sized by the background
		/// SpriteRenderer.size.
		/// </summary>
		public Bounds GetBounds() => new Bounds(background.transform.position, background.size);

        protected virtual void OnDestroy()
        {
            // Kills the retained sequences, which have auto-kill off.
            tooltipExpandTween?.Kill();
            tooltipCollapseTween?.Kill();

            Ctx.Deps.EventManager.FocusViewStateChanged -= FocusViewStateChanged;
        }
    }
}
