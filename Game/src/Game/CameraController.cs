/*
 * Drives the board camera: keeps its view bounds matched to the board and frames nodes, trains,
 * stations or given bounds. It can also keep the camera on a followed train each frame, and it
 * switches the event mask of a 2D physics raycaster. Following ends on StopFollowing, on any frame
 * the player pans, or when a camera-moved event reports a positive distance. SetRaycast sets a
 * lasting mask, while SetTemporaryRaycast swaps one in and remembers the replaced mask for
 * ResetTemporaryRaycast.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using Game.Board;
using Game.Train;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;
using Utils.Extensions;

namespace Game
{
    public class CameraController : Controller.AbstractController, ICameraController
    {
        public BoardCamera BoardCamera => boardCamera;
        public CinemachineVirtualCamera GameCamera => gameCamera;
        public bool CameraPannedThisFrame => BoardCamera != null && BoardCamera.PannedThisFrame;
        /// <summary>
        /// Train that Update keeps the camera on; null means nothing is followed.
        /// </summary>
        public Train.Train FollowedTrain { get; private set; }

        [SerializeField]
        private BoardCamera boardCamera;

        [SerializeField]
        private CinemachineVirtualCamera gameCamera;

        [SerializeField]
        private Physics2DRaycaster physicsRaycaster;

        /// <summary>
        /// Bit mask from LayerMask.GetMask, not a layer index; it converts to a LayerMask when
        /// passed to SetRaycast.
        /// </summary>
        private int placeableLayer;
        /// <summary>
        /// Mask that ResetTemporaryRaycast restores; SetRaycast overwrites it and
        /// SetTemporaryRaycast fills it with the mask being replaced.
        /// </summary>
        private LayerMask permanentLayerMask;

        protected override void Awake()
        {
            base.Awake();
            placeableLayer = LayerMask.GetMask("Placeable");
        }

        private void OnEnable()
        {
            Deps.EventManager.CameraMovedAction += OnCameraMoved;
            Deps.EventManager.BoardObjectBuilt += OnBoardObjectBuilt;
        }

        private void OnDisable()
        {
            Deps.EventManager.CameraMovedAction -= OnCameraMoved;
            Deps.EventManager.BoardObjectBuilt -= OnBoardObjectBuilt;
        }

        private void OnBoardObjectBuilt()
        {
            UpdateBounds();
        }

        private void OnCameraMoved(float distance)
        {
            // A zero distance leaves following on; any positive movement ends it, so Update stops
            // moving the camera to the train.
            if (distance > 0)
            {
                FollowedTrain = null;
            }
        }

        /// <summary>
        /// Panning is checked before the follow step, so on a frame where the player drags the
        /// camera is never also moved to the train.
        /// </summary>
        void Update()
        {
        
            if (CameraPannedThisFrame) //if player is panning, don't follow the train!
                FollowedTrain = null;

            // Needs a followed train that is on the board and has a board representation;
            // otherwise the camera is left alone this frame.
            if (FollowedTrain is {OnBoard: true} && FollowedTrain.BoardTrain != null)
            {
                BoardCamera.MoveToBound(FollowedTrain.BoardTrain.GetBounds());
            }
        
        }

        /// <summary>
        /// Besides blocking new pans, StopPanning ends a drag that is already under way.
        /// </summary>
        public void DisablePanning()
        {
            BoardCamera.PannedDisabled = true;
            BoardCamera.StopPanning();
        }

        public void EnablePanning()
        {
            BoardCamera.PannedDisabled = false;
        }

        public void ResetCamera()
        {
            var bounds = UpdateBounds();

            // Bounds are still refreshed when there is no main camera; only the camera move is
            // skipped.
            if (Deps.MainCamera == null) return;

            BoardCamera.MoveToBound(bounds, true, true);
        }

        /// <summary>
        /// Returns the board's bounding box, or a grid-sized box when the board has none or its
        /// extents are zero, and stores it as the camera's view bounds.
        /// </summary>
        public Bounds UpdateBounds()
        {
            var bounds = Deps.GameBoard.BoundingBox;

            if (bounds == null || bounds.Value.extents.Equals(Vector3.zero)) //fallback to grid
            {
                // Example: a 40 by 20 grid at the origin gives halfSize (20, 10, 0), so the box is
                // centred at (20, 10, 0) with size (40, 20, 0).
                var halfSize = new Vector3(Deps.GameGrid.Size.x, Deps.GameGrid.Size.y) / 2;

                bounds = new Bounds(Deps.GameGrid.transform.position + halfSize, halfSize * 2);
            }

            BoardCamera.ViewBounds = bounds.Value;

            return bounds.Value;
        }

        /// <summary>
        /// Frames the union of the bounds of all nodes that have a board node; others are skipped,
        /// and if none are left the camera does not move.
        /// </summary>
        public void FocusCameraToObjects(System.Collections.Generic.IEnumerable<Node> objs, bool instant = false, bool changeZoom = false, bool slowMove = false, float zoomFactor = 1.2f)
        {
            var bounds = default(Bounds);
            bool init = false;

            foreach (Node node in objs)
            {
                if (node.BoardNode == null) continue;
            
                // The first bounds seed the union; encapsulating into the default box would also
                // pull in the world origin.
                if (!init)
                {
                    bounds = node.BoardNode.GetBounds();
                    init = true;
                    continue;
                }

                bounds.Encapsulate(node.BoardNode.GetBounds());
            }

            if (init)
            {
                // Enlarges the box around its centre: with zoomFactor 1.2, extents (5, 3) become
                // (6, 3.6), leaving a margin around the nodes.
                bounds.extents *= zoomFactor;
                BoardCamera.MoveToBound(bounds, instant, changeZoom, slowMove);
            }
        }

        public void FocusCameraToTrain(Train.Train train, bool instant = false, bool changeZoom = false, bool slowMove = false)
        {
            if (train.BoardTrain == null) return;

            var bounds = train.BoardTrain.GetBounds();
            FocusToBounds(bounds, instant, changeZoom, slowMove);
        }

        public void FocusToBounds(Bounds bounds, bool instant = false, bool changeZoom = false, bool slowMove = false, float moveBackAfter = -1)
        {
            BoardCamera.MoveToBound(bounds, instant, changeZoom, slowMove, -1);
        }

        public void FocusToStation(Station station, bool changeZoom = false, bool slowMove = false, float moveBackAfter = -1)
        {
            if (station?.StationSign == null) return;

            BoardCamera.MoveToBound(station.StationSign.GetBounds(), false, changeZoom, slowMove, moveBackAfter);
        }

        /// <summary>
        /// Layer mask 0 selects no layers, so the 2D physics raycaster reports no colliders.
        /// </summary>
        public void SetRaycastForGrid()
        {
            SetRaycast(0);
        }

        public void SetRaycast(LayerMask layerMask)
        {
            if (physicsRaycaster == null) return;

            if (layerMask == physicsRaycaster.eventMask) return; //already set

            physicsRaycaster.eventMask = layerMask;
            permanentLayerMask = layerMask;
        }

        public void EnableRenderTextureCamera(RenderTexture renderTexture)
        {
            BoardCamera.RenderTextureCamera.gameObject.SetActive(true);
            BoardCamera.RenderTextureCamera.targetTexture = renderTexture;
        }

        public void DisableRenderTextureCamera()
        {
            BoardCamera.RenderTextureCamera.gameObject.SetActive(false);
            BoardCamera.RenderTextureCamera.targetTexture = null;
        }

        public void SetRaycastForPlaceable()
        {
            SetRaycast(placeableLayer);
        }

        /// <summary>
        /// A second call before ResetTemporaryRaycast records the first temporary mask as the one
        /// to restore.
        /// </summary>
        public void SetTemporaryRaycast(LayerMask layerMask)
        {
            if (physicsRaycaster == null) return;

            if (layerMask == physicsRaycaster.eventMask) return; //already set

            permanentLayerMask = physicsRaycaster.eventMask;
            physicsRaycaster.eventMask = layerMask;
        }

        public void ResetTemporaryRaycast()
        {
            SetRaycast(permanentLayerMask);
        }

        public void ResetRaycast()
        {
            // ~0 sets every bit, so all layers are raycast.
            SetRaycast(~0);
        }

        public void FollowTrain(Train.Train train)
        {
            FollowedTrain = train;
        }

        public void StopFollowing()
        {
            FollowedTrain = null;
        }
    }
}
