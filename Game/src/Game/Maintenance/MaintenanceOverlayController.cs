/*
 * Tints the board element of each active node with a maintenance color while the overlay is on,
 * and keeps a condition info panel open alongside it. ShowOverlay sets the active flag, rebuilds
 * every tint through RefreshOverlay, opens the panel and subscribes to hover and color-preference
 * events; HideOverlay undoes each of these and resets every element recorded in the five active
 * lists. Update pulses malfunctioned nodes and glows the hovered one on unscaled time. Service
 * enter and exit notifications snap a node to the in-progress color and later fade it back with
 * DOTween tweens keyed by node name. DistributeNetworkConditions seeds node conditions from graph
 * distance to sinks, and toggle, show and refresh do nothing in the RushHour scoring model.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Board;
using Game.Configuration;
using Game.Controller;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Level;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Maintenance
{
    using Time = UnityEngine.Time;

    public class MaintenanceOverlayController : AbstractController, IMaintenanceOverlayController
    {
        /// <summary>
        /// Sorting order given to a crossing switch's track-line indicator; RefreshSwitchOverlay
        /// and SetNodeOverlayColor both pass it, so the two paths draw crossings the same way.
        /// </summary>
        private const int SwitchConditionSortingOrder = 112;

        /// <summary>
        /// When this profile is null, RefreshOverlay, Update, both service notifications and
        /// ShowConditionPanel return without doing anything.
        /// </summary>
        [SerializeField] private MaintenanceColorsProfile colors;
        [SerializeField] private MaintenanceBalanceProfile balanceProfile;
        public MaintenanceBalanceProfile BalanceProfile => balanceProfile;
        public MaintenanceColorsProfile ColorsProfile => colors;
        public bool IsOverlayActive { get; private set; }

        /// <summary>
        /// These lists hold every board element whose condition indicator or tint has been switched
        /// on, so refresh and hide can switch each one off again. RefreshOverlay appends after
        /// clearing them, while SetNodeOverlayColor appends only when the element is missing.
        /// </summary>
        private readonly List<BoardTrack> activeTracks = new();
        private readonly List<BoardSwitch> activeSwitches = new();
        private readonly List<BoardSemaphore> activeSemaphores = new();
        private readonly List<BoardAutoBlock> activeAutoBlocks = new();
        private readonly List<BoardTrackAccessory> activeAccessories = new();

        /// <summary>
        /// Running service fade tweens keyed by node name, so a later notification for the same
        /// node can kill its fade before recoloring.
        /// </summary>
        private readonly Dictionary<string, Tweener> activeTransitions = new();
        /// <summary>
        /// Nodes a service vehicle has entered but not yet left; NotifyServiceExited fades only
        /// nodes found here and snaps all others.
        /// </summary>
        private readonly HashSet<Node> servicedNodes = new();
        /// <summary>
        /// Nodes that Update pulses each frame; RefreshOverlay and NotifyServiceExited add to it,
        /// and NotifyServiceEntered removes from it.
        /// </summary>
        private readonly List<Node> malfunctionedNodes = new();

        private const float ServiceFadeDuration = 0.6f;
        private const float PulseSpeed = 6f;
        /// <summary>
        /// Null when nothing eligible is hovered; Update gives this node the glow instead of the
        /// malfunction pulse.
        /// </summary>
        private Node hoveredNode;
        private const float HoverGlowPulseSpeed = 4f;

        /// <summary>
        /// The panel is treated as absent when this is null or its model reports Destroyed.
        /// </summary>
        private MaintenanceConditionModel conditionPanelModel;
        /// <summary>
        /// Stored by ShowOverlay so that OnColorPreferenceChanged can rebuild the panel with the
        /// same ownership.
        /// </summary>
        private InfoPanelModel.PanelOwnership conditionPanelOwnership;

        public void ToggleOverlay()
        {
            // In RushHour mode the call is ignored and the overlay keeps its current state.
            if (IsRushHourMode())
            {
                return;
            }

            if (IsOverlayActive)
            {
                HideOverlay();
            }
            else
            {
                ShowOverlay();
            }
        }

        public void ShowOverlay()
        {
            ShowOverlay(InfoPanelModel.PanelOwnership.User);
        }

        public void ShowOverlay(InfoPanelModel.PanelOwnership panelOwnership)
        {
            if (IsRushHourMode())
            {
                return;
            }

            // Ownership must be stored before ShowConditionPanel builds the model from it, and
            // IsOverlayActive must be true before RefreshOverlay, which otherwise returns at once.
            conditionPanelOwnership = panelOwnership;
            IsOverlayActive = true;
            RefreshOverlay();
            ShowConditionPanel();
            // HideOverlay removes these handlers; the event fires last so listeners see the
            // overlay already drawn.
            Deps.EventManager.InteractableElementHovered += OnElementHovered;
            Deps.EventManager.ColorPreferenceChanged += OnColorPreferenceChanged;
            Deps.EventManager.TriggerMaintenanceOverlayToggled(true);
        }

        public void HideOverlay()
        {
            IsOverlayActive = false;
            Deps.EventManager.InteractableElementHovered -= OnElementHovered;
            Deps.EventManager.ColorPreferenceChanged -= OnColorPreferenceChanged;
            HideConditionPanel();
            // Tweens are killed before the lists are reset, because a running tween's setter calls
            // SetNodeOverlayColor, which would re-tint an element and add it back to a list.
            KillActiveTransitions();
            malfunctionedNodes.Clear();
            servicedNodes.Clear();

            // Clear all overlaid tracks and switches back to default colors
            foreach (BoardTrack boardTrack in activeTracks)
            {
                // A destroyed Unity object compares equal to null here, so elements removed from
                // the board since they were tinted are skipped.
                if (boardTrack != null && boardTrack.BoardTrackLine != null)
                {
                    boardTrack.BoardTrackLine.SetConditionIndicatorActive(false);
                }
            }
            activeTracks.Clear();

            foreach (BoardSwitch boardSwitch in activeSwitches)
            {
                if (boardSwitch != null)
                {
                    boardSwitch.BoardTrackLine?.SetConditionIndicatorActive(false);
                    boardSwitch.SetConditionBackingActive(false);
                }
            }
            activeSwitches.Clear();

            foreach (BoardSemaphore boardSemaphore in activeSemaphores)
            {
                if (boardSemaphore != null)
                {
                    boardSemaphore.SetConditionTintActive(false);
                }
            }
            activeSemaphores.Clear();

            foreach (BoardAutoBlock boardAutoBlock in activeAutoBlocks)
            {
                boardAutoBlock?.SetConditionIndicatorActive(false);
            }
            activeAutoBlocks.Clear();

            foreach (BoardTrackAccessory boardAccessory in activeAccessories)
            {
                if (boardAccessory != null)
                {
                    boardAccessory.SetConditionTintActive(false);
                }
            }
            activeAccessories.Clear();
            // Clearing the hover means a later ShowOverlay starts without a stale glow.
            hoveredNode = null;

            Deps.EventManager.TriggerMaintenanceOverlayToggled(false);
        }

        public void RefreshOverlay()
        {
            if (IsRushHourMode())
            {
                return;
            }

            // Without a color profile there is nothing to paint, so the existing tints stay as
            // they are.
            if (!IsOverlayActive || colors == null)
            {
                return;
            }

            // Every tint is rebuilt from scratch. Because servicedNodes is cleared too, a node
            // whose service vehicle exits after a refresh snaps to its color instead of fading.
            KillActiveTransitions();
            malfunctionedNodes.Clear();
            servicedNodes.Clear();

            // Clear previously applied overlays
            foreach (BoardTrack boardTrack in activeTracks)
            {
                if (boardTrack != null && boardTrack.BoardTrackLine != null)
                {
                    boardTrack.BoardTrackLine.SetConditionIndicatorActive(false);
                }
            }
            activeTracks.Clear();

            foreach (BoardSwitch boardSwitch in activeSwitches)
            {
                if (boardSwitch != null)
                {
                    boardSwitch.BoardTrackLine?.SetConditionIndicatorActive(false);
                    boardSwitch.SetConditionBackingActive(false);
                }
            }
            activeSwitches.Clear();

            foreach (BoardSemaphore boardSemaphore in activeSemaphores)
            {
                if (boardSemaphore != null)
                {
                    boardSemaphore.SetConditionTintActive(false);
                }
            }
            activeSemaphores.Clear();

            foreach (BoardAutoBlock boardAutoBlock in activeAutoBlocks)
            {
                boardAutoBlock?.SetConditionIndicatorActive(false);
            }
            activeAutoBlocks.Clear();

            foreach (BoardTrackAccessory boardAccessory in activeAccessories)
            {
                if (boardAccessory != null)
                {
                    boardAccessory.SetConditionTintActive(false);
                }
            }
            activeAccessories.Clear();

            // Apply color overlays to all nodes with condition, grouped by entity type
            foreach (Node node in Deps.NodeRepository.GetNodes())
            {
                // Inactive nodes get no tint and are never pulsed.
                if (!IsOwned(node))
                {
                    continue;
                }

                // Track, Switch, Semaphore and AutoBlock nodes are tinted whatever their
                // HasCondition value is; a TrackAccessory is tinted only when HasCondition is
                // true.
                if (node is Track track)
                {
                    RefreshTrackOverlay(track, node);
                }
                else if (node is Switch switchNode)
                {
                    RefreshSwitchOverlay(switchNode, node);
                }
                else if (node is Semaphore semaphore)
                {
                    RefreshSemaphoreOverlay(semaphore, node);
                }
                else if (node is AutoBlock autoBlock)
                {
                    RefreshAutoBlockOverlay(autoBlock, node);
                }
                else if (node is TrackAccessory accessory && accessory.HasCondition)
                {
                    RefreshTrackAccessoryOverlay(accessory, node);
                }
                else
                {
                    // Node types that received no overlay also skip the malfunction check below.
                    continue;
                }

                // Track nodes that are already malfunctioned so they can be pulsed
                if (node.MaintenanceStatus == MaintenanceStatus.Malfunctioned)
                {
                    // The node is listed even when its board element was missing;
                    // SetNodeOverlayColor then returns without effect for it.
                    malfunctionedNodes.Add(node);
                }
            }
        }

        private void Update()
        {
            // Unscaled time keeps the glow and pulse moving while the game's time scale is zero.
            if (!IsOverlayActive || colors == null)
            {
                return;
            }

            // --- Hover glow: lerp between Unknown and White ---
            if (hoveredNode != null)
            {
                // The sine's range of -1..1 is shifted and halved to 0..1; at a speed of 4 one
                // full glow cycle takes about 2π/4 ≈ 1.57 s.
                float glowT = (Mathf.Sin(Time.unscaledTime * HoverGlowPulseSpeed) + 1f) * 0.5f;
                // A fixed light grey, not a color read from the colors profile.
                Color unknownColor = new Color(0.85f, 0.85f, 0.85f, 1f);
                Color glowColor = Color.Lerp(unknownColor, Color.white, glowT);
                SetNodeOverlayColor(hoveredNode, glowColor);
            }

            // --- Malfunction pulse: skip nodes that are currently hovered ---
            if (malfunctionedNodes.Count == 0)
            {
                return;
            }

            // At a speed of 6 one pulse cycle takes about 2π/6 ≈ 1.05 s, faster than the hover
            // glow.
            float t = (Mathf.Sin(Time.unscaledTime * PulseSpeed) + 1f) * 0.5f;
            // The light end sits 85% of the way to white, and its alpha is then restored so only
            // the brightness pulses, not the opacity. For example, opaque red (1,0,0) gives a
            // light end of (1,0.85,0.85).
            Color pulseLighterColor = Color.Lerp(colors.Malfunctioned, Color.white, 0.85f);
            pulseLighterColor.a = colors.Malfunctioned.a;
            Color pulseColor = Color.Lerp(colors.Malfunctioned, pulseLighterColor, t);
            foreach (Node malfunctionedNode in malfunctionedNodes)
            {
                // Status is checked again every frame because a node can stop being malfunctioned
                // without any notification; the hovered node is skipped so its glow wins.
                if (malfunctionedNode != null
                    && malfunctionedNode.MaintenanceStatus == MaintenanceStatus.Malfunctioned
                    && malfunctionedNode != hoveredNode)
                {
                    SetNodeOverlayColor(malfunctionedNode, pulseColor);
                }
            }
        }

        private void OnElementHovered(IInteractable interactable)
        {
            if (!IsOverlayActive)
            {
                return;
            }

            // Only an active node that carries a condition counts as a hover target; hovering an
            // AutoBlockTrack resolves to its AutoBlock, and anything else clears the hover.
            Node newHovered = null;
            if (interactable is BoardNode boardNode && boardNode.Node is { HasCondition: true } boardNodeNode && IsOwned(boardNodeNode))
            {
                newHovered = boardNodeNode;
            }
            else if (interactable is AutoBlockTrack autoBlockTrack
                && autoBlockTrack.BoardAutoBlock?.AutoBlock is { HasCondition: true } autoBlock
                && IsOwned(autoBlock))
            {
                newHovered = autoBlock;
            }

            // This also returns when both values are null, so moving between ineligible elements
            // does no work.
            if (newHovered == hoveredNode)
            {
                return;
            }

            Node previous = hoveredNode;
            hoveredNode = newHovered;

            // Restore the previously hovered node — Update() will handle the glow for the new one
            if (previous != null)
            {
                // The old node gets its plain overlay color back; if it is still malfunctioned,
                // the next Update overwrites that color with the pulse.
                SetNodeOverlayColor(previous, GetOverlayColor(previous));
            }
        }

        private void OnColorPreferenceChanged()
        {
            if (!IsOverlayActive)
            {
                return;
            }

            // Refreshing recomputes every tint from the new colors, and the panel is rebuilt so
            // its contents use the new colors too.
            RefreshOverlay();
            HideConditionPanel();
            ShowConditionPanel();
        }

        private void RefreshTrackOverlay(Track track, Node node)
        {
            // A track without a board element or track line gets no tint and is not listed.
            if (track.BoardNode is not BoardTrack boardTrack || boardTrack.BoardTrackLine == null)
            {
                return;
            }

            Color color = GetOverlayColor(node);
            boardTrack.BoardTrackLine.SetConditionColor(color);
            boardTrack.BoardTrackLine.SetConditionIndicatorActive(true);
            activeTracks.Add(boardTrack);
        }

        private void RefreshSwitchOverlay(Switch sw, Node node)
        {
            BoardSwitch boardSwitch = sw.BoardNode as BoardSwitch;
            if (boardSwitch == null)
            {
                return;
            }

            Color color = GetOverlayColor(node);
            boardSwitch.SetConditionBackingActive(true);
            // The switch backing always gets an opaque copy of the color, while a crossing's track
            // line keeps the color's own alpha.
            Color opaqueTint = color;
            opaqueTint.a = 1f;
            boardSwitch.SetConditionBackingColor(opaqueTint);
            if (sw.Crossing && boardSwitch.BoardTrackLine != null)
            {
                boardSwitch.BoardTrackLine.SetConditionColor(color);
                boardSwitch.BoardTrackLine.SetConditionIndicatorActive(true, SwitchConditionSortingOrder);
            }
            activeSwitches.Add(boardSwitch);
        }

        private void RefreshSemaphoreOverlay(Semaphore semaphore, Node node)
        {
            BoardSemaphore boardSemaphore = semaphore.BoardNode as BoardSemaphore;
            if (boardSemaphore == null)
            {
                return;
            }

            Color color = GetOverlayColor(node);
            boardSemaphore.SetConditionTintColor(color);
            boardSemaphore.SetConditionTintActive(true);
            // This path calls Refresh on the semaphore after tinting it; SetNodeOverlayColor does
            // not.
            boardSemaphore.Refresh();
            activeSemaphores.Add(boardSemaphore);
        }

        private void RefreshTrackAccessoryOverlay(TrackAccessory accessory, Node node)
        {
            BoardTrackAccessory boardAccessory = accessory.BoardNode as BoardTrackAccessory;
            if (boardAccessory == null)
            {
                return;
            }

            Color color = GetOverlayColor(node);
            boardAccessory.SetConditionTintColor(color);
            boardAccessory.SetConditionTintActive(true);
            activeAccessories.Add(boardAccessory);
        }

        private void RefreshAutoBlockOverlay(AutoBlock autoBlock, Node node)
        {
            BoardAutoBlock boardAutoBlock = autoBlock.BoardNode as BoardAutoBlock;
            if (boardAutoBlock == null)
            {
                return;
            }

            Color color = GetOverlayColor(node);
            boardAutoBlock.SetConditionColor(color);
            boardAutoBlock.SetConditionIndicatorActive(true);
            activeAutoBlocks.Add(boardAutoBlock);
        }

        private Color GetOverlayColor(Node node)
        {
            // A connection under an active speed-restriction incident is shown
            // with the SpeedRestricted color, overriding its condition color.
            if (node is Connection connection)
            {
                // With no disruption system the factor defaults to 1, so the condition color is
                // used; any factor below 1, such as 0.5, selects SpeedRestricted.
                float factor = Deps.DisruptionSystem?.GetIncidentSpeedFactor(connection) ?? 1f;
                if (factor < 1f)
                {
                    return colors.SpeedRestricted;
                }
            }

            // Otherwise the profile chooses a color from the node's maintenance status and
            // condition value.
            return colors.GetNodeColor(node.MaintenanceStatus, node.Condition);
        }

        /// <summary>
        /// Returns true only if the node exists and is currently active.
        /// </summary>
        private static bool IsOwned(Node node)
        {
            return node != null && node.Active;
        }

        // ── Condition info panel ─────────────────────────────────────────────

        private void ShowConditionPanel()
        {
            if (colors == null)
            {
                return;
            }

            // At most one live panel exists; a model that was destroyed elsewhere is replaced by a
            // new one.
            if (conditionPanelModel != null && !conditionPanelModel.Destroyed)
            {
                return;
            }

            conditionPanelModel = new MaintenanceConditionModel(colors, balanceProfile, conditionPanelOwnership);
            Deps.UI.InfoPanelsController.ShowInfoPanel(conditionPanelModel);
        }

        private void HideConditionPanel()
        {
            if (conditionPanelModel == null)
            {
                return;
            }

            // The reference is dropped whether or not the panel was already destroyed, so the next
            // ShowConditionPanel always builds a new model.
            if (!conditionPanelModel.Destroyed)
            {
                conditionPanelModel.RemovePanel();
            }

            conditionPanelModel = null;
        }

        // ── Service lifecycle animations ────────────────────────────────────

        /// <summary>
        /// Called when a service vehicle enters the node's segment.
        /// Immediately snaps to the ServiceInProgress color, kills any
        /// in-flight malfunction pulse, then removes the node from the
        /// pulse list.
        /// </summary>
        public void NotifyServiceEntered(Node node)
        {
            if (!IsOverlayActive || colors == null)
            {
                return;
            }

            // Killing the fade first stops an earlier exit tween from painting over the
            // in-progress color.
            KillTransition(node.Name);
            malfunctionedNodes.Remove(node);
            // Being a set, it ignores repeated entries for a node that is already being serviced.
            servicedNodes.Add(node);
            SetNodeOverlayColor(node, colors.ServiceInProgress);
        }

        /// <summary>
        /// Called when a service vehicle exits the node's segment.
        /// Tweens from the ServiceInProgress color to the current
        /// condition color. If the node is still Malfunctioned
        /// after service, it is re-added to the pulse list.
        /// </summary>
        public void NotifyServiceExited(Node node)
        {
            if (!IsOverlayActive || colors == null)
            {
                return;
            }

            // Any fade left over from an earlier exit is stopped before the new target color is
            // applied.
            KillTransition(node.Name);

            Color targetColor = GetOverlayColor(node);
            // Remove returns true only if an entry was recorded since the last refresh or hide, so
            // only those nodes get the 0.6 s OutSine fade.
            if (servicedNodes.Remove(node))
            {
                AnimateNodeColor(node, colors.ServiceInProgress, targetColor);
            }
            else
            {
                SetNodeOverlayColor(node, targetColor);
            }

            // The Contains check keeps the node from being listed twice when it was never removed
            // by a service entry.
            if (node.MaintenanceStatus == MaintenanceStatus.Malfunctioned
                && !malfunctionedNodes.Contains(node))
            {
                malfunctionedNodes.Add(node);
            }
        }

        // ── Overlay color ────────────────────────────────────────────────────

        /// <summary>
        /// Sets the maintenance overlay color on the board element belonging
        /// to the given node. Handles Track, Switch, Semaphore, AutoBlock and
        /// TrackAccessory.
        /// </summary>
        private void SetNodeOverlayColor(Node node, Color color)
        {
            // This runs every frame for pulsing and glowing nodes, so each branch adds its element
            // to the list only when missing. Unlike RefreshOverlay, it tints a TrackAccessory
            // whether or not HasCondition is set.
            if (node is Track track)
            {
                if (track.BoardNode is not BoardTrack boardTrack || boardTrack.BoardTrackLine == null)
                {
                    return;
                }

                boardTrack.BoardTrackLine.SetConditionColor(color);
                boardTrack.BoardTrackLine.SetConditionIndicatorActive(true);
                if (!activeTracks.Contains(boardTrack))
                {
                    activeTracks.Add(boardTrack);
                }
            }
            else if (node is Switch sw)
            {
                BoardSwitch boardSwitch = sw.BoardNode as BoardSwitch;
                if (boardSwitch == null)
                {
                    return;
                }

                boardSwitch.SetConditionBackingActive(true);
                Color opaqueTint = color;
                opaqueTint.a = 1f;
                boardSwitch.SetConditionBackingColor(opaqueTint);
                if (sw.Crossing && boardSwitch.BoardTrackLine != null)
                {
                    boardSwitch.BoardTrackLine.SetConditionColor(color);
                    boardSwitch.BoardTrackLine.SetConditionIndicatorActive(true, SwitchConditionSortingOrder);
                }
                if (!activeSwitches.Contains(boardSwitch))
                {
                    activeSwitches.Add(boardSwitch);
                }
            }
            else if (node is Semaphore semaphore)
            {
                BoardSemaphore boardSemaphore = semaphore.BoardNode as BoardSemaphore;
                if (boardSemaphore == null)
                {
                    return;
                }

                boardSemaphore.SetConditionTintColor(color);
                boardSemaphore.SetConditionTintActive(true);
                if (!activeSemaphores.Contains(boardSemaphore))
                {
                    activeSemaphores.Add(boardSemaphore);
                }
            }
            else if (node is AutoBlock autoBlock)
            {
                BoardAutoBlock boardAutoBlock = autoBlock.BoardNode as BoardAutoBlock;
                if (boardAutoBlock == null)
                {
                    return;
                }

                boardAutoBlock.SetConditionColor(color);
                boardAutoBlock.SetConditionIndicatorActive(true);
                if (!activeAutoBlocks.Contains(boardAutoBlock))
                {
                    activeAutoBlocks.Add(boardAutoBlock);
                }
            }
            else if (node is TrackAccessory accessory)
            {
                BoardTrackAccessory boardAccessory = accessory.BoardNode as BoardTrackAccessory;
                if (boardAccessory == null)
                {
                    return;
                }

                boardAccessory.SetConditionTintColor(color);
                boardAccessory.SetConditionTintActive(true);
                if (!activeAccessories.Contains(boardAccessory))
                {
                    activeAccessories.Add(boardAccessory);
                }
            }
        }

        // ── Tween helpers ────────────────────────────────────────────────────

        private void AnimateNodeColor(Node node, Color from, Color to)
        {
            Color currentColor = from;
            // The captured local holds the tween's current value for its getter; each setter call
            // stores the value and repaints the node, so the fade goes through SetNodeOverlayColor
            // like every other color change.
            Tweener tweener = DOTween.To(
                () => currentColor,
                value =>
                {
                    currentColor = value;
                    SetNodeOverlayColor(node, value);
                },
                to,
                ServiceFadeDuration)
                .SetEase(Ease.OutSine)
                .SetUpdate(true)
                .OnComplete(() => activeTransitions.Remove(node.Name))
                .Play();
            // The entry is keyed by name; OnComplete removes it once the fade ends.
            // SetUpdate(true) makes the fade ignore the time scale, as Update does.
            activeTransitions[node.Name] = tweener;
        }

        private void KillTransition(string nodeName)
        {
            if (activeTransitions.TryGetValue(nodeName, out Tweener existing))
            {
                // Killing without completing leaves the color where the fade stopped; the caller
                // then sets the color it wants.
                existing.Kill(false);
                activeTransitions.Remove(nodeName);
            }
        }

        private void KillActiveTransitions()
        {
            foreach (Tweener tweener in activeTransitions.Values)
            {
                tweener.Kill(false);
            }
            activeTransitions.Clear();
        }

        /// <summary>
        /// The maintenance overlay is unavailable in RushHour mode.
        /// </summary>
        private bool IsRushHourMode()
        {
            // A missing level controller or level gives null, which is not RushHour, so the
            // overlay stays available.
            return Deps.LevelController?.CurrentLevel?.LevelDefinition.ScoringModel == ScoringModel.RushHour;
        }

        /// <summary>
        /// Distributes initial condition values across the entire network using
        /// graph distance from sinks: nodes closer to sinks start with higher
        /// (healthier) conditions, while nodes far away start lower.
        /// A small random noise is added so the overlay is not perfectly uniform.
        /// </summary>
        public void DistributeNetworkConditions()
        {
            IReadOnlyList<Node> allNodes = Deps.NodeRepository.GetNodes();

            // Multi-source BFS from every sink, traversing the node graph
            // bidirectionally (Point ↔ Connection).
            Queue<Node> bfsQueue = new Queue<Node>();
            // The map holds hop distances and also serves as the visited set for the breadth-first
            // search.
            Dictionary<Node, int> distances = new Dictionary<Node, int>();

            foreach (Node n in allNodes)
            {
                // Every SinkEntry, and the Sink it refers to when present, starts at distance 0,
                // so all sinks spread outward together.
                if (n is SinkEntry sink)
                {
                    distances[sink] = 0;
                    bfsQueue.Enqueue(sink);
                    if (sink.Sink != null && !distances.ContainsKey(sink.Sink))
                    {
                        distances[sink.Sink] = 0;
                        bfsQueue.Enqueue(sink.Sink);
                    }
                }
            }

            // Edge case: no sinks found – nothing to do.
            if (bfsQueue.Count == 0)
            {
                return;
            }

            while (bfsQueue.Count > 0)
            {
                Node current = bfsQueue.Dequeue();
                // Distances are fixed when a node is enqueued, so each node is queued at most once
                // and keeps its shortest hop count from any sink.
                int currentDistance = distances[current];

                // Explore graph neighbors.
                IEnumerable<Node> neighbors = GetGraphNeighbors(current);
                foreach (Node neighbor in neighbors)
                {
                    if (!distances.ContainsKey(neighbor))
                    {
                        distances[neighbor] = currentDistance + 1;
                        bfsQueue.Enqueue(neighbor);
                    }
                }
            }

            // Find the maximum distance for normalization.
            int maxDistance = 1;
            foreach (var kvp in distances)
            {
                // The maximum starts at 1, so the division below never divides by zero, and only
                // nodes that carry a condition can raise it.
                if (kvp.Key.HasCondition && kvp.Value > maxDistance)
                {
                    maxDistance = kvp.Value;
                }
            }

            // Assign conditions.
            foreach (Node node in allNodes)
            {
                if (!node.HasCondition)
                {
                    continue;
                }

                float d;
                if (distances.TryGetValue(node, out int bfsDist))
                {
                    d = (float)bfsDist / maxDistance;
                }
                else
                {
                    // Nodes the search never reached are treated as being as far away as possible.
                    d = 1f;
                }

                // Higher condition near sinks, lower far away.
                float condition = 1f - d * 0.85f;

                // Small noise so not perfectly uniform.
                condition += Random.Range(-0.15f, 0.1f);

                // Worked example: with a maximum distance of 10, a node 4 hops away gets d = 0.4
                // and a base of 1 - 0.34 = 0.66, and noise moves it to roughly 0.51..0.76. A
                // sink-side node can reach 1.1 and is clamped to 1, while the farthest node can
                // drop to 0 and is raised to 0.05.
                node.Condition = Mathf.Clamp(condition, 0.05f, 1f);
            }

            // Refreshing only while the overlay is shown lets the tints pick up the new conditions
            // at once.
            if (IsOverlayActive)
            {
                RefreshOverlay();
            }
        }

        /// <summary>Returns the neighbors of a node in the underlying graph.</summary>
        private static IEnumerable<Node> GetGraphNeighbors(Node node)
        {
            // A Point connects to its Connections.
            if (node is Point point)
            {
                // Points and Connections link only to each other, so the search alternates between
                // the two kinds.
                return point.Connections.Cast<Node>();
            }

            // A Connection connects to its end Points.
            if (node is Connection track)
            {
                // Null end points are left out, so an open-ended connection has fewer than two
                // neighbors; any other node type gets none and ends the search there.
                List<Node> res = new List<Node>(2);
                if (track.EndPoints[0] != null) res.Add(track.EndPoints[0]);
                if (track.EndPoints[1] != null) res.Add(track.EndPoints[1]);
                return res;
            }

            return System.Linq.Enumerable.Empty<Node>();
        }
    }
}
