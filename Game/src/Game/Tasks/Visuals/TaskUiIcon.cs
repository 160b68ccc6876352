using System;
using System.Collections;
using DG.Tweening;
using FMODUnity;
using Game.Controller;
using Game.Hud.InGame.InfoPanel;
using Game.Placeables.Items;
using Game.Tasks.SubTasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UIElements;
using Utils;
using Ease = DG.Tweening.Ease;
using Screen = UnityEngine.Screen;

namespace Game.Tasks.Visuals
{
	public class TaskUiIcon : MonoBehaviour, IPointerEnterHandler
	{
		public StudioEventEmitter UiTaskZoom;

		private static readonly Vector3 zoomInSize = new Vector3( 3, 3, 3 );
		private static readonly Vector3 offsetY = new Vector3( -5, 62 );

		private bool seen = false;
		public int NumOfTimesToAnimate = 3;
		public Canvas Holder;

		private TaskBoardIcon taskBoardIcon;

		private GameObject target;

		public GameObject Target
		{
			get => target;
			set
			{
				targetRect = value.GetComponent<RectTransform>();
				// Reads taskBoardIcon.Subtask, so the subtask must already be set. Below subtracts
				// the vertical offset and any other placement adds it.
				initialPosition = (Vector3)targetRect.rect.center + taskBoardIcon.Subtask.ExternalIconOffset +
				                  ( SubTask.IconIconPlacement == SubTask.TaskIconPlacement.Below ? -offsetY : offsetY );
				transform.localPosition = initialPosition;
				parentUiView = value.GetComponentInParent<AbstractUiView>();
				target = value;
			}
		}

		public SubTask SubTask
		{
			get => taskBoardIcon.Subtask;
			set
			{
				taskBoardIcon.SetTask( value, 0.6f );
				seen = false;
				StartCoroutine( OnTaskSet() );
			}
		}

		private RectTransform targetRect;
		private Coroutine animateCoroutine;
		private AbstractUiView parentUiView;
		private Vector3 initialPosition;
		private InfoPanelView infoPanelView;
		private MovableBoardPlaceable movableBoardPlaceable;
		/// <summary>
		/// Right-side info panels and icons outside any info panel or movable placeable keep the
		/// tooltip on screen; left-side and board panels, and icons under a movable placeable, do
		/// not.
		/// </summary>
		private bool KeepOnScreen => infoPanelView?.Model.CurrentPanelLocation
			switch
			{
				InfoPanelModel.PanelLocation.Right => true,
				InfoPanelModel.PanelLocation.Left or InfoPanelModel.PanelLocation.Board => false,
				null => movableBoardPlaceable != null ? false : true,
				_ => true
			};

		private void Awake()
		{
			Holder.transform.localScale = Vector3.one;
			Holder.overrideSorting = true;
			taskBoardIcon = GetComponent<TaskBoardIcon>();
			infoPanelView = GetComponentInParent<InfoPanelView>();
			movableBoardPlaceable = GetComponentInParent<MovableBoardPlaceable>();
		}

		protected void Update()
		{
			if ( parentUiView == null )
				return;

			// Shifts left by how far the panel's width exceeds the room to the screen's right
			// edge, converted to UI units. Example: width 300, screen 1920, parent x 1700, scale 1
			// gives 220/1.3 ≈ 169.2, so the shift is ≈ 130.8; Math.Max keeps it at zero when the
			// panel fits.
			float sizeIncrease = KeepOnScreen ? Math.Max( 0, taskBoardIcon.MaskTransform.rect.width - ( Screen.width - transform.parent.position.x ) / UiScalingUtils.GetUiScale() / 1.3f ) : 0; 
			transform.localPosition = initialPosition + Vector3.left * sizeIncrease;

			Holder.enabled = parentUiView.IsShown();
		}

		private IEnumerator OnTaskSet()
		{
			yield return new WaitForSeconds( 0.6f );
			// Stops any earlier loop so two animation loops never run at once.
			if ( animateCoroutine != null )
				StopCoroutine( animateCoroutine );
			animateCoroutine = StartCoroutine( Animate() );
		}

		private void ZoomIn()
		{
			// From() makes the icon bounce from three times its size down to its current scale.
			transform.DOScale( zoomInSize, 1f ).SetEase( Ease.OutBounce ).From().Play();
			UiTaskZoom.Play();
			// Each zoom counts toward the NumOfTimesToAnimate limit.
			numOfTimesAnimated++;
		}

		private IEnumerator Animate()
		{
			while ( !SubTask.IsFinal() && numOfTimesAnimated < NumOfTimesToAnimate ) {
				
				if ( SubTask.Status == SubTask.SubTaskStatus.ToDo && !seen ) {
					ZoomIn();
				}

				if ( SubTask.Status == SubTask.SubTaskStatus.Fulfilled ) {
					seen = false;
				}

				yield return new WaitForSeconds( 3 );

			}
		}
		int numOfTimesAnimated = 0;
		public void OnPointerEnter( PointerEventData eventData )
		{
			// Hovering marks the icon as seen, which stops further zooms until the subtask is
			// fulfilled.
			seen = true;
		}
	}
}
