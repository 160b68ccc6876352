/*
 * Board-side view of a tunnel portal node. It positions and rotates the portal sprite, shows the
 * tunnel's portal connector on hover and in build mode, and widens its collider in build mode. It
 * also routes clicks to buying, the detail panel, the train bottom bar or tunnel configuration.
 * Once placed, the rotation comes from the portal's grid direction. While shown as a ghost, it
 * comes from the non-tunnel connection of the track end under the cursor. Both paths end in the
 * private UpdateDirection, which calls Refresh. SetColliderSize relies on the collider size that
 * Awake stores.
 */
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace Game.Board
{
    public class BoardTunnelPortal : BoardPoint
    {
        /// <summary>
        /// Casts the base Node, so an InvalidCastException follows if this point is bound to a node
        /// of another type.
        /// </summary>
        public TunnelPortal TunnelPortal => (TunnelPortal) Node;

        protected override bool CanBeSelectedForDetail => true;
        protected override bool CanBeSelected => false;

        public TitlePanel Tag;

        BoxCollider2D tunnelCollider;
        Vector2 initialTunnelColliderSize;
        bool isBuildModeOn;

        Sequence activeAnimation;

        protected override void Awake()
        {
            base.Awake();

            // save initial positions
            if ( BoardObjectAnimator.ObjectToAnimate != null )
                BoardObjectAnimator.GhostLocalPosition = BoardObjectAnimator.ObjectToAnimate.transform.localPosition;

            tunnelCollider = GetComponent<BoxCollider2D>();
            // Kept so that leaving build mode can restore the original width after SetColliderSize
            // widened it.
            initialTunnelColliderSize = tunnelCollider.size;
            
            // isBuildModeOn still has its default false here, so this applies the normal size and
            // zero offset.
            SetColliderSize(isBuildModeOn);
        }
        public void InitBoardTunnelPortal(Vector2 point)
        {
            // ignore the bias, for tunnels the bias is 0
            this.transform.position = GameBoard.ScalePoint(point);
        }

        public override void OnPlaced()
        {
            base.OnPlaced();
            UpdateDirection();
        }

        public void UpdateDirection()
        {
            // The opposite of the portal's grid direction is used. If the portal or its direction
            // is missing, the null azimuth becomes a fixed 90-degree rotation.
            var orientation = TunnelPortal?.GridDirection?.Opposite().GetAzimuth();
            UpdateDirection(orientation);
        }

        public override void ShowAsGhost(Vector2 currentGridPosition, bool buildingPossible)
        {
            // SingleOrDefault below throws if more than one track end lies on the grid point. Zero
            // track ends gives a null orientation.
            base.ShowAsGhost(currentGridPosition, buildingPossible);

            // set ghost orientation according to the azimuth of the attached track end
            var trackEnd = Ctx.Deps.GameBoard.GetObjects<BoardTrack>(currentGridPosition)
                                  .SelectMany(boardTrack => boardTrack.Track.EndPoints)
                                  .OfType<TrackEnd>()
                                  .Where(trackEnd => trackEnd.GridPoint == currentGridPosition)
                                  .SingleOrDefault();

            // This throws if the track end has more than one connection that is not a Tunnel.
            var nonTunnelConnection = trackEnd?.Connections.SingleOrDefault(connection => !(connection is Tunnel));
            var orientation = nonTunnelConnection?.AzimuthFrom(trackEnd);
            UpdateDirection(orientation);
        }

        private void UpdateDirection(float? azimuth)
        {
            // rotate so it's always outside of the tunnel
            var requiredRotation = azimuth.HasValue ? 270 - azimuth.GetValueOrDefault() : 90;
            // Azimuth 0 gives 270 degrees and azimuth 90 gives 180 degrees. A missing azimuth
            // gives 90.
            SpriteRenderer.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, requiredRotation));

            Refresh();
        }

        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // The tag is notified before the tunnel check, so its hover state follows the portal
            // even when no tunnel is attached.
            Tag.OnPointerEnter();
            base.OnPointerEnter(eventData);

            if (TunnelPortal.Tunnel == null)
                return;

            // show attached portal(s) of the tunnel
            if (!InBuildMode) TunnelPortal.Tunnel.BoardTunnel.PortalsConnectorVisible = true;
        }

        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            Tag.OnPointerExit();
            base.OnPointerExit(eventData);

            if (TunnelPortal.Tunnel == null)
                return;

            // hide attached portal(s) and tracks of the tunnel
            if (!InBuildMode) TunnelPortal.Tunnel.BoardTunnel.PortalsConnectorVisible = false;
            var _ = TunnelPortal.Tunnel.BoardTunnel.State;
        }

        public override void Refresh()
        {
            base.Refresh();

            // Hidden turns the renderer off and Ghost keeps the base color. Normal, or a
            // track-speed change, copies the tunnel's current color so every portal matches its
            // tunnel. Any other state uses this portal's own CurrentColor.
            if (State == VisualState.Hidden)
            {
                SpriteRenderer.enabled = false;
                return;

            } else if (State == VisualState.Ghost)
            {
                return;
            }

            if (changingTrackSpeed || State == VisualState.Normal)
            {
                if(ObjectUtils.NotNull(TunnelPortal?.Tunnel?.BoardTunnel))
                {
                    // Restore the color of others - to get rid of the highlight in remove mode
                    SpriteRenderer.color = TunnelPortal.Tunnel.BoardTunnel.CurrentColor;
                }
                return;
            }

            SpriteRenderer.color = CurrentColor;
        }

        public override Bounds GetBounds()
        {
            return SpriteRenderer.bounds;
        }


        /// <summary>
        /// Has no direct callers in code. It opens the bottom bar for the first train in the
        /// tunnel. It does nothing without a tunnel, in build mode, or when the tunnel holds no
        /// trains.
        /// </summary>
        [UsedImplicitly]
        public void TagClicked()
        {
            if (TunnelPortal.Tunnel == null)
                return;

            if (isBuildModeOn)
                return;

            if (TunnelPortal.Tunnel.Trains.Count > 0)
            {
                var train = TunnelPortal.Tunnel.Trains.First();
                Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(train));
            }
        }

        public override void BuildModeOn()
        {
            // The flag is set before the base call, and TagClicked reads it to ignore tag clicks
            // in build mode.
            isBuildModeOn = true;
            base.BuildModeOn();

            if (TunnelPortal?.Tunnel?.BoardTunnel != null)
            {
                TunnelPortal.Tunnel.BoardTunnel.PortalsConnectorVisible = true;
                SetColliderSize(isBuildModeOn);
            }

            // Disabled so the tag's collider does not take pointer input in build mode. It is
            // enabled again in BuildModeOff.
            Tag.BoxCollider.enabled = false;
        }

        public override void BuildModeOff()
        {
            isBuildModeOn = false;
            base.BuildModeOff();

            if (TunnelPortal?.Tunnel?.BoardTunnel != null)
            {
                TunnelPortal.Tunnel.BoardTunnel.PortalsConnectorVisible = false;
                SetColliderSize(isBuildModeOn);
            }

            Tag.BoxCollider.enabled = true;
        }

        /// <summary>
        /// The parameter shadows the field. Build mode sets the width to 50 and keeps the stored
        /// height and current offset. Leaving build mode resets the offset to zero and restores
        /// both stored dimensions.
        /// </summary>
        void SetColliderSize(bool isBuildModeOn)
        {
            if (isBuildModeOn)
            {
                tunnelCollider.size = new Vector2(50f, initialTunnelColliderSize.y);
                return;
            }

            tunnelCollider.offset = Vector2.zero;
            tunnelCollider.size = new Vector2(initialTunnelColliderSize.x, initialTunnelColliderSize.y);
        }
        /// <summary>
        /// Returns true if the base consumed the action. Otherwise the routing selection is
        /// cleared. In Buying mode the single Tunnel connection is bought; Single throws unless
        /// there is exactly one. In that case NodeClicked is still raised and false is returned.
        /// With the secondary modifier held, the detail panel opens and the method returns true
        /// without raising NodeClicked.
        /// </summary>
        public override bool OnPrimaryAction()
        {
            if (base.OnPrimaryAction())
            {
                return true;
            }
            Ctx.Deps.RoutingController.ClearSelection();

            if (Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                // try buy tunnel
                Ctx.Deps.GameControllers.BuyController.BuyNode(TunnelPortal.Connections.OfType<Tunnel>().Single(), true);
            } else if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
            {
                // show detial
                Ctx.Deps.DetailPanelController.ShowDetailPanel(TunnelPortal.Tunnel);
                return true;
            }

            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, TunnelPortal);

            return false;
        }

        /// <summary>
        /// Returns true if the base handled the action or an allocated path through this portal was
        /// cleared.
        /// </summary>
        public override bool OnSecondaryAction()
        {
            if (base.OnSecondaryAction())
            {
                return true;
            }
            if (TunnelPortal.TryClearAllocatedPath())
            {
                return true;
            }
            return false;
        }

        public override bool OnConfigureAction()
        {
            // Always reports the action as handled.
            Ctx.Deps.FocusViewController.ShowView(new FocusViews.TunnelConfigurationFocusView(), TunnelPortal.Tunnel);
            return true;
        }
    }
}
