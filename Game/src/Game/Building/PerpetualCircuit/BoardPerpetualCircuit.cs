/*
 * Shows a perpetual circuit on the board and turns its clicks and key presses into changes on the
 * circuit model and its semaphore. Awake subscribes to the modifier key and OnDestroy
 * unsubscribes, so each live instance hears every press and checks whether its own semaphore is
 * the selected one. OnPlaced and Refresh start a short move tween to the placing position. Update
 * snaps position, rotation, colliders and icons each frame, but only while the placeable follows
 * the signal. A primary action turns execution on and pins the current route as the perpetual one;
 * a secondary action turns it off and clears that route.
 */
using Game.Context;
using Game.Placeables.Items;
using UnityEngine;
using UnityEngine.InputSystem;
using DG.Tweening;


namespace Game.Building.PerpetualCircuit
{
    public class BoardPerpetualCircuit : BuildableBoardPlaceable<PerpetualCircuit>
    {
        
        [Space]
        [SerializeField] private GameObject invalidConfigurationIcon;
        [SerializeField] private GameObject objectToAnimate;


        [Header("Particle Effects")]
        [SerializeField] private ParticleSystem clickEffect;

        [Header("Colliders")] 
        [SerializeField] private BoxCollider2D bigCollider;
        [SerializeField] private Collider2D smallCollider;

        /// <summary>
        /// Kept alive after it finishes by SetAutoKill(false), so Update can ask whether it is
        /// still playing; the OnKill callback clears this field whenever the tween is killed.
        /// </summary>
        private Tweener positionTween = null;
        
        public PerpetualCircuitPlaceable PerpetualCircuitPlaceable => (PerpetualCircuitPlaceable) Placeable;
        
        private void Awake()
        {
            Ctx.Deps.InputActions.Modifiers.PerpetualCircuitModifier.performed += OnPerpetualKeyClicked;
        }

        public void OnPlaced()
        {
            // Executing is derived from the semaphore: true only when it already has a perpetual
            // auto route. The setter also updates the visual state and calls Refresh when the
            // model has a board object.
            PerpetualCircuitPlaceable.PerpetualCircuit.Executing =
                PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore?.PerpetualAutoRouteTo != null;
            AnimateToNewPosition();
        }

        public override void Refresh()
        {
            base.Refresh();
            AnimateToNewPosition();
        }

        private void PlaySelectedParticles()
        {
            clickEffect.Play();
        }

        private void AnimateToNewPosition()
        {
            if (PerpetualCircuitPlaceable == null)
            {
                return;
            }

            // Hovering makes the big collider taller and moves its centre up; the width stays the
            // same in both states.
            bigCollider.offset = PerpetualCircuitPlaceable.IsHovered ? new Vector2(8.446747f, -15.30753f) : new Vector2(8.446747f, -18.0771f);
            bigCollider.size = PerpetualCircuitPlaceable.IsHovered ? new Vector2(80.18638f, 61.99788f) : new Vector2(80.18638f, 56.45872f);
            
            // Any running move is killed first, so rapid refreshes restart from the current
            // position instead of stacking tweens.
            positionTween?.Kill();
            positionTween = transform.DOMove(PerpetualCircuitPlaceable.PlacingPosition, 0.2f).SetEase(Ease.OutQuad)
                .SetAutoKill(false).OnKill(() => { positionTween = null; }).Play();
        }


        private void Update()
        {
            if (PerpetualCircuitPlaceable == null)
            {
                return;
            }

            if (!PerpetualCircuitPlaceable.FollowSignal) //There is too much overhead in doing the following
            {
                return;
            }

            //Doing this in Update allows for dynamic flip when the starting connector is changed
            if (positionTween?.IsPlaying() != true) //Dirty fix for ghost mode overwriting the tween
            {
                transform.position = PerpetualCircuitPlaceable.PlacingPosition;
            }

            transform.rotation = PerpetualCircuitPlaceable.Rotation;

            // The small collider takes clicks only in building mode.
            smallCollider.enabled = Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Building;

            invalidConfigurationIcon.SetActiveWithCheck(!PerpetualCircuitPlaceable.IsConfigurationValid);
            spriteRenderer.enabled = PerpetualCircuitPlaceable?.ShowRenderer ?? true;
        }



        private void OnPerpetualKeyClicked(InputAction.CallbackContext obj)
        {
            // Every instance receives the key press, so only the circuit whose semaphore is
            // currently selected for routing reacts.
            if (Ctx.Deps.RoutingController.SelectedSemaphore == PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore)
            {
                bool wasEnabled = PerpetualCircuitPlaceable.PerpetualCircuit.Executing;
                PerpetualCircuitPlaceable.PerpetualCircuit.Executing = !wasEnabled;
                
                // Particles play only on the switch from off to on, not when execution is turned
                // off.
                if (!wasEnabled && PerpetualCircuitPlaceable.PerpetualCircuit.Executing)
                {
                    PlaySelectedParticles();
                }
            }
            
        }

        public override bool OnPrimaryAction()
        {
            // A true result from the base action means it handled the click, and this action stops
            // there.
            if (base.OnPrimaryAction())
            {
                return true;
            }

            Railroad.Node.State state = PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore.AllocationState;
            
            // An occupied or shunting semaphore leaves the click without effect.
            if (state != Railroad.Node.State.Occupied && state != Railroad.Node.State.Shunting)
            {
                PerpetualCircuitPlaceable.PerpetualCircuit.Executing = true;
                PlaySelectedParticles();

                // With a route already set, that route becomes the perpetual one; without one, the
                // semaphore is selected so the player can pick a route next.
                if (PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore.CurrentRouteTo != null)
                {
                    PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore.PerpetualAutoRouteTo =
                        PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore.CurrentRouteTo;
                }
                else if (Ctx.Deps.RoutingController.SelectedSemaphore !=
                         PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore)
                {
                    Ctx.Deps.RoutingController.NodeSelectedForRoute(PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore);
                }
            }
            
            // Returns false even when it acted.
            return false;
        }
        public override bool OnSecondaryAction()
        {
            if (base.OnSecondaryAction())
            {
                return true;
            }

            // Clearing the perpetual route together with Executing keeps the two consistent,
            // because OnPlaced rebuilds Executing from that route.
            PerpetualCircuitPlaceable.PerpetualCircuit.Executing = false;

            if (PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore.PerpetualAutoRouteTo != null)
            {
                PerpetualCircuitPlaceable.PerpetualCircuit.Semaphore.PerpetualAutoRouteTo = null;
            }

            return false;
        }

        private void OnDestroy()
        {
            positionTween?.Kill();
            Ctx.Deps.InputActions.Modifiers.PerpetualCircuitModifier.performed -= OnPerpetualKeyClicked;
        }
    }
}
