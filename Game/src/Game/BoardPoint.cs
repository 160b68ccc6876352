/*
 * Drives a board point's visuals and input feedback. It swaps sprite, color, scale and material
 * whenever the camera level of detail changes, and hands build, bulldoze and ghost animations to
 * the shared animator unless animations are suppressed. OnEnable subscribes to LOD changes and
 * applies the camera's current level at once, and OnDisable unsubscribes. Pointer enter registers
 * a precision-tool context action that is built once in Awake, and pointer exit unregisters that
 * same instance. Clicks that the base class leaves unhandled get a punch-scale tween and
 * particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Controller;
using Game.Hud.ContextActions;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;

namespace Game
{
    public abstract class BoardPoint : BoardNode, Board.ILineDecorated, ILodSpriteHolder
    {
        [Header("Particles")]
        public ParticleSystem onClickParticles;
        
        public SpriteRenderer SpriteRenderer;
        public UnityEngine.BoxCollider2D Collider;

        [Header("Lod level configuration")]
        public Sprite[] Sprites;
        public Material[] Materials;

        protected Point Point => (Point)Node;

        public int LODLevel { get; private set; }
        /// <summary>
        /// Uses the third sprite when at least three exist and otherwise the last one, so with two
        /// sprites this is Sprites[1].
        /// </summary>
        public virtual Sprite Lod2Sprite => Sprites.Length < 3 ? Sprites[Sprites.Length - 1] : Sprites[2];

        public Quaternion SpriteRotation => SpriteRenderer.transform.rotation;

        /// <summary>
        /// Halves only the x axis. LodChanged applies this scale at every level except 2.
        /// </summary>
        protected readonly Vector3 halfScale = new(0.5f, 1f, 1f);
        
        private ContextAction increasePrecisionAction;

        protected override void Awake()
        {
            base.Awake();

            // The label key is "keybind_" followed by the input action's name. The same object is
            // passed to both register and unregister, so it must not be rebuilt.
            increasePrecisionAction = new ContextAction(
                InputActionReference.Create(Ctx.Deps.InputActions.GameControls.PrecisionTool),
                new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, $"keybind_{Ctx.Deps.InputActions.GameControls.PrecisionTool.name}"));
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Ctx.Deps.EventManager.LodChanged += LodChanged;
            // Applying the camera's current level here keeps a point enabled after a LOD change
            // from showing a stale sprite.
            LodChanged(Ctx.Deps.CameraController.BoardCamera.LodLevel);
        }

        protected virtual void OnDisable()
        {
            Ctx.Deps.EventManager.LodChanged -= LodChanged;
        }

        /// <summary>
        /// LODLevel is clamped first to the sprite count and then again to the material count, so
        /// its final value can be lower than the sprite index used. For example, with 3 sprites, 2
        /// materials and level 2, the sprite is Sprites[2], the material is Materials[1], and
        /// LODLevel ends at 1.
        /// </summary>
        protected virtual void LodChanged(int newLevel)
        {
            LODLevel = newLevel;
            if (Sprites.Length == 0) return;
            LODLevel = Math.Min(LODLevel, Sprites.Length - 1);
            SpriteRenderer.sprite = Sprites[LODLevel];
            // The color is left untouched in Ghost state. At level 2 the color gets the
            // Colors.Lod2Adjustment offset.
            if(State != Board.VisualState.Ghost)
                SpriteRenderer.color = LODLevel == 2 ? CurrentColor + Colors.Lod2Adjustment : CurrentColor;
            // Level 2 draws the sprite at full scale, and every other level uses halfScale.
            SpriteRenderer.transform.localScale = LODLevel == 2 ? Vector3.one : halfScale;

            // With no materials the current sharedMaterial is kept.
            if (Materials.Length == 0) return;
            LODLevel = Math.Min(LODLevel, Materials.Length - 1);
            SpriteRenderer.sharedMaterial = Materials[LODLevel];
        }

        public override void PlayBuildingAnimation()
        {
            // Building, bulldozing and ghost animations honor SuppressAnimations, but grabbing and
            // ResetToPrefabState do not check it.
            if(SuppressAnimations)
                return;
            BoardObjectAnimator.PlayBuildingAnimation();
        }

        public override void PlayBulldozingAnimation()
        {
            if (SuppressAnimations)
                return;
            BoardObjectAnimator.PlayBulldozingAnimation();
        }
        
        public override void PlayGrabbingAnimation()
        {
            BoardObjectAnimator.PlayGrabbingAnimation();
        }

        public override void PlayGhostFadeInOutAnimation()
        {
            if(SuppressAnimations)
                return;
            BoardObjectAnimator.PlayGhostFadeInOutAnimation();
        }

        public override void ShowAsGhost(Vector2 currentGridPosition, bool buildingPossible)
        {
            if(SuppressAnimations)
                return;
            BoardObjectAnimator.ShowAsGhost(currentGridPosition, buildingPossible);
        }

        public override void HideGhost(Vector2? currentGridPosition, bool hasToFadeInstantly)
        {
            if(SuppressAnimations)
                return;
            BoardObjectAnimator.HideGhost(currentGridPosition, hasToFadeInstantly);
        }

        public override void ResetToPrefabState()
        {
            BoardObjectAnimator.ResetToPrefabState();
        }

        public override void Refresh()
        {
            base.Refresh();

            // Ghosts lose their collider so they don't take pointer hits. A Hidden point leaves
            // the collider as it was, and a null collider (after Clear) is skipped.
            if (State == Board.VisualState.Ghost)
            {
                if (Collider != null)
                    Collider.enabled = false;
            }
            else if (State != Board.VisualState.Hidden)
            {
                if (Collider != null)
                    Collider.enabled = true;
            }
        }

        public override void HighlightForSelection()
        {
            base.HighlightForSelection();
            StopParticles();
        }

        public override bool OnPrimaryAction()
        {
            // Click feedback plays only when the base class did not handle the action, and false
            // is still returned so callers treat the action as unhandled.
            if (base.OnPrimaryAction()) return true;
            PlayClickJuice();
            return false;
        }

        public override bool OnSecondaryAction()
        {
            if (base.OnSecondaryAction()) return true;
            PlayClickJuice();
            return false;
        }

        protected virtual void PlayClickJuice()
        {
            // Completes any running tween first so that quick repeated clicks do not stack punches
            // on top of a partly scaled transform.
            transform.DOComplete();
            transform.DOPunchScale(-Vector3.one * 0.1f, 0.3f).Play();
            // Particles only play for active nodes, and they restart from a stopped state.
            if (Node.Active)
            {
                StopParticles();
                onClickParticles.Play();
            }
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Kills tweens still targeting this transform once the object is destroyed.
            transform.DOKill();
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            RegisterContextActions(eventData);
        }

        protected override void RegisterContextActions(PointerEventData eventData)
        {
            base.RegisterContextActions(eventData);
            
            // The precision action is offered only outside focus view and only for real pointer
            // events, since this method may be called with null eventData.
            if (!Ctx.Deps.FocusViewController.IsFocusViewActive() && eventData is not null)
            {
                Ctx.Deps.ContextActionController.RegisterContextAction(increasePrecisionAction);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            Ctx.Deps.ContextActionController.UnregisterContextAction(increasePrecisionAction);
            StopParticles();
        }

        public override void Deselect()
        {
            base.Deselect();
            StopParticles();
        }

        public override void Clear()
        {
            // IsCleared makes repeated Clear calls no-ops.
            if (IsCleared) return;

            // The collider is disabled and dropped before base.Clear, so later Refresh calls skip
            // it through their null checks.
            if (Collider != null)
            {
                Collider.enabled = false;
                Collider = null;
            }

            base.Clear();

            // Build particles play after clearing when an animator with particles is present.
            if (BoardObjectAnimator == null) return;
            if (BoardObjectAnimator.BuildParticles != null)
            {
                BoardObjectAnimator.BuildParticles.Play();
            }
        }

        public void Locked()
        {
            // Shows the localized "locked" text at this point's grid position and plays the locked
            // click sound there.
            Board.ScrollText.ShowText(Ctx.Deps.LocalizationController.Locked, Point.GridPoint);
            RuntimeManager.PlayOneShot(LockedClick, transform.position);
        }
        
        
        // ILineDecorated interface implementation
        public List<Vector3> PointsToDecorate => new() { Position };
    }
}
