using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Placeables.Items;
using Game.Tasks.SubTasks;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Utils;
using Sequence = DG.Tweening.Sequence;

namespace Game.Tasks.Visuals
{
    public class TaskBoardIcon : BoardPlaceable, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Vertical distance from the tagged area's center: added when the icon is placed Above,
        /// subtracted otherwise.
        /// </summary>
        private static readonly Vector3 offsetY = new Vector3( 0, 65 );
        public new SubTask Subtask { get; private set; }
        
        [Header("Icons")]
        public Image Fulfilled;
        public Image Loading;
        public Image Suspended;
        public KeybindIcon KeybindIcon;
        [Header("Tooltip")]
        public RectTransform MaskTransform;
		public RectTransform PanelTransform;
        public Image border;
        public TextMeshProUGUI Text;
        [Header("other")]
        public CachedLocalizedString LsFinishPrevious;
        public ParticleSystem InitParticles;
		public ParticleSystem fulfilledParticles;
		public StudioEventEmitter TaskHover;
        public Color borderColorForKeyBindCase;
        public Canvas canvas;

        /// <summary>
        /// Points at either KeybindIcon's or Loading's GameObject; it is set only in SetTask, so
        /// Update and FinishSetup rely on SetTask having run.
        /// </summary>
        private GameObject notFulfilledProxy;

        private DG.Tweening.Tweener fulfilledTween;
        private DG.Tweening.Tweener notFulfilledTween;
        private bool initDone = false;

        private Collider2D collider2D;

        /// <summary>
        /// Base canvas order; ShowPanel adds the subtask's index within its parent task, so the
        /// panels of later subtasks draw above earlier ones.
        /// </summary>
        private int initialSortingOrder = 0;
        private string lastUsedInputScheme;

        private void Awake()
        {
            collider2D = GetComponent<Collider2D>();
            Fulfilled.gameObject.SetActive( false );
            KeybindIcon.gameObject.SetActive( false );
            Loading.gameObject.SetActive( false );
            Suspended.gameObject.SetActive( false );

            LsFinishPrevious.GetLocalizedString();
            // The panel starts collapsed: a zero mask size hides it until ShowPanel copies
            // PanelTransform's size into the mask.
            MaskTransform.sizeDelta = Vector2.zero;
            initialSortingOrder = canvas.sortingOrder;
            // Seeding the scheme here stops the first Update from rebuilding the keybind reference
            // needlessly.
            lastUsedInputScheme = Ctx.Deps.InputController.CurrentControlScheme;
        }

        private void Update()
        {
            if ( Subtask == null || !initDone )
                return;

            // When the player switches control scheme, a fresh InputActionReference is created so
            // KeybindIcon displays the binding for the new scheme.
            if ( lastUsedInputScheme != Ctx.Deps.InputController.CurrentControlScheme ) {
                KeybindIcon.ShownInputAction = UnityEngine.InputSystem.InputActionReference.Create( Subtask.FirstInputAction );
				lastUsedInputScheme = Ctx.Deps.InputController.CurrentControlScheme;
            }

            if ( Subtask.GameBoardAreaToTag != null ) {
                // Suspended icons sit exactly on the area center, nudged 0.1 along -z. Other
                // states also add ExternalIconOffset and the ±65 vertical offset.
                if ( Subtask.Status == Tasks.SubTasks.SubTask.SubTaskStatus.Suspended ) {
                    transform.position = Subtask.GameBoardAreaToTag.GetBounds().center + Vector3.back * 0.1f;
                } else {
                    transform.position = Subtask.GameBoardAreaToTag.GetBounds().center + Vector3.back * 0.1f + Subtask.ExternalIconOffset +
                        ( Subtask.IconIconPlacement == SubTask.TaskIconPlacement.Above ? offsetY : -offsetY );
                }
            }
            // Hidden states are suspended without DisplayTagWhenSuspended and done without
            // DisplayTagWhenDone. HidePanel(true) also disables the collider, so hovering cannot
            // reopen a hidden icon.
            if ( ( Subtask.Status == SubTask.SubTaskStatus.Suspended
                    && !Subtask.DisplayTagWhenSuspended )
                || ( Subtask.Status == SubTask.SubTaskStatus.Done
                    && !Subtask.DisplayTagWhenDone ) ) {
                if ( Fulfilled.gameObject.activeSelf || notFulfilledProxy.gameObject.activeSelf || Suspended.gameObject.activeSelf ) {
                    Fulfilled.gameObject.SetActive( false );
                    notFulfilledProxy.gameObject.SetActive( false );
                    Suspended.gameObject.SetActive( false );
                    HidePanel( true );
                }
            } else if ( Subtask.IsOk() ) {
                if ( !Fulfilled.gameObject.activeSelf ) {
                    Fulfilled.gameObject.SetActive( true );
                    notFulfilledProxy.gameObject.SetActive( false );
                    Suspended.gameObject.SetActive( false );
                    border.color = Fulfilled.color;
                    // Completing the previous tween before starting a new shake keeps repeated
                    // scale shakes from stacking.
                    if ( fulfilledTween != null )
						fulfilledTween.Complete();
                    fulfilledTween = Shake( Fulfilled.transform );
                    fulfilledParticles.Play();
                    HidePanel( false );
				}
            } else if ( Subtask.Status == SubTask.SubTaskStatus.ToDo ) {
                if ( !notFulfilledProxy.gameObject.activeSelf ) {
                    Fulfilled.gameObject.SetActive( false );
                    notFulfilledProxy.gameObject.SetActive( true );
                    Suspended.gameObject.SetActive( false );
                    // Non-action subtasks take the loading image's color; subtasks that show a
                    // keybind use borderColorForKeyBindCase.
                    border.color = notFulfilledProxy == Loading.gameObject ? Loading.color : borderColorForKeyBindCase;
                    if ( notFulfilledTween != null )
						notFulfilledTween.Complete();
                    notFulfilledTween = Shake( notFulfilledProxy.transform );
                    InitParticles.Play();
                    ShowPanel();
                }
            } else if ( Subtask.Status == SubTask.SubTaskStatus.Suspended && Subtask.DisplayTagWhenSuspended )
				{
                if ( !Suspended.gameObject.activeSelf ) {
                    Fulfilled.gameObject.SetActive( false );
                    notFulfilledProxy.gameObject.SetActive( false );
                    Suspended.gameObject.SetActive( true );
                    border.color = Suspended.color;
                    HidePanel( false );
                }
			}
        }

        /// <summary>
        /// Shrinks the mask to zero over 0.2 s; SetLink ties the tween's lifetime to the mask
        /// object. Passing true also disables the collider, which stops further pointer enter and
        /// exit events.
        /// </summary>
        private void HidePanel( bool disableExpanding )
        {
            collider2D.enabled = !disableExpanding;
            MaskTransform.DOSizeDelta( Vector2.zero, 0.2f )
                .SetLink( MaskTransform.gameObject )
                .Play();
        }

        /// <summary>
        /// Waits until the end of the frame so the panel is sized after the frame in which its text
        /// was changed.
        /// </summary>
        private System.Collections.IEnumerator ShowPanelLate()
        {
            yield return new WaitForEndOfFrame();
            ShowPanel();
        }

        private void ShowPanel()
        {
            collider2D.enabled = true;
            // Finishing any running mask tween, such as a collapse, stops it from overriding the
            // size set next.
            MaskTransform.DOComplete();
            MaskTransform.sizeDelta = PanelTransform.sizeDelta;

            MaskTransform.DOShakeScale( 0.1f, Vector2.right * 0.1f, 10 )
                .SetLink( MaskTransform.gameObject )
                .Play();

            // First throws if no displayed task contains this subtask. Example: the third subtask
            // of its task gets initialSortingOrder + 2.
            var parentTask = Ctx.Deps.GameControllers.TasksController.DisplayedTasks.First(
                task => task.SubTasks.Contains( Subtask ) );
            canvas.sortingOrder = initialSortingOrder + parentTask.SubTasks.ToList().IndexOf( Subtask );
        }

        /// <summary>
        /// Restores the description 0.5 s after the pointer leaves, then resizes the mask at the
        /// end of the following frame to fit the new text.
        /// </summary>
        private System.Collections.IEnumerator ResetPanelLate()
        {
            yield return new WaitForSeconds( 0.5f );
            Text.text = Subtask.Description;

            yield return new WaitForEndOfFrame();
            MaskTransform.sizeDelta = PanelTransform.sizeDelta;
        }

        private DG.Tweening.Tweener Shake( Transform transform )
        {
            // The parameter shadows the component's own transform; any tween still running on it
            // is completed before the new scale shake starts.
            transform.DOComplete();
            return transform.DOShakeScale( 0.1f, 1, 10 ).Play();
        }

        /// <summary>
        /// Binds the subtask and resets the keybind, loading and suspended icons to hidden before
        /// the delayed setup runs.
        /// </summary>
        public void SetTask( SubTask task, float initDelay = 0 )
        {
            Subtask = task;
            KeybindIcon.ShownInputAction = UnityEngine.InputSystem.InputActionReference.Create( task.FirstInputAction );
            // Subtasks that require player action show their first input binding; all others show
            // the loading image.
            notFulfilledProxy = Subtask.RequiresAction ? KeybindIcon.gameObject : Loading.gameObject;
            KeybindIcon.gameObject.SetActive( false );
            Loading.gameObject.SetActive( false );
            this.Suspended.gameObject.SetActive( false );

            // Clearing initDone pauses Update until FinishSetup has shown the initial state.
            initDone = false;
            if ( Subtask == null )
				ClearTask();
			else
				NewTask( initDelay );
        }

        private void ClearTask()
        {
            HidePanel( false );
        }

        private void NewTask( float initDelay )
        {
            Text.text = Subtask.Description;
            StartCoroutine( FinishSetup( initDelay ) );
        }

        /// <summary>
        /// After the delay, it shows either the fulfilled icon or the proxy and colors the border
        /// to match. The panel opens only when the subtask is not yet OK. initDone is set last;
        /// because the matching icon is already active, Update's transition branches do not fire a
        /// second time for this initial state.
        /// </summary>
        private System.Collections.IEnumerator FinishSetup( float initDelay )
        {

            yield return new WaitForSeconds( initDelay );
            InitParticles.Play();

            bool isOk = Subtask.IsOk();
            this.Fulfilled.gameObject.SetActive( isOk );
            notFulfilledProxy.gameObject.SetActive( !isOk );
            this.border.color = isOk ? Fulfilled.color : notFulfilledProxy == Loading.gameObject ? Loading.color : borderColorForKeyBindCase;
            notFulfilledTween = Shake( notFulfilledProxy.transform );

            // Draws attention to the tagged UI element, if there is one, with a short rotation
            // shake.
            if ( Subtask.UiElementToTag != null )
                Subtask.UiElementToTag.transform.DOShakeRotation( 0.2f, 1f, 15, 90, true )
                    .Play();

            if ( !isOk )
				ShowPanel();
            initDone = true;
        }

        public void OnPointerEnter( PointerEventData eventData )
        {
            if ( resetRoutine != null )
                StopCoroutine( resetRoutine );

			TaskHover.Play();

            if ( Subtask.Status == SubTask.SubTaskStatus.ToDo ) {
                Text.text = Subtask.ActionToDo ?? Subtask.Description;
                StartCoroutine( ShowPanelLate() );
			} else {
                if ( Subtask.Status == SubTask.SubTaskStatus.Suspended ) {
                    Text.text = LsFinishPrevious.GetLocalizedString();
                    StartCoroutine( ShowPanelLate() );
                }
				else {
					ShowPanel();
					Shake( Fulfilled.transform );
				}
			}
		}

        Coroutine resetRoutine;
        public void OnPointerExit( PointerEventData eventData )
        {
			if ( Subtask.Status == SubTask.SubTaskStatus.ToDo ) {
				if ( resetRoutine != null )
					StopCoroutine( resetRoutine );
				resetRoutine = StartCoroutine( ResetPanelLate() );
            } else {
            HidePanel( false );
            }
        }
    }
}
