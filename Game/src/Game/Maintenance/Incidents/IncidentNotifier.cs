using Game.Board;
using Game.Context;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Hud.InGame.PanelControllers;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// Single chokepoint that builds and shows the in-game notification for a human-visible incident
    /// headline. Each incident module only supplies its effect + text inputs; the
    /// NotificationInfoPanelModel wiring (hover, focus, countdown refresh) lives here
    /// alone so it cannot drift between modules.
    /// </summary>
    public static class IncidentNotifier
    {
        private const float ClearedAutoCloseTime = 6f;

        /// <summary>
        /// Persistent notification for an outage the player must still act on. <paramref name="expiresAt"/>
        /// is the module's own outage deadline, so the countdown, computed live from it, counts down
        /// to actual recovery.
        /// <paramref name="highlightNodes"/>, when given, are hover-highlighted; omitted for
        /// incidents with no natural node target (e.g. weather).
        /// <paramref name="positionOnBoard"/>, when given, anchors the notification on the board
        /// instead of the default info-panel slot.
        /// </summary>
        public static InfoPanelModel ShowActive(
            string title,
            string body,
            System.TimeSpan expiresAt,
            Bounds? focus,
            System.Collections.Generic.IReadOnlyCollection<Node> highlightNodes = null,
            InfoPanelModel.PanelLocation panelLocation = InfoPanelModel.PanelLocation.Preferred,
            Vector3? positionOnBoard = null,
            System.Action onClick = null)
        {
            IInfoPanelsController panels = Ctx.Deps?.UI?.InfoPanelsController;
            if (panels == null)
            {
                return null;
            }

            InfoPanelsController.NotificationData data = new InfoPanelsController.NotificationData(
                title,
                body,
                onClickCallback: onClick,
                focusLocation: focus,
                autoCloseTime: -1f)
            {
                DynamicText = () => body,
                DynamicCountdown = () => Countdown(expiresAt)
            };
            if (highlightNodes != null && highlightNodes.Count > 0)
            {
                WireHighlightHover(data, highlightNodes);
            }
            NotificationInfoPanelModel model = new NotificationInfoPanelModel(panelLocation, data);
            if (positionOnBoard.HasValue)
            {
                model.PositionOnBoard = positionOnBoard;
            }

            DisruptionSting.Play(); // the alert sting rides the exact same chokepoint as the notification itself
            panels.ShowInfoPanel(model);
            return model;
        }

        /// <summary>
        /// Hover-highlights the given nodes' boards for their exact OnHoverEnter..OnHoverExit
        /// lifetime. Captures exactly which nodes this hover acquired so OnHoverExit only undoes its
        /// OWN acquisition — never another consumer's selection (see <see cref="CanHoverHighlight"/>/
        /// <see cref="ShouldHoverReset"/>).
        /// </summary>
        private static void WireHighlightHover(
            InfoPanelsController.NotificationData data,
            System.Collections.Generic.IReadOnlyCollection<Node> highlightNodes)
        {
            // The claimed list is shared by both closures, so exit undoes only what the latest
            // enter acquired. Enter clears it first, so a repeated enter without an exit still
            // leaves exactly one set.
            System.Collections.Generic.List<Node> claimed = new System.Collections.Generic.List<Node>();
            data.OnHoverEnter = () =>
            {
                claimed.Clear();
                foreach (Node node in highlightNodes)
                {
                    BoardNode board = node?.BoardNode;
                    if (board == null)
                    {
                        continue;
                    }

                    // Only ever claim a node that's genuinely Normal right now — never one already
                    // in another state for another consumer.
                    if (!CanHoverHighlight(board.State))
                    {
                        continue;
                    }

                    board.HighlightForSelection();
                    claimed.Add(node);
                }
            };
            data.OnHoverExit = () =>
            {
                foreach (Node node in claimed)
                {
                    BoardNode board = node?.BoardNode;
                    if (board == null)
                    {
                        continue;
                    }

                    // A node whose state another consumer changed since the enter is left alone
                    // rather than being deselected.
                    if (!ShouldHoverReset(board.State))
                    {
                        continue;
                    }

                    board.Deselect();
                }
                claimed.Clear();
            };
        }

        /// <summary>
        /// True if this BoardNode's current VisualState is safe for hover-highlight to acquire
        /// (OnHoverEnter side): only <see cref="VisualState.Normal"/>.
        /// </summary>
        public static bool CanHoverHighlight(VisualState state)
        {
            return state == VisualState.Normal;
        }

        /// <summary>
        /// True if this BoardNode's current VisualState is one our own OnHoverEnter acquisition
        /// could have left it in, i.e. safe for OnHoverExit to undo.
        /// </summary>
        public static bool ShouldHoverReset(VisualState state)
        {
            return state == VisualState.HighlightedForSelection;
        }

        /// <summary>
        /// Resolves the previously shown incident headline to its neutral "cleared" text,
        /// preserving a player-chosen hover-expanded size when possible. No-op if the panels
        /// controller is unavailable; shows a fresh one-shot if the headline is no longer visible.
        /// </summary>
        public static void ShowCleared(InfoPanelModel activePanel, string clearedText)
        {
            IInfoPanelsController panels = Ctx.Deps?.UI?.InfoPanelsController;
            if (panels == null)
            {
                return;
            }

            if (activePanel is NotificationInfoPanelModel existing
                && !existing.Destroyed
                && panels.GetInfoPanel<NotificationInfoPanelView>(existing) != null)
            {
                // Restore non-hover state on the same shell. The hover disposition was a player
                // choice; the clear must not rebuild the panel and discard it.
                ApplyClearedInPlace(existing.NotificationData, clearedText);
                return;
            }

            // No visible model to mutate (never shown, or already closed): fall back to the prior
            // dismiss + fresh one-shot so the neutral state still surfaces.
            if (activePanel != null)
            {
                // The stale model is removed before a fresh one-shot is shown, so the active and
                // cleared texts never sit side by side.
                panels.RemoveInfoPanel(activePanel);
            }

            panels.ShowNotificationInfoPanel(
                null,
                clearedText,
                null,
                null,
                ClearedAutoCloseTime);
        }

        /// <summary>
        /// Converts a live <see cref="InfoPanelsController.NotificationData"/> (a model built by
        /// <see cref="ShowActive"/>) from active to cleared without tearing down its view shell, so
        /// a player-chosen hover-expanded size survives the clear. Releases the hover-highlight claim
        /// first so no acquired marker strands, then swaps text to a constant and drops the dynamic
        /// providers.
        /// </summary>
        public static void ApplyClearedInPlace(InfoPanelsController.NotificationData data, string clearedText)
        {
            // The hover claim is released before its handlers are dropped; otherwise highlighted
            // nodes would stay marked with nothing left to reset them.
            data.OnHoverExit?.Invoke();
            data.OnHoverEnter = null;
            data.OnHoverExit = null;
            data.Text = clearedText;
            data.DynamicText = () => clearedText;
            data.DynamicCountdown = null;
            // The active panel was opened with an autoCloseTime of -1; this makes the cleared text
            // dismiss after 6 s like the one-shot fallback.
            data.AutoCloseTime = ClearedAutoCloseTime;
        }

        /// <summary>
        /// One-shot notification with no countdown or clear path to manage. Goes through the same
        /// <see cref="NotificationInfoPanelModel"/> view as <see cref="ShowActive"/>. Nodes passed via
        /// <paramref name="highlightNodes"/> get hover-lifetime highlighting.
        /// </summary>
        public static void ShowOneShot(string title, string body, Bounds? focus, System.Collections.Generic.IReadOnlyCollection<Node> highlightNodes = null)
        {
            IInfoPanelsController panels = Ctx.Deps?.UI?.InfoPanelsController;
            if (panels == null)
            {
                return;
            }

            InfoPanelsController.NotificationData data = new InfoPanelsController.NotificationData(
                title,
                body,
                focusLocation: focus,
                autoCloseTime: ClearedAutoCloseTime);
            if (highlightNodes != null && highlightNodes.Count > 0)
            {
                WireHighlightHover(data, highlightNodes);
            }

            DisruptionSting.Play(); // same chokepoint covers the one-shot variants too
            panels.ShowInfoPanel(
                new NotificationInfoPanelModel(InfoPanelModel.PanelLocation.Preferred, data));
        }

        /// <summary>
        /// Time remaining until <paramref name="expiresAt"/>, computed LIVE at call time (not frozen
        /// at build time), formatted with the shared monospaced timer format and wrapped in the
        /// localized "clears in" wording from <see cref="IncidentStrings"/>.
        /// </summary>
        private static string Countdown(System.TimeSpan expiresAt)
        {
            System.TimeSpan now = Ctx.Deps?.GameControllers?.TimeController?.CurrentTime ?? System.TimeSpan.Zero;
            System.TimeSpan remaining = expiresAt - now;
            if (remaining < System.TimeSpan.Zero)
            {
                remaining = System.TimeSpan.Zero;
            }

            return IncidentStrings.ClearsIn(Utils.StringUtils.TimeMMSSMonospaced(remaining));
        }
    }
}
