using System;
using Game.Context;
using Game.Board;
using Game.Hud;
using Game.Maintenance.Routes;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.FocusViews.Placeables.Configuration
{
    public class MaintenanceDepotRoutesConfigurationView : MovableBoardPlaceable
    {
        [SerializeField]
        private RectTransform rowContainer;

        [SerializeField]
        private ServiceRouteRowView rowTemplate;

        [SerializeField]
        private GameObject emptyHint;

        [SerializeField]
        private DottedLineRenderer dottedLineRenderer;

        private MaintenanceDepotRoutesConfigurationPlaceable routesPlaceable;

        // Two-point connector polyline (depot end fixed, panel end follows this view).
        // Null = no connector, because there is no depot.
        private Vector3[] connectorPoints;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            routesPlaceable = (MaintenanceDepotRoutesConfigurationPlaceable)placeable;
            // Every live row clones the template; keep the template itself hidden.
            if (rowTemplate != null)
            {
                // The template sits inside the prefab, so it must stay inactive or it shows as an
                // extra, unbound row.
                rowTemplate.gameObject.SetActive(false);
            }

            var depot = routesPlaceable?.Depot;
            // The depot end is captured once here; if the depot moves later, the connector keeps
            // its old start point.
            connectorPoints = depot != null
                ? new[] { depot.Position, transform.position }
                : null;

            Rebuild();
        }

        /// <summary>
        /// Keeps the connector's panel end on this view's current position.
        /// </summary>
        private void LateUpdate()
        {
            if (dottedLineRenderer == null)
            {
                return;
            }

            var visible = connectorPoints != null;
            // Visibility is set every frame, so the connector hides as soon as connectorPoints is
            // null.
            dottedLineRenderer.SetVisibility(visible);
            if (!visible)
            {
                return;
            }

            // Only the panel end is rewritten; the array is reused so no allocation happens per
            // frame.
            connectorPoints[1] = transform.position;
            dottedLineRenderer.UpdatePositions(connectorPoints);
        }

        /// <summary>
        /// Wired to the create-new button in the prefab.
        /// </summary>
        public void OnCreateClicked()
        {
            routesPlaceable?.OnCreate?.Invoke();
        }

        public override void Refresh()
        {
            Rebuild();
        }

        private void Rebuild()
        {
            // Refresh can arrive before SetPlaceable, and then there is nothing to build.
            if (routesPlaceable == null)
            {
                return;
            }

            // Clear previously instantiated rows.
            if (rowContainer != null)
            {
                // Counts down because Destroy is deferred to the end of the frame; iterating
                // downward keeps the indices valid either way.
                for (var i = rowContainer.childCount - 1; i >= 0; i--)
                {
                    // The template is not under rowContainer, otherwise this loop would destroy it
                    // too.
                    Destroy(rowContainer.GetChild(i).gameObject);
                }
            }

            var depot = routesPlaceable.Depot;
            var routes = depot?.Routes;
            var count = routes?.Count ?? 0;

            if (emptyHint != null)
            {
                // The empty hint shows for no routes and also when the depot or its route list is
                // null.
                emptyHint.SetActive(count == 0);
            }

            // If the template or container is missing, only the hint is updated and no rows are
            // built.
            if (routes == null || rowTemplate == null || rowContainer == null)
            {
                return;
            }

            // Checked once for every row's button state; each row's status line checks it again
            // live.
            var canDispatch = Ctx.Deps.ServiceRouteController.HasDispatchableLoco(depot);
            // Shared fallback label for routes with a null or empty name.
            var unnamedFallback = new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
                    "node_auto_signal_route")
                .GetLocalizedString();

            for (var i = 0; i < count; i++)
            {
                var route = routes[i];
                var uuid = route.Uuid;
                // The label is a snapshot; a rename after this point shows only after the next
                // Rebuild.
                var name = string.IsNullOrEmpty(route.Name) ? unnamedFallback : route.Name;
                var steps = route.Steps.Count;
                var schedule = route.Schedule;
                // A route with no schedule shows a zero period and offset, which the row treats as
                // manual.
                var period = schedule?.Period ?? TimeSpan.Zero;
                var firstOffset = schedule?.FirstOffset ?? TimeSpan.Zero;
                var autoEnabled = route.Enabled;

                // Captured for the row's status callbacks: the status line repaints on its own clock,
                // so its callbacks read the live route instead of a snapshot taken at build time.
                var capturedRoute = route;

                var row = Instantiate(rowTemplate, rowContainer);
                row.gameObject.SetActive(true);
                row.Bind(
                    name,
                    steps,
                    canDispatch,
                    autoEnabled,
                    period,
                    firstOffset,
                    () => depot.Runs.Exists(run => run.SourceRouteUuid == uuid),
                    () => capturedRoute.ActiveBlock,
                    () => Ctx.Deps.ServiceRouteController.HasDispatchableLoco(depot),
                    () => routesPlaceable.OnDispatch?.Invoke(uuid),
                    () => routesPlaceable.OnEdit?.Invoke(uuid),
                    () => routesPlaceable.OnDelete?.Invoke(uuid),
                    enabled => routesPlaceable.OnToggleAuto?.Invoke(uuid, enabled),
                    dir => routesPlaceable.OnStepPeriod?.Invoke(uuid, dir),
                    dir => routesPlaceable.OnStepFirstAt?.Invoke(uuid, dir));
            }
        }
    }

    /// <summary>
    /// One route row: name, step count and a dispatch button. An optional second line holds an
    /// auto-dispatch toggle and period / first-run steppers feeding <see cref="ServiceRoute.Enabled"/> /
    /// <see cref="ServiceRoute.Schedule"/>; unwired parts are skipped. A status line repaints once per
    /// second: Running · Blocked with the reason from <see cref="ServiceRoute.ActiveBlock"/> (or the
    /// no-locomotive line when auto-dispatch is armed but no locomotive is available) · Next run ·
    /// Manual.
    /// </summary>
    public class ServiceRouteRowView : MonoBehaviour
    {
        [Header("Route line")]
        [SerializeField]
        private TextMeshProUGUI nameLabel;

        [SerializeField]
        private TextMeshProUGUI stepsLabel;

        [SerializeField]
        private NormalButton dispatchButton;

        [SerializeField]
        private Tooltip dispatchTooltip;

        [Header("Schedule line (all optional — unwired degrades to a single-line row)")]
        [SerializeField]
        private ToggleButton autoToggle;

        [SerializeField]
        private Tooltip autoTooltip;

        [SerializeField]
        private NormalButton periodDownButton;

        [SerializeField]
        private NormalButton periodUpButton;

        [SerializeField]
        private NormalButton firstAtDownButton;

        [SerializeField]
        private NormalButton firstAtUpButton;

        [SerializeField]
        private TextMeshProUGUI periodLabel;

        [SerializeField]
        private TextMeshProUGUI firstAtLabel;

        [SerializeField]
        private TextMeshProUGUI statusLabel;

        private const string DispatchTooltipKey = "service_route_dispatch_tooltip";
        private const string NoLocoTooltipKey = "service_route_no_loco_tooltip";
        private const string AutoToggleTooltipKey = "service_route_auto_toggle_tooltip";
        private const string NextRunKey = "service_route_next_run";
        private const string ManualKey = "service_route_manual";
        private const string RunningKey = "service_route_running";
        private const string EarlyNoLocoKey = "service_route_wait_no_loco";

        // Repaint interval of the status line, measured on the unscaled clock.
        private const float StatusRefreshSeconds = 1f;

        private Action onDispatch;
        private Action onEdit;
        private Action onDelete;
        private Action<bool> onToggleAuto;
        private Action<int> onStepPeriod;
        private Action<int> onStepFirstAt;

        // Values passed in at Bind time.
        private bool boundAutoEnabled;
        private TimeSpan boundPeriod;
        private TimeSpan boundFirstOffset;
        private Func<bool> isRunning;
        private Func<ServiceRouteDispatchBlock> activeBlock;
        private Func<bool> hasDispatchableLoco;
        /// <summary>
        /// Stays false until Bind runs, so LateUpdate does no status work on an unbound template.
        /// </summary>
        private bool bound;
        private float lastStatusRefresh;

        private CachedLocalizedString manualString;
        private CachedLocalizedString runningString;
        private CachedLocalizedString nextRunString;

        // Keeps the blocked-reason CachedLocalizedString alive across repaints while the key is unchanged.
        private string blockedReasonKey;
        private CachedLocalizedString blockedString;

        /// <summary>
        /// Binds every route-derived value and the row's callbacks, then paints the status line.
        /// </summary>
        public void Bind(
            string routeName,
            int stepCount,
            bool canDispatch,
            bool autoEnabled,
            TimeSpan period,
            TimeSpan firstOffset,
            Func<bool> isRunning,
            Func<ServiceRouteDispatchBlock> activeBlock,
            Func<bool> hasDispatchableLoco,
            Action onDispatch,
            Action onEdit,
            Action onDelete,
            Action<bool> onToggleAuto,
            Action<int> onStepPeriod,
            Action<int> onStepFirstAt)
        {
            this.onDispatch = onDispatch;
            this.onEdit = onEdit;
            this.onDelete = onDelete;
            this.onToggleAuto = onToggleAuto;
            this.onStepPeriod = onStepPeriod;
            this.onStepFirstAt = onStepFirstAt;
            this.isRunning = isRunning;
            this.activeBlock = activeBlock;
            this.hasDispatchableLoco = hasDispatchableLoco;

            boundAutoEnabled = autoEnabled;
            boundPeriod = period;
            boundFirstOffset = firstOffset;

            // Name + step-count line.
            SetText(nameLabel, routeName);
            // A new localized string each Bind, filled once with the step count as its argument.
            new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
                    "service_route_step_count")
                .FillLocalizedStringOnce(s => SetText(stepsLabel, s), stepCount);

            // Dispatch button interactability + tooltip.
            if (dispatchButton != null)
            {
                dispatchButton.Interactable = canDispatch;
            }

            if (dispatchTooltip != null)
            {
                // The tooltip explains why the button is disabled when no locomotive is available.
                dispatchTooltip.DynamicLocalizedText = new CachedLocalizedString(
                    Ctx.Deps.LocalizationController.UiTableReference,
                    canDispatch ? DispatchTooltipKey : NoLocoTooltipKey);
            }

            // Second line — unwired parts skip cleanly.
            BindScheduleLine();

            bound = true;
            // The clock starts here so the first repaint from LateUpdate comes a full interval
            // after the immediate one.
            lastStatusRefresh = UnityEngine.Time.unscaledTime;
            RefreshStatus();
        }

        private void BindScheduleLine()
        {
            var table = UiTable();

            if (autoToggle != null)
            {
                // Sets the toggle without firing its event, so binding does not trigger a toggle
                // callback.
                autoToggle.SetIsOnWithoutNotify(boundAutoEnabled);
            }

            if (autoTooltip != null)
            {
                autoTooltip.DynamicLocalizedText = new CachedLocalizedString(
                    Ctx.Deps.LocalizationController.UiTableReference,
                    AutoToggleTooltipKey);
            }

            if (periodLabel != null)
            {
                // A zero or negative period means auto-dispatch never runs on a schedule.
                if (boundPeriod <= TimeSpan.Zero)
                {
                    // Disabled — show the Manual status string instead of a zero period readout.
                    ManualStr(table)?.FillLocalizedString(s => SetText(periodLabel, s));
                }
                else
                {
                    SetText(periodLabel, FormatPeriod(boundPeriod));
                }
            }

            if (firstAtLabel != null)
            {
                // First-run offset shown as its time of day.
                SetText(firstAtLabel,
                    Utils.StringUtils.TimeHHMM(ServiceRouteSchedule.TimeOfDay(boundFirstOffset)));
            }

            // At-floor / at-cap affordance: a click that cannot change the value is interactable=false.
            if (periodDownButton != null)
            {
                // StepPeriod returns the same value at the bottom or top of its range, so an
                // unchanged result disables that button.
                periodDownButton.Interactable =
                    ServiceRouteSchedule.StepPeriod(boundPeriod, -1) != boundPeriod;
            }

            if (periodUpButton != null)
            {
                periodUpButton.Interactable =
                    ServiceRouteSchedule.StepPeriod(boundPeriod, 1) != boundPeriod;
            }

            if (firstAtDownButton != null)
            {
                // The first-run steppers are always enabled; the shown code puts no floor or cap
                // on them.
                firstAtDownButton.Interactable = true;
            }

            if (firstAtUpButton != null)
            {
                firstAtUpButton.Interactable = true;
            }
        }

        private void LateUpdate()
        {
            // Repaint clock for the status line.
            if (!bound)
            {
                return;
            }

            // Repaints at most once per interval, not every frame.
            if (UnityEngine.Time.unscaledTime - lastStatusRefresh < StatusRefreshSeconds)
            {
                return;
            }

            lastStatusRefresh = UnityEngine.Time.unscaledTime;
            RefreshStatus();
        }

        /// <summary>
        /// Status line: Running → Blocked → Next run → Manual, re-resolved on every repaint.
        /// </summary>
        private void RefreshStatus()
        {
            if (statusLabel == null)
            {
                return;
            }

            // Returns early when the localization controller is gone, for example while the scene
            // is being torn down.
            var loc = Ctx.Deps?.LocalizationController;
            if (loc == null)
            {
                return;
            }

            var table = UiTable();

            // Running takes priority: a route with an active run never shows as blocked or
            // scheduled.
            if (isRunning != null && isRunning())
            {
                RunningStr(table)?.FillLocalizedString(s => SetText(statusLabel, s));
                return;
            }

            // Armed means the toggle is on and the period is positive; a toggle on with a zero
            // period counts as manual.
            var autoArmed = boundAutoEnabled && boundPeriod > TimeSpan.Zero;
            var block = activeBlock?.Invoke();

            // A recorded block is shown only while the route is armed; for a manual route it is
            // ignored.
            if (autoArmed && block != null)
            {
                var blockedKey = ServiceRouteDispatchDecision.ReasonLabelKey(block.Reason);
                BlockedStr(table, blockedKey)?.FillLocalizedString(s => SetText(statusLabel, s));
                return;
            }

            // Armed, no block recorded, but no locomotive available: show the no-locomotive line.
            if (autoArmed && block == null && hasDispatchableLoco != null && !hasDispatchableLoco())
            {
                BlockedStr(table, EarlyNoLocoKey)?.FillLocalizedString(s => SetText(statusLabel, s));
                return;
            }

            if (autoArmed)
            {
                // Rebuilt from the bound values each time; the route's own schedule object is not
                // read here.
                var schedule = new ServiceRouteSchedule(boundFirstOffset, boundPeriod);
                // A null result means no upcoming slot, and the row falls through to Manual.
                var next = schedule.NextSlotAfter(CurrentGameTime(), null);
                if (next != null)
                {
                    var hhmm = Utils.StringUtils.TimeHHMM(
                        ServiceRouteSchedule.TimeOfDay(next.Value));
                    NextRunStr(table)?.FillLocalizedString(s => SetText(statusLabel, s), hhmm);
                    return;
                }
            }

            // Default line: the route is not armed, or it is armed with no next slot.
            ManualStr(table)?.FillLocalizedString(s => SetText(statusLabel, s));
        }

        /// <summary>Button onClick hook — fires the dispatch callback for this row.</summary>
        public void OnDispatchClicked()
        {
            onDispatch?.Invoke();
        }

        /// <summary>Button onClick hook — fires the edit callback for this row.</summary>
        public void OnEditClicked()
        {
            onEdit?.Invoke();
        }

        /// <summary>Button onClick hook — fires the delete callback for this row.</summary>
        public void OnDeleteClicked()
        {
            onDelete?.Invoke();
        }

        /// <summary>Toggle hook — passes the toggle's state to the auto-dispatch callback.</summary>
        public void OnAutoToggleClicked()
        {
            if (autoToggle == null)
            {
                return;
            }

            // Sends the toggle's state after the click, not its state before it.
            onToggleAuto?.Invoke(autoToggle.IsOn);
        }

        /// <summary>Stepper onClick hook — period down one step.</summary>
        public void OnPeriodDownClicked()
        {
            onStepPeriod?.Invoke(-1);
        }

        /// <summary>Stepper onClick hook — period up one step.</summary>
        public void OnPeriodUpClicked()
        {
            onStepPeriod?.Invoke(1);
        }

        /// <summary>Stepper onClick hook — first-run offset down one step.</summary>
        public void OnFirstAtDownClicked()
        {
            onStepFirstAt?.Invoke(-1);
        }

        /// <summary>Stepper onClick hook — first-run offset up one step.</summary>
        public void OnFirstAtUpClicked()
        {
            onStepFirstAt?.Invoke(1);
        }

        // All row strings come from the UI table.
        private static UnityEngine.Localization.Tables.TableReference UiTable()
        {
            return Ctx.Deps.LocalizationController.UiTableReference;
        }

        private CachedLocalizedString ManualStr(UnityEngine.Localization.Tables.TableReference table)
        {
            return manualString ?? (manualString = new CachedLocalizedString(table, ManualKey));
        }

        private CachedLocalizedString RunningStr(UnityEngine.Localization.Tables.TableReference table)
        {
            return runningString ?? (runningString = new CachedLocalizedString(table, RunningKey));
        }

        private CachedLocalizedString NextRunStr(UnityEngine.Localization.Tables.TableReference table)
        {
            return nextRunString ?? (nextRunString = new CachedLocalizedString(table, NextRunKey));
        }

        private CachedLocalizedString BlockedStr(
            UnityEngine.Localization.Tables.TableReference table,
            string key)
        {
            // A new localized string is made only when the reason key changes, so a steady reason
            // keeps its loaded text across repaints.
            if (blockedString == null || blockedReasonKey != key)
            {
                blockedReasonKey = key;
                blockedString = new CachedLocalizedString(table, key);
            }

            return blockedString;
        }

        /// <summary>
        /// Current game time from the shared time controller, or zero when none is available.
        /// </summary>
        private static TimeSpan CurrentGameTime()
        {
            // Zero time when the controller chain is missing, so the next run is computed as if
            // from midnight.
            return Ctx.Deps?.GameControllers?.TimeController?.CurrentTime ?? TimeSpan.Zero;
        }

        private static string FormatPeriod(TimeSpan period)
        {
            // Total hours, not the hour component, so a period of a day or more is not cut.
            // Example: 26h30m shows as "26:30".
            var hours = (int)period.TotalHours;
            return hours + ":" + period.Minutes.ToString("00");
        }

        /// <summary>
        /// Sets a TextMeshProUGUI's text. Disables the sibling LocalizeStringEvent first so a runtime
        /// assignment of an already-localized final string isn't re-resolved (or replaced) on the
        /// component's next refresh.
        /// </summary>
        private static void SetText(TextMeshProUGUI label, string text)
        {
            if (label == null)
            {
                return;
            }

            var localizeStringEvent = label.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
            if (localizeStringEvent != null)
            {
                // Left off for good: once disabled, the component does not relocalize this label
                // when the locale changes.
                localizeStringEvent.enabled = false;
            }

            label.text = text;
        }
    }
}
