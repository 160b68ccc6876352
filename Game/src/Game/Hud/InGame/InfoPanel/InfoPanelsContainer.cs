/*
 * Manages the panels of one anchor (Left, Right or Board). Panels are created from prefabs chosen
 * by exact runtime type. For side containers, infoPanelsList is kept in the same order as the
 * children under panelsLocation. During a drag, the caller raises the container's sorting order
 * and fades in a drop-zone image. Panels are detached from the list, then reparented and placed by
 * screen Y through GetReorderIndex. Ownership filtering, removal, an overflow check and scroll
 * forwarding act on the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Controller;
using Game.Hud.InGame.InfoPanel.Variants;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.InGame.InfoPanel
{
	public class InfoPanelsContainer : AbstractUiView
	{
		#region Fields
		/// <summary>
		/// A Board anchor turns off elevation, mask toggling, reordering on drop, overflow and
		/// scrolling.
		/// </summary>
		[SerializeField] private InfoPanelModel.PanelLocation panelsAnchor;
		[SerializeField] private List<InfoPanelView> infoPanelPrefabs;
		[SerializeField] private RectTransform panelsLocation;
		[SerializeField] private VerticalLayoutGroup contentLayoutGroup;
		[SerializeField] private Image dropZoneImage;
		[SerializeField] private Canvas containerCanvas;
		[SerializeField] private RectMask2D rectMask2D;
		[SerializeField, Tooltip("Only assigned on Left and Right containers")]
		private RectTransform scrollRect;
		[SerializeField] private ScrollRect scroll;

		private readonly List<InfoPanelView> infoPanelsList = new List<InfoPanelView>();
		/// <summary>
		/// Starts true so that the first ClearDropLocationHighlight actually fades out and hides
		/// the image. A HighlightDropLocation made before any clear does nothing.
		/// </summary>
		private bool dropZoneHighlighted = true;

		private const float HighlightTransparancy = 0.2f;
		private const int boardSortingOrder = 250;
		private const int sideSortingOrder = 3;
		/// <summary>
		/// An elevated side container (4) draws above a normal side container (3).
		/// </summary>
		private const int sideElevatedSortingOrder = 4;
		#endregion

		#region API

		protected override void Awake()
		{
			base.Awake();
			CancelContainerElevation();
		}

		public void ClearPanels()
		{
			infoPanelsList.Clear();
			ObjectUtils.DestroyChildren(panelsLocation);
			ClearDropLocationHighlight();
			// Completing the fade right away runs its OnComplete, so the image is deactivated now
			// rather than after 0.3 seconds.
			dropZoneImage.DOComplete();
		}

		public void AddInfoPanel(Type infoPanelViewType, InfoPanelModel model)
		{
			// Matching is by exact type, so a subclass instance does not match a base-class
			// request. The first matching prefab wins.
			InfoPanelView prefab = infoPanelPrefabs.FirstOrDefault(prefab => prefab.GetType() == infoPanelViewType);

			// aha! We haven't set the prefab yet!
			if (prefab == null)
			{
				Debug.LogError($"Prefab for {infoPanelViewType.Name} not found");
				return;
			}
			InfoPanelView infoPanelViewInstantiated = Instantiate(prefab, panelsLocation);
			infoPanelsList.Add(infoPanelViewInstantiated);
			infoPanelViewInstantiated.Init(model);

			if (model is TasksInfoPanelModel)
			{
				// Tasks panels are forced to index 0, the top of the container.
				ChangePanelOrder(infoPanelViewInstantiated, 0);
			}
		}

		public void AddSpawnedInfoPanel(InfoPanelView view, InfoPanelModel model, InfoPanelModel.PanelLocation newLocation)
		{
			// World position is kept only for Board, so a dropped panel stays where it was. Side
			// panels take layout-local coordinates instead.
			view.transform.SetParent(panelsLocation, newLocation == InfoPanelModel.PanelLocation.Board);
			view.transform.SetAsFirstSibling();
			infoPanelsList.Add(view);
			view.Init(model);
		}
		
		
		public List<InfoPanelView> GetInfoPanelsView()
		{
			// Returns the live list, not a copy.
			return infoPanelsList;
		}

		public void RemoveInfoPanel(InfoPanelView panelToRemove)
		{
			infoPanelsList.Remove(panelToRemove);
			Destroy(panelToRemove.gameObject);
		}

		public void ElevateContainer()
		{
			if (panelsAnchor == InfoPanelModel.PanelLocation.Board) return;

			containerCanvas.sortingOrder = sideElevatedSortingOrder;
			// Disabling the mask stops children from being clipped to the container while it is
			// elevated.
			rectMask2D.enabled = false;
		}

		public void CancelContainerElevation()
		{
			if (panelsAnchor == InfoPanelModel.PanelLocation.Board)
			{
				containerCanvas.sortingOrder = boardSortingOrder;
			}
			else
			{
				containerCanvas.sortingOrder = sideSortingOrder;
				rectMask2D.enabled = true;
			}
		}

		public void HighlightDropLocation()
		{
			if (dropZoneHighlighted) return;

			// Finishing a running fade-out first means its deactivating callback cannot hide the
			// image after it is shown again here.
			dropZoneImage.DOComplete();
			dropZoneImage.gameObject.SetActive(true);
			dropZoneImage.DOFade(HighlightTransparancy, .3f).SetEase(Ease.InOutSine).Play();
			dropZoneHighlighted = true;
		}

		public void ClearDropLocationHighlight()
		{
			if (!dropZoneHighlighted) return;

			dropZoneImage.DOComplete();
			// The image is deactivated only once it has faded to fully transparent.
			dropZoneImage.DOFade(0, .3f).SetEase(Ease.InOutSine).OnComplete(() =>
			{
				dropZoneImage.gameObject.SetActive(false);
			}).Play();
			dropZoneHighlighted = false;
		}

		public void MoveInfoPanelOutOfContainer(InfoPanelView panelToRemove)
		{
			// Only the bookkeeping changes. The panel stays parented here until
			// MoveInfoPanelToContainer or another caller reparents it.
			infoPanelsList.Remove(panelToRemove);
		}

		public void MoveInfoPanelToContainer(InfoPanelView panelToAdd, float screenPositionY)
		{
			panelToAdd.RectTransform.SetParent(panelsLocation); // reparenting to container
			panelToAdd.RectTransform.localScale = Vector3.one;  // neutralize potentially messed up scale from elevate layer
			panelToAdd.RectTransform.position = new Vector3(panelToAdd.RectTransform.position.x, panelToAdd.RectTransform.position.y, 0);

			panelToAdd.OnPanelMoved(panelsAnchor);
			if (panelsAnchor == InfoPanelModel.PanelLocation.Board)
			{
				// Treats the panel's current position as a screen point and projects it onto the
				// panel's plane through the main camera.
				RectTransformUtility.ScreenPointToWorldPointInRectangle(panelToAdd.RectTransform, panelToAdd.RectTransform.position, Deps.MainCamera, out Vector3 newPos);
				panelToAdd.RectTransform.position = newPos;

				infoPanelsList.Add(panelToAdd);
			}
			else
			{
				ChangePanelOrder(panelToAdd, screenPositionY);
			}
		}

		public void ChangePanelOrder(InfoPanelView panelToMove, float screenPositionY)
		{
			var newPanelOrder = GetReorderIndex(panelToMove, screenPositionY);
			ChangePanelOrder(panelToMove, newPanelOrder);
		}
		/// <summary>
		/// The sibling index is set first, then the list entry is removed and reinserted at the
		/// same index so both orders match. For example, with [A,B,C] and moving A to 2, removal
		/// gives [B,C]; since 2 &gt;= Count, A is appended, giving [B,C,A].
		/// </summary>
		private void ChangePanelOrder(InfoPanelView panelToMove, int indexToPlaceAt)
		{
			panelToMove.RectTransform.SetSiblingIndex(indexToPlaceAt);

			if (infoPanelsList.Contains(panelToMove))
			{
				MoveInfoPanelOutOfContainer(panelToMove);
			}

			if (indexToPlaceAt >= infoPanelsList.Count)
			{
				infoPanelsList.Add(panelToMove);
				return;
			}
			infoPanelsList.Insert(indexToPlaceAt, panelToMove);
		}

		private int GetReorderIndex(InfoPanelView panelToMove, float screenPositionY)
		{
			var indexToPlaceAt = panelToMove.RectTransform.GetSiblingIndex();

			// With one panel or none, the current sibling index is returned unchanged.
			if (infoPanelsList.Count <= 1) return indexToPlaceAt;

			var foundIndex = -1;
			var highestPosition = float.MinValue;
			var lowestPosition = float.MaxValue;

			for (var i = 0; i < infoPanelsList.Count; i++)
			{
				RectTransform rectTransform = infoPanelsList[i].RectTransform;

				Vector2 size = Vector2.Scale(rectTransform.rect.size, rectTransform.lossyScale);
				Rect rect = new Rect((Vector2)rectTransform.position - (size * 0.5f), size);

				// The band from maxY up to minY is taken as the panel's extent. Example: minY 500
				// and scaled height 100 give maxY 400; with spacing 10, Y 450 or 505 returns this
				// panel's index, and Y 395 returns its index + 1.
				var minY = rectTransform.position.y;
				var maxY = minY - rect.size.y;

				if (minY > highestPosition)
				{
					highestPosition = minY;
				}
				if (maxY < lowestPosition)
				{
					lowestPosition = maxY;
				}

				if (screenPositionY < minY && screenPositionY > maxY)
				{
					foundIndex = rectTransform.GetSiblingIndex();
					break;
				}
				if (screenPositionY > minY
					&& screenPositionY < minY + contentLayoutGroup.spacing)
				{
					foundIndex = rectTransform.GetSiblingIndex();
					break;
				}
				if (screenPositionY < minY
					&& screenPositionY > maxY - contentLayoutGroup.spacing)
				{
					foundIndex = rectTransform.GetSiblingIndex() + 1;
					break;
				}
			}

			// didnt find a close panel
			if (foundIndex == -1)
			{
				if(screenPositionY > highestPosition)
				{
					foundIndex = 0;
				}
				else if(screenPositionY < lowestPosition)
				{
					foundIndex = infoPanelsList.Contains(panelToMove) ? infoPanelsList.Count - 1 : infoPanelsList.Count;
				}
				else
				{
					throw new NotImplementedException("Could not determine new panel order");
				}
			}

			indexToPlaceAt = foundIndex;
			return indexToPlaceAt;
		}

		public void FilterPanelsByOwnership(InfoPanelModel.PanelOwnership? requiredOwnership)
		{
			// A null ownership shows every panel.
			foreach (var infpPanelView in infoPanelsList)
			{
				infpPanelView.OwnershipFilterChanged(requiredOwnership);
			}
		}

		public void RemoveInfoPanelByOwnership(InfoPanelModel.PanelOwnership panelOwnership)
		{
			// The matches are copied first, because RemoveInfoPanel removes entries from the list
			// being searched.
			var panelsToRemove = infoPanelsList.Where(view => view.Ownership == panelOwnership).ToList();
			foreach (var panelToRemove in panelsToRemove)
			{
				RemoveInfoPanel(panelToRemove);
			}
		}

		public bool IsContainerOverflowing()
		{
			if (panelsAnchor == InfoPanelModel.PanelLocation.Board)
			{
				return false;
			}

			// Side containers overflow when the content is taller than the viewport's sizeDelta
			// height.
			return panelsLocation.sizeDelta.y > scrollRect.sizeDelta.y;
		}

		public void Scroll(PointerEventData data)
		{
			if (panelsAnchor == InfoPanelModel.PanelLocation.Board) return;

			scroll.OnScroll(data);
		}
		#endregion
	}
}
