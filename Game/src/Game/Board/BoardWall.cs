/*
 * Board view of a wall drawn as a LineRenderer polyline whose positions are local to the first
 * grid point. SetBendingGridPoints moves the object to that scaled point, writes the relative
 * positions, then rebuilds the WallCollider colliders. A single point becomes a fixed horizontal
 * segment instead, with no collider rebuild. Material and color follow build mode through
 * EventManager while the wall is enabled, and Awake applies the current construction mode once.
 * The ghost and animation members of IBoardObject are empty.
 */
using System.Collections.Generic;
using DG.Tweening;
using Game.Building;
using Game.Building.Wall;
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Board
{
    public class BoardWall : Placeables.Items.BoardPlaceable, IBoardObject, Highlightable, IPointerEnterHandler, IPointerExitHandler, IFocusable
    {
        public LineRenderer LineRenderer;

        public Material BuildMaterial;
        public Material NormalMaterial;

        /// <summary>
        /// Multiplied component-wise with the palette color, so these scale its channels, including
        /// alpha.
        /// </summary>
        public Color NormalAlphaModifier;
        public Color BuildAlphaModifier;

        WallCollider wallCollider;
        Vector3 scaledPoint;

        public Vector3 Position => transform.position;
        bool singleWall;

        /// <summary>
        /// Applies the current mode at creation, because the OnEnable subscriptions only catch
        /// later changes.
        /// </summary>
        private void Awake()
        {
            wallCollider = GetComponent<WallCollider>();
            if (Ctx.Deps.ConstructionController.InConstructionMode)
            {
                BuildModeOn();
            }
            else
            {
                BuildModeOff();
            }
        }

        #region Build/Remove mode

        private void OnEnable()
        {
            Ctx.Deps.EventManager.BuildModeOn += BuildModeOn;
            Ctx.Deps.EventManager.BuildModeOff += BuildModeOff;
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.BuildModeOn -= BuildModeOn;
            Ctx.Deps.EventManager.BuildModeOff -= BuildModeOff;
        }

        private void BuildModeOff()
        {
            LineRenderer.sharedMaterial = NormalMaterial;
            LineRenderer.startColor = LineRenderer.endColor = Ctx.Deps.Colors.DefaultColor * NormalAlphaModifier;
        }

        public void BuildModeOn()
        {
            LineRenderer.sharedMaterial = BuildMaterial;
            LineRenderer.startColor = LineRenderer.endColor = Ctx.Deps.Colors.HighlightedColor * BuildAlphaModifier;
        }

        #endregion

        /// <summary>
        /// The list must be non-empty, since index 0 is read first. For points (0,0) and (2,0), the
        /// object sits at the scaled (0,0) and the line holds zero and scaled (2,0) minus scaled
        /// (0,0).
        /// </summary>
        public void SetBendingGridPoints(IList<Vector2> bendingGridPoints)
        {
            var point = GameBoard.ScalePoint(bendingGridPoints[0]);

            // just one point
            if (bendingGridPoints.Count == 1)
            {
                SinglePointLine(point);
                return;
            }

            SetBase(point);

            // make line
            var line = new Vector3[bendingGridPoints.Count];
            for (int i = 0; i < bendingGridPoints.Count; i++)
            {
                // Line rendered to be local
                line[i] = (GameBoard.ScalePoint(bendingGridPoints[i])) - point;
            }

            // positionCount is set before SetPositions so all points are kept.
            LineRenderer.positionCount = line.Length;
            LineRenderer.SetPositions(line);
            // Colliders are rebuilt only after the new positions are in place.
            RebuildColliders();
        }

        void SetBase(Vector3 point)
        {
            this.scaledPoint = point;
            transform.position = scaledPoint;
        }

        Vector3 RelativePoint(Vector2 point)
        {
            return GameBoard.ScalePoint(point) - scaledPoint;
        }

        /// <summary>
        /// A 0.05-unit tolerance absorbs float error from scaling.
        /// </summary>
        static bool PointEqual(Vector3 a, Vector3 b)
        {
            
            return Vector3.Distance(a, b) <= 0.05;
        }

        /// <summary>
        /// The grid point is compared in local space against the first and last line positions. For
        /// a wall through A, B and C, A and C are border points and B is not. A single-point wall
        /// also matches its base point.
        /// </summary>
        public bool IsBorderPoint(Vector2 point)
        {
            var localPoint = RelativePoint(point);

            if (singleWall && PointEqual(localPoint, Vector3.zero))
            {
                return true;
            }

            var first = LineRenderer.GetPosition(0);
            var last = LineRenderer.GetPosition(LineRenderer.positionCount - 1);
            return PointEqual(first, localPoint) || PointEqual(last, localPoint);
        }

        /// <summary>
        /// Draws a 38.4-unit segment centred on the base point and marks the wall as single, which
        /// IsBorderPoint relies on.
        /// </summary>
        void SinglePointLine(Vector3 point)
        {
            SetBase(point);

            LineRenderer.positionCount = 2;

            singleWall = true;
            var line = new Vector3[]
            {
                new Vector3(-19.2f, 0f),
                new Vector3(19.2f, 0f),
            };

            LineRenderer.SetPositions(line);
        }
        
        void RebuildColliders()
        {
            wallCollider.ClearColliders();
            wallCollider.CreateColliders();
        }

        #region Implementation of IPointerEnterHandler

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        #endregion

        #region Implementation of IPointerExitHandler

        public void OnPointerExit(PointerEventData eventData)
        {
        }

        #endregion

        #region Implementation of IBoardObject

        public Bounds GetBounds()
        {
            return LineRenderer.bounds;
        }

        public void Hide()
        {
            LineRenderer.enabled = false;
        }

        public void HighlightForSelection()
        {
            State = VisualState.HighlightedForSelection;
            LineRenderer.startColor = LineRenderer.endColor = Ctx.Deps.Colors.HighlightedColor;
        }

        /// <summary>
        /// Returns to Normal state but keeps the build-mode color with its alpha modifier.
        /// </summary>
        public void Deselect()
        {
            State = VisualState.Normal;
            LineRenderer.startColor = LineRenderer.endColor = Ctx.Deps.Colors.HighlightedColor * BuildAlphaModifier;
        }

        /// <summary>
        /// IsCleared is set first, because Unity destroys the object only later in the frame.
        /// </summary>
        public void Clear()
        {
            IsCleared = true;
            Destroy(gameObject);
        }

        /// <summary>
        /// Backed by Wall, which must be assigned by whoever creates this object.
        /// </summary>
        public IModelObject ModelObject => Wall;
        public bool IsCleared { get; private set; }
        public GameObject GameObject => gameObject;
        public VisualState State { get; set; }

        #endregion

        public Wall Wall { get; set; }

        #region Implementation of IBoardObject

        public void PlayBuildingAnimation()
        {
            // ignore
        }

        public void PlayBulldozingAnimation()
        {
            // ignore
        }

        public void PlayGrabbingAnimation()
        {
            // ignore
        }

        public void ShowAsGhost(Vector2 gridPoint, bool canBuild)
        {
            // ignore
        }

        public void HideGhost(Vector2? gridPoint, bool hasToFadeInstantly)
        {
            // ignore
        }

        public void ResetToPrefabState()
        {
            // ignore
        }

        public void PlayGhostFadeInOutAnimation()
        {
            // ignore
        }

        #endregion
    }
}
