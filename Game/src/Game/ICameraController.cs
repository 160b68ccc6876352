namespace Game
{
    using Cinemachine;
    using UnityEngine;

    /// <summary>
    /// Class that controls camera events.
    /// </summary>
    public interface ICameraController
    {
        /// <summary>
        /// Gets check if camera has been moved this frame.
        /// </summary>
        bool CameraPannedThisFrame { get; }

        /// <summary>
        /// Gets get the game's BoardCamera.
        /// </summary>
        BoardCamera BoardCamera { get; }

        /// <summary>
        /// Gets gets currently followed train.
        /// </summary>
        Train.Train FollowedTrain { get; }

        /// <summary>
        /// Gets the game camera.
        /// </summary>
        CinemachineVirtualCamera GameCamera { get; }

        /// <summary>
        /// Disables camera panning.
        /// </summary>
        void DisablePanning();

        /// <summary>
        /// Enables camera panning.
        /// </summary>
        void EnablePanning();

        /// <summary>
        /// Returns the camera to its default view.
        /// </summary>
        void ResetCamera();

        /// <summary>
        /// Recomputes the camera bounds and returns the result.
        /// </summary>
        Bounds UpdateBounds();

        /// <summary>
        /// Focus camera to list of board objects.
        /// </summary>
        /// <param name="objs">Objects to focus on.</param>
        /// <param name="instant">Modify camera instantly.</param>
        /// <param name="changeZoom">Modify camera zoom.</param>
        /// <param name="slowMove">Move slowly.</param>
        /// <param name="zoomFactor">Zoom factor.</param>
        void FocusCameraToObjects(System.Collections.Generic.IEnumerable<Railroad.Node> objs, bool instant = false, bool changeZoom = false, bool slowMove = false, float zoomFactor = 1.2f);

        /// <summary>
        /// Focus camera to train.
        /// </summary>
        /// <param name="train">Train to focus on</param>
        /// <param name="instant">Modify camera instantly.</param>
        /// <param name="changeZoom">Change camera zoom.</param>
        /// <param name="slowMove">Move slowly.</param>
        void FocusCameraToTrain(Train.Train train, bool instant = false, bool changeZoom = false, bool slowMove = false);

        /// <summary>
        /// Focus to bounds of objects.
        /// </summary>
        /// <param name="bounds">Bounds.</param>
        /// <param name="instant">Modify camera instantly.</param>
        /// <param name="changeZoom">Modify camera zoom.</param>
        /// <param name="slowMove">Move slowly.</param>
        /// <param name="moveBackAfter">Move back after.</param>
        void FocusToBounds(Bounds bounds, bool instant = false, bool changeZoom = false, bool slowMove = false, float moveBackAfter = -1f);

        /// <summary>
        /// Focus to specified station.
        /// </summary>
        /// <param name="station">Station to focus on.</param>
        /// <param name="changeZoom">Change zoom?</param>
        /// <param name="slowMove">Move slowly.</param>
        /// <param name="moveBackAfter">Move back after.</param>
        void FocusToStation(Railroad.Station station, bool changeZoom = false, bool slowMove = false, float moveBackAfter = -1f);

        /// <summary>
        /// Set the raycast system back to the grid raycast.
        /// </summary>
        void SetRaycastForGrid();

        /// <summary>
        /// Set the raycast system back to the placeable raycast.
        /// </summary>
        void SetRaycastForPlaceable();

        /// <summary>
        /// Sets the camera temporarily to a specific RaycastMask.
        /// </summary>
        /// <example>
        /// When pressing "Cancel" on an infobanner, the camera
        /// has to listen to the grid layer. To keep doing that,
        /// the camera's raycast mustn't be changed by the close action.
        /// It is possible to set and reset the camera's mask
        /// temporarily for these special cases.
        /// </example>
        /// <param name="layerMask">Mask to use.</param>
        void SetTemporaryRaycast(LayerMask layerMask);

        /// <summary>
        /// Resets the temporary mask.
        /// </summary>
        void ResetTemporaryRaycast();

        /// <summary>
        /// Resets the raycast.
        /// </summary>
        void ResetRaycast();

        /// <summary>
        /// Follow a particular train.
        /// </summary>
        /// <param name="train">Train to follow.</param>
        void FollowTrain(Train.Train train);

        /// <summary>
        /// Stops following train.
        /// </summary>
        void StopFollowing();

        /// <summary>
        /// Set camera raycast.
        /// </summary>
        /// <param name="layerMask">Layer to raycast for.</param>
        void SetRaycast(LayerMask layerMask);

        /// <summary>
        /// Enable the RenderTexture camera with given RenderTexture.
        /// </summary>
        /// <param name="renderTexture">The RenderTexture to render to.</param>
        void EnableRenderTextureCamera(RenderTexture renderTexture);

        /// <summary>
        /// Disable the RenderTexture camera.
        /// </summary>
        void DisableRenderTextureCamera();
    }
}
