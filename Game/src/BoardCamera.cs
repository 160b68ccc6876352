/*
 * Drives an orthographic Cinemachine board camera from mouse drags, touch pinches, keyboard or
 * stick movement and zoom inputs, and from scripted moves. Input handlers and public calls only
 * set targets (targetPosition, targetZoom, zoomingVelocity, panning flags). Update eases the real
 * lens size and camera position toward those targets, while LateUpdate applies drag panning
 * directly. Each position write passes through AdjustToViewBounds, and each zoom write clamps the
 * size, re-anchors it on the pointer, sets FMOD parameters and picks a LOD level. OnEnable and
 * OnDisable subscribe and unsubscribe the same set of input and settings events.
 */
using System;
using System.Collections;
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using Game;
using Game.Context;
using Game.Controller;
using InputControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;

public class BoardCamera : AbstractController
{
    /// <summary>
    /// Snapshot of the camera's target position and target zoom. It can be restored at once with
    /// Load, or eased back with AnimateState.
    /// </summary>
    [Serializable]
    public class SavedBoardCamera
    {
        private readonly float x;
        private readonly float y;
        private readonly float z;
        private readonly float zoom;

        /// <summary>
        /// Leaves every field at zero; on Load the Zoom setter clamps that zero size up to 100.
        /// </summary>
        public SavedBoardCamera()
        {
        }

        public SavedBoardCamera(BoardCamera boardCamera)
        {
            x = boardCamera.targetPosition.x;
            y = boardCamera.targetPosition.y;
            z = boardCamera.targetPosition.z;
            zoom = boardCamera.targetZoom;
        }

        public void Load(BoardCamera boardCamera)
        {
            // Writes both the target and the live value so that Update has nothing left to ease
            // toward.
            boardCamera.targetPosition = boardCamera.CameraPosition =
                new Vector3(x, y, z);
            // targetZoom receives the raw stored value, while Zoom clamps its own copy.
            boardCamera.targetZoom = boardCamera.Zoom = zoom;
        }

        public void AnimateState(BoardCamera boardCamera)
        {
            // Sets only targets, with the slow easing factor, so Update glides the camera back
            // over several frames.
            boardCamera.moveSlowModifier = true;
            boardCamera.targetZoom = zoom;
            boardCamera.targetPosition = new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// Orthographic size is kept between MaxZoom (100) and MinZoom (5000). A smaller size shows
    /// less of the board.
    /// </summary>
    private const int ZoomStep = 1; // Size of the camera zoom steps
    private const int MaxZoom = 100;
    private const int MinZoom = 5000;

    public float MoveSpeedMinZoom;
    public float MoveSpeedMaxZoom;
    public float MobileMoveSpeedMinZoom;
    public float MobileMoveSpeedMaxZoom;
    public CinemachineVirtualCamera GameCamera;
    public Camera RenderTextureCamera;
    private Vector2 mouseClickPos; // The start point of a click and drag for mouse controls
    private InputAction cameraMovement;
    private bool panning;
    public bool PannedDisabled;
    /// <summary>
    /// Size that Update eases the lens toward. AdjustZoom and ClampZoom keep it within 100..5000.
    /// </summary>
    private float targetZoom;
    private Coroutine zoomCoroutine;
    /// <summary>
    /// Pointer offset from mouseClickPos measured in the last LateUpdate, in world units.
    /// </summary>
    private Vector2 lastPanningDistance;

    private PARAMETER_ID cameraMovingParamID;
    private PARAMETER_ID cameraZoomingParamID;
    private PARAMETER_ID cameraZoomParamID;
    /// <summary>
    /// Zoom input applied every frame by Update through AdjustZoom, until the zoom action is
    /// cancelled or reports zero.
    /// </summary>
    private float zoomingVelocity;
    /// <summary>
    /// While true, the Zoom setter shifts the camera so that the world point under the pointer
    /// stays put.
    /// </summary>
    private bool userInteractionZoom; // Zoom triggered by mouse scroll or keyboard shortcut
    public Bounds ViewBounds { get; set; }
    public bool Panning => panning;
    public bool PannedThisFrame { get; private set; } // True when the user has panned this frame
    public bool PannedThisClick { get; private set; } // True when the user has panned since clicking

    public bool PinchToZoomDetected { get; private set; }

    // Block zooming using the mouse scroll
    public bool MouseZoomingBlocked { get; set; }

    /// <summary>
    /// Live orthographic size of the virtual camera. The getter returns 0 when there is no camera,
    /// but the setter assumes one exists.
    /// </summary>
    private float Zoom
    {
        get
        {
            if (GameCamera != null)
            {
                return GameCamera.m_Lens.OrthographicSize;
            }

            return 0f;
        }

        set
        {
            value = ClampZoom(value);
            Vector3 interactionPosition = Deps.InputController.GetInteractionPositionInWorldPoint();
            // Ratio of new to old size. Example: a change from 200 to 100 gives 0.5.
            float diff = value / GameCamera.m_Lens.OrthographicSize;

            GameCamera.m_Lens.OrthographicSize = value;

            if (userInteractionZoom)
            {
                // Keeps the pointer's world point fixed. Camera (0,0), pointer (100,0), diff 0.5:
                // the new camera is 100 + 0.5·(0−100) = 50, so targetModif is 50. The target moves
                // by the same amount so easing does not undo it.
                Vector3 targetModif = (diff * (CameraPosition - interactionPosition)) + interactionPosition -
                                      CameraPosition;
                CameraPosition += targetModif;
                targetPosition += targetModif;
            }

            RuntimeManager.StudioSystem
                .setParameterByID(cameraZoomParamID, value * 1f / (MinZoom - MaxZoom));

            // The first check wins, so sizes under 1400 are always LOD 0, even when the settings
            // threshold is lower.
            if (value < 1400)
            {
                ChangeLodLevel(0);
            }
            else if (value > lod2ZoomTreshold)
            {
                ChangeLodLevel(2);
            }
            else
            {
                ChangeLodLevel(1);
            }

            Deps.EventManager.TriggerZoomChanged(value);
        }
    }

    public int LodLevel => lodLevel;

    /// <summary>
    /// All writes are clamped to ViewBounds by AdjustToViewBounds. The getter returns zero without
    /// a camera.
    /// </summary>
    private Vector3 CameraPosition
    {
        get
        {
            if (GameCamera != null)
            {
                return GameCamera.transform.position;
            }

            return Vector3.zero;
        }

        set => GameCamera.transform.position = AdjustToViewBounds(value);
    }

    private static readonly int MainTex = Shader.PropertyToID("_BlurTex");

    private int lodLevel;
    /// <summary>
    /// Position that Update eases the camera toward. Its z is derived from the zoom.
    /// </summary>
    private Vector3 targetPosition;

    /// <summary>
    /// Chooses the slower easing factors in Update. Update clears it once the camera reaches
    /// targetPosition.
    /// </summary>
    private bool moveSlowModifier;
    /// <summary>
    /// Set when focus is lost, so that CameraMoveStart swallows the press that brings the window
    /// back.
    /// </summary>
    private bool wasUnfocused;
    private float lod2ZoomTreshold;

    /// <summary>
    /// Looks up the FMOD parameter ids once by name. Afterwards only the ids are used.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        RuntimeManager.StudioSystem.getParameterDescriptionByName("camera_moving", out PARAMETER_DESCRIPTION desc);
        cameraMovingParamID = desc.id;
        RuntimeManager.StudioSystem.getParameterDescriptionByName("camera_zooming", out desc);
        cameraZoomingParamID = desc.id;
        RuntimeManager.StudioSystem.getParameterDescriptionByName("zoom", out desc);
        cameraZoomParamID = desc.id;

        targetPosition = CameraPosition;

        // Starts at the smallest size (100), so the camera eases in from its scene size on the
        // first frames.
        targetZoom = MaxZoom;
        SettingChanged();
    }

    void OnEnable()
    {
        // Control events
        cameraMovement = Deps.InputActions.CameraControls.CameraMove;

        // Primary, secondary and Configure presses can each start or end a drag pan.
        Ctx.Deps.InputActions.GameControls.PrimaryAction.canceled += CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.canceled += CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.Configure.canceled += CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.PrimaryAction.started += CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.started += CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.Configure.started += CameraMoveStart;

        Ctx.Deps.InputActions.CameraControls.CameraZoom.performed += OnCameraZoomPerformed;
        Ctx.Deps.InputActions.CameraControls.CameraZoom.canceled += OnCameraZoomCanceled;
        zoomingVelocity = 0;

        Deps.InputActions.GameControls.SecondaryTouchContact.started += OnPinchToZoomStart;
        Deps.InputActions.GameControls.SecondaryTouchContact.canceled += OnPinchToZoomEnd;

        Ctx.Deps.EventManager.CurrentControlSchemeChanged += OnCurrentControlSchemeChanged;
        Ctx.Deps.EventManager.SettingsChanged += SettingChanged;
    }

    void OnDisable()
    {
        Ctx.Deps.InputActions.GameControls.PrimaryAction.canceled -= CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.canceled -= CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.Configure.canceled -= CameraMoveEnd;
        Ctx.Deps.InputActions.GameControls.PrimaryAction.started -= CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.SecondaryAction.started -= CameraMoveStart;
        Ctx.Deps.InputActions.GameControls.Configure.started -= CameraMoveStart;

        Ctx.Deps.InputActions.CameraControls.CameraZoom.performed -= OnCameraZoomPerformed;
        Ctx.Deps.InputActions.CameraControls.CameraZoom.canceled -= OnCameraZoomCanceled;
        zoomingVelocity = 0;

        Deps.InputActions.GameControls.SecondaryTouchContact.started -= OnPinchToZoomStart;
        Deps.InputActions.GameControls.SecondaryTouchContact.canceled -= OnPinchToZoomEnd;

        Ctx.Deps.EventManager.CurrentControlSchemeChanged -= OnCurrentControlSchemeChanged;
        Ctx.Deps.EventManager.SettingsChanged -= SettingChanged;
    }

    private void SettingChanged()
    {
        lod2ZoomTreshold = PlayerSettings.GetLod2ZoomTreshold();
    }

    /// <summary>
    /// Releases are missed while unfocused, so panning is ended here rather than left stuck on.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            StopPanning();
            wasUnfocused = true;
        }
    }

    private void OnCurrentControlSchemeChanged(string currentcontrolscheme, string previouscontrolscheme)
    {
        StopPanning();
    }

    /// <summary>
    /// Starts a drag pan at the pointer's world point. A press over UI, a press while the menu
    /// disables camera controls, and the first press after refocus are all ignored.
    /// </summary>
    private void CameraMoveStart(InputAction.CallbackContext obj)
    {
        if (Deps.InputController.IsMouseOverUI() ||
            (Deps.MenuController != null && Deps.MenuController.DisableCameraControls))
        {
            return;
        }

        if (wasUnfocused)
        {
            wasUnfocused = false;
            return;
        }

        Vector2 position = Deps.InputController.GetInteractionPositionInWorldPoint();

        // A second button pressed mid-pan keeps the original anchor.
        if (!Panning && !PannedDisabled)
        {
            // Only set the first click
            mouseClickPos = position; // Register the position when the pan starts
            panning = true;
            PannedThisFrame = false; // Reset pan for this frame
            PannedThisClick = false;
        }
    }

    private void CameraMoveEnd(InputAction.CallbackContext obj)
    {
        StopPanning();
    }

    /// <summary>
    /// Continuous keyboard or stick movement. It is skipped while typing, while a UI element is
    /// selected, while the menu blocks the camera, or while the secondary modifier is held.
    /// </summary>
    private void UpdateCameraMovement()
    {
        if (InputController.IsInputBoxFocused())
        {
            return;
        }

        if (Deps.MenuController != null && Deps.MenuController.DisableCameraControls)
        {
            return;
        }

        if (EventSystem.current.currentSelectedGameObject != null)
        {
            return;
        }

        if (Deps.InputController.SecondaryModifKeyPressed())
        {
            return;
        }

        Vector2 delta = cameraMovement.ReadValue<Vector2>();

        // Dead zone: input with magnitude under about 0.22 (squared 0.05) is ignored.
        if (delta.sqrMagnitude > 0.05f)
        {
            AdjustPosition(delta);
        }
    }

    private void OnCameraZoomPerformed(InputAction.CallbackContext callbackContext)
    {
        if (Deps.MenuController != null && Deps.MenuController.DisableCameraControls)
        {
            return;
        }

        float zoomValue = callbackContext.ReadValue<float>();

        // Zero is handled before the UI check, so releasing the scroll or key stops zooming even
        // over UI.
        if (zoomValue == 0)
        {
            zoomingVelocity = 0;
        }

        // Axis-layout controls are ignored over UI or while MouseZoomingBlocked is set. Other zoom
        // controls are not.
        if (callbackContext.control.layout == "Axis" && (Ctx.Deps.InputController.IsMouseOverUI() || MouseZoomingBlocked))
        {
            return;
        }

        zoomingVelocity = zoomValue;
        userInteractionZoom = true;
    }

    private void OnCameraZoomCanceled(InputAction.CallbackContext obj)
    {
        zoomingVelocity = 0;
    }

    /// <summary>
    /// Tolerance is 0.2 size units scaled by multiplier.
    /// </summary>
    public bool IsVeryCloseToTargetZoom(float multiplier = 1)
    {
        return Math.Abs(Zoom - targetZoom) <= 0.2 * multiplier;
    }

    void Update()
    {
        UpdateCameraMovement();
        // Runs every frame, so a held zoom input keeps changing targetZoom by zoomingVelocity per
        // frame.
        AdjustZoom(zoomingVelocity);

        // A gap of 0.1–0.2 snaps straight to the target, a larger gap is lerped, and a gap of 0.1
        // or less does nothing.
        if (Math.Abs(Zoom - targetZoom) > 0.1)
        {
            if (!IsVeryCloseToTargetZoom())
            {
                // Frame-based easing that covers 5% or 10% of the remaining gap each frame.
                Zoom = Mathf.Lerp(Zoom, targetZoom, moveSlowModifier ? 0.05f : 0.1f);
                RuntimeManager.StudioSystem.setParameterByID(cameraZoomingParamID, 1f);
            }
            else
            {
                Zoom = targetZoom;
                // Pointer anchoring ends once the zoom settles.
                userInteractionZoom = false;
                RuntimeManager.StudioSystem.setParameterByID(cameraZoomingParamID, 0f);
            }

            // The expression reduces to −Zoom/2. Example: a size of 1000 gives z = −500.
            targetPosition = new Vector3(targetPosition.x, targetPosition.y,
                -(Zoom - MaxZoom + MaxZoom) / 2);
        }
        else
        {
            RuntimeManager.StudioSystem.setParameterByID(cameraZoomingParamID, 0f);
        }

        if (Vector3.Distance(targetPosition, CameraPosition) > 0.05)
        {
            if (moveSlowModifier)
            {
                CameraPosition = Vector3.Lerp(CameraPosition, targetPosition, 0.1f);
            }
            else
            {
                // The lerp factor is 0.2 while dragging and 0.9 otherwise, which is nearly
                // instant.
                CameraPosition = Vector3.Lerp(CameraPosition, targetPosition, panning ? 0.2f : 0.9f);
            }
        }
        else
        {
            moveSlowModifier = false;
        }
    }

    // When we start performing a pinch to zoom gesture, we set the start point of the click
    public void SetPinchToZoomStartInteractionPosition(Vector2 currentMiddlePointPosition)
    {
        mouseClickPos = currentMiddlePointPosition;
    }

    // Sets the correct interaction position for moving the board once the user is done performing the pinch to zoom gesture
    public void SetCurrentInteractionPositionAfterPinchToZoomEnd(Vector2 currentInteractionPosition)
    {
        mouseClickPos = currentInteractionPosition;
    }
    /// <summary>
    /// Applies drag panning after input and Update. The grabbed world point stays under the pointer
    /// because the camera shifts by exactly the pointer offset.
    /// </summary>
    private void LateUpdate()
    {
        if (!panning)
        {
            PannedThisFrame = false;
        }

        if (panning)
        {
            // During a pinch the anchor is compared with the pinch interaction point instead of
            // the single pointer. Casting to Vector2 drops z.
            Vector2 current =
                PinchToZoomDetected
                    ? (Vector2)Deps.InputController.GetPinchToZoomInteractionPositionInWorldPoint()
                    : (Vector2)Deps.InputController.GetInteractionPositionInWorldPoint();
            lastPanningDistance = current - mouseClickPos;
            // A drag counts as a pan only after the pointer strays more than 30 world units. After
            // that it stays a pan until StopPanning, so small jitter does not move the camera.
            PannedThisFrame = PannedThisFrame || lastPanningDistance.magnitude > 30;

            if (PannedThisFrame)
            {
                PannedThisClick = true;
                
                // The target is written together with the position so that Update does not ease
                // the camera back.
                targetPosition = CameraPosition -= new Vector3(lastPanningDistance.x, lastPanningDistance.y, 0);
                RuntimeManager.StudioSystem.setParameterByID(cameraMovingParamID, 1f);
            }
        }
    }

    /// <summary>
    /// Does nothing when no pan is active, so repeated release and focus events are harmless.
    /// </summary>
    public void StopPanning()
    {
        if (!panning)
        {
            return;
        }

        RuntimeManager.StudioSystem.setParameterByID(cameraMovingParamID, 0f);

        panning = false;
        PannedThisClick = false;
        PannedThisFrame = false;
    }

    /// <summary>
    /// Centres the camera on bounds, and can also fit the zoom and schedule a move back. A bounds
    /// centre at exactly the origin is treated as no target and ignored.
    /// </summary>
    public void MoveToBound(Bounds bounds, bool instant = false, bool zoom = false, bool slowMove = false,
        float moveBackAfter = -1)
    {
        Vector3 newPosition = bounds.center;

        if (newPosition.Equals(Vector3.zero))
        {
            return;
        }

        // Scripted zooms are not anchored on the pointer.
        userInteractionZoom = false;

        if (instant)
        {
            targetPosition = CameraPosition = new Vector3(bounds.center.x, bounds.center.y, -MaxZoom);
        }
        else
        {
            targetPosition = new Vector3(bounds.center.x, bounds.center.y, -MaxZoom);
            moveSlowModifier = slowMove;
        }

        if (moveBackAfter >= 0.0f)
        {
            // The return point is CameraPosition at call time. After an instant move, that is
            // already the new centre.
            StartCoroutine(DelayedMove(moveBackAfter, CameraPosition, slowMove));
        }

        if (zoom)
        {
            const float scale = 0.75f;
            // Bounds fill 75% of the view. Example: extents (400,150) at aspect 2 give width
            // 400/0.75/2 ≈ 266.7 and height 150/0.75 = 200, so the size is 266.7. The aspect comes
            // from Camera.main.
            float zoomForWidth = bounds.extents.x / scale / Camera.main.aspect;
            float zoomForHeight = bounds.extents.y / scale;
            float newZoom = Mathf.Max(zoomForWidth, zoomForHeight);

            if (instant)
            {
                Zoom = targetZoom = newZoom;
            }
            else
            {
                targetZoom = newZoom;
            }
        }
    }

    /// <summary>
    /// Sets only the target after the delay. Update performs the motion.
    /// </summary>
    private IEnumerator DelayedMove(float delay, Vector3 moveTo, bool slowMove)
    {
        yield return new WaitForSeconds(delay);
        targetPosition = moveTo;
        moveSlowModifier = slowMove;
    }

    /// <summary>
    /// Moves the camera by delta scaled by a zoom-dependent speed, and writes the target too so
    /// Update keeps it there.
    /// </summary>
    public void AdjustPosition(Vector2 delta)
    {
        float max = Mathf.Max(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
        // t = (targetZoom−100)/4900 blends from MoveSpeedMinZoom at size 100 to MoveSpeedMaxZoom
        // at 5000. Speed is also multiplied by the larger axis. A half-tilted stick (0.5,0)
        // therefore moves 0.25·speed·deltaTime.
        float modifier = Mathf.Lerp(MoveSpeedMinZoom, MoveSpeedMaxZoom, (targetZoom - MaxZoom) / (MinZoom - MaxZoom)) *
                         max * Time.deltaTime;

        targetPosition = CameraPosition += (Vector3)delta * modifier;

        // Inform about camera movement
        Ctx.Deps.EventManager.TriggerCameraMovedAction(modifier);
    }

    /// <summary>
    /// Positive delta lowers targetZoom, which means a smaller size and a closer view. Only
    /// positive deltas raise the zoomed event.
    /// </summary>
    public void AdjustZoom(float delta)
    {
        targetZoom -= delta * ZoomStep;

        targetZoom = ClampZoom(targetZoom);

        if (delta > 0)
        {
            Deps.EventManager.TriggerCameraZoomed(delta);
        }
    }

    /// <summary>
    /// Clamps zoom to 100..5000. The constants' names are swapped relative to those bounds.
    /// </summary>
    private float ClampZoom(float zoom)
    {
        zoom = System.Math.Min(MinZoom, zoom);
        zoom = System.Math.Max(MaxZoom, zoom);

        return zoom;
    }

    /// <summary>
    /// Works in screen pixels of the main camera. The view may stray past a ViewBounds edge by at
    /// most a margin, which is the larger of a constant and the camera's pixel size. If it strays
    /// further, the position is pushed back by the excess.
    /// </summary>
    private Vector3 AdjustToViewBounds(Vector3 position)
    {
        Vector3 newPosition = Deps.MainCamera.WorldToScreenPoint(position);
        float overflowMinY = Deps.MainCamera.WorldToScreenPoint(ViewBounds.min).y - Math.Max(200,
            Deps.MainCamera
                .pixelHeight);
        // This margin uses MaxZoom (100) as its minimum pixel count.
        float overflowMaxY = Deps.MainCamera.WorldToScreenPoint(ViewBounds.max).y + Math.Max(MaxZoom,
            Deps.MainCamera
                .pixelHeight);
        float overflowMinX = Deps.MainCamera.WorldToScreenPoint(ViewBounds.min).x - Math.Max(500,
            Deps.MainCamera.pixelWidth);
        float overflowMaxX = Deps.MainCamera.WorldToScreenPoint(ViewBounds.max).x + Math.Max(300,
            Deps.MainCamera.pixelWidth);
        bool overflowX = overflowMinX > 0;
        bool overflowXAlt = overflowMaxX < Screen.width;

        // Only one side per axis is corrected, and the min side is checked first.
        if (overflowX)
        {
            newPosition.x += overflowMinX;
            // The drag anchor is shifted by the same screen offset. Otherwise LateUpdate would
            // keep pulling the camera back past the edge.
            if (panning)
            {
                Vector3 moveToPosition = Deps.MainCamera.WorldToScreenPoint(mouseClickPos);
                moveToPosition.x += overflowMinX;
                mouseClickPos.x = Deps.MainCamera.ScreenToWorldPoint(moveToPosition).x;
            }
        }
        else if (overflowXAlt)
        {
            newPosition.x += overflowMaxX - Screen.width;
            if (panning)
            {
                Vector3 moveToPosition = Deps.MainCamera.WorldToScreenPoint(mouseClickPos);
                moveToPosition.x += overflowMaxX - Screen.width;
                mouseClickPos.x = Deps.MainCamera.ScreenToWorldPoint(moveToPosition).x;
            }
        }

        // Vertical
        bool overflowY = overflowMinY > 0;
        bool overflowYAlt = overflowMaxY < Screen.height;

        if (overflowY)
        {
            newPosition.y += overflowMinY;
            if (panning)
            {
                Vector3 moveToPosition = Deps.MainCamera.WorldToScreenPoint(mouseClickPos);
                moveToPosition.y += overflowMinY;
                mouseClickPos.y = Deps.MainCamera.ScreenToWorldPoint(moveToPosition).y;
            }
        }
        else if (overflowYAlt)
        {
            newPosition.y += overflowMaxY - Screen.height;
            if (panning)
            {
                Vector3 moveToPosition = Deps.MainCamera.WorldToScreenPoint(mouseClickPos);
                moveToPosition.y += overflowMaxY - Screen.height;
                mouseClickPos.y = Deps.MainCamera.ScreenToWorldPoint(moveToPosition).y;
            }
        }

        // Screen z from WorldToScreenPoint is kept, so the depth survives the round trip.
        return Deps.MainCamera.ScreenToWorldPoint(newPosition);
    }

    /// <summary>
    /// Raises the LOD event only when the level actually changes.
    /// </summary>
    private void ChangeLodLevel(int newLevel)
    {
        if (lodLevel == newLevel)
        {
            return;
        }

        lodLevel = newLevel;
        Deps.EventManager.TriggerLodChanged(newLevel);
    }


    // pinch to zoom support
    private IEnumerator PinchToZoomDetection()
    {
        float previousDistance =
            Vector2.Distance(Deps.InputActions.UIEvents.CurrentInteractionPosition.ReadValue<Vector2>(),
                Deps.InputActions.GameControls.SecondaryInteractionPosition.ReadValue<Vector2>());

        while (true)
        {
            float currentDistance =
                Vector2.Distance(Deps.InputActions.UIEvents.CurrentInteractionPosition.ReadValue<Vector2>(),
                    Deps.InputActions.GameControls.SecondaryInteractionPosition.ReadValue<Vector2>());
            float delta = currentDistance - previousDistance;
            // Example: fingers moving 50 px apart give delta 5, which lowers targetZoom by 5.
            delta /= 10;

            AdjustZoom(delta);
            previousDistance = currentDistance;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Touch input may be blocked by the menu. In that case no coroutine starts and
    /// PinchToZoomDetected is cleared.
    /// </summary>
    private void OnPinchToZoomStart(InputAction.CallbackContext callbackContext)
    {
        if (Deps.MenuController != null && Deps.MenuController.DisableCameraControls)
        {
            PinchToZoomDetected = false;
            return;
        }

        // Re-anchors any pan on the pinch point so that the second finger does not make the board
        // jump.
        SetPinchToZoomStartInteractionPosition(Deps.InputController.GetPinchToZoomInteractionPositionInWorldPoint());
        PinchToZoomDetected = true;
        zoomCoroutine = StartCoroutine(PinchToZoomDetection());
    }

    private void OnPinchToZoomEnd(InputAction.CallbackContext callbackContext)
    {
        PinchToZoomDetected = false;
        StopCoroutine(zoomCoroutine);
        // Re-anchors on the remaining pointer so that panning continues without a jump.
        SetCurrentInteractionPositionAfterPinchToZoomEnd(Deps.InputController.GetInteractionPositionInWorldPoint());
    }
}
