namespace Game.Hud.InGame.BottomBar.Variants {
    using System;
    using System.Collections.Generic;
    using Game.Maintenance.Routes;

    /// <summary>
    /// Content for the service-route layout of the shared FocusBottomBar: an
    /// editable route name and an ordered, read-only step list, plus the
    /// handlers the view calls.
    /// </summary>
    public class ServiceRouteFocusBottomBarPlaceable : FocusBottomBarPlaceable {
        /// <summary>
        /// A pre-resolved, read-only step row.
        /// </summary>
        public readonly struct StepRow {
            public readonly string Label;
            public readonly EServiceRouteStepKind Kind;

            /// <summary>
            /// Labels arrive already resolved. The view displays them as they are and does not look
            /// anything up.
            /// </summary>
            public StepRow(string label, EServiceRouteStepKind kind) {
                Label = label;
                Kind = kind;
            }
        }

        public string RouteName { get; private set; } = "";
        public IReadOnlyList<StepRow> Steps { get; private set; } = Array.Empty<StepRow>();
        /// <summary>
        /// Error text for the step list (blank when there is none).
        /// </summary>
        public string ErrorText { get; private set; } = "";

        // Handlers invoked by the view.
        public readonly Action<string> OnNameChanged;
        /// <summary>
        /// Receives a step index. Steps are ordered, so the index matches a position in Steps.
        /// </summary>
        public readonly Action<int> OnTruncateFrom;
        public readonly Action<int> OnStepHoverStart;
        public readonly Action OnStepHoverEnd;

        public ServiceRouteFocusBottomBarPlaceable(
            Action<string> onNameChanged,
            Action<int> onTruncateFrom,
            Action<int> onStepHoverStart,
            Action onStepHoverEnd) : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Service Route Bottom Bar.prefab") {
            OnNameChanged = onNameChanged;
            OnTruncateFrom = onTruncateFrom;
            OnStepHoverStart = onStepHoverStart;
            OnStepHoverEnd = onStepHoverEnd;
        }

        /// <summary>
        /// Null arguments are normalized to empty values, so the view never sees null. Each call
        /// replaces the whole state and then refreshes the bar.
        /// </summary>
        public void SetState(
            string routeName,
            IReadOnlyList<StepRow> steps,
            string errorText) {
            RouteName = routeName ?? "";
            Steps = steps ?? Array.Empty<StepRow>();
            ErrorText = errorText ?? "";
            Refresh();
        }
    }
}
