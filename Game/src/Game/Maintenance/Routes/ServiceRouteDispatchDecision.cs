using System;

namespace Game.Maintenance.Routes
{
    /// <summary>
    /// A blocked loco's parked state for notifications: the slot it was blocked at, the
    /// reason, and whether it was already notified.
    /// </summary>
    public class ServiceRouteDispatchBlock
    {
        public TimeSpan Slot;
        public EServiceRouteBlockReason Reason;
        public bool Notified;
        public ServiceRouteDispatchBlock(TimeSpan slot, EServiceRouteBlockReason reason)
        {
            Slot = slot;
            Reason = reason;
        }
    }

    /// <summary>
    /// Pure rules for routed service dispatch: the once-per-parked-state Unresolvable
    /// notification, the Missed status delta, and the blocked-reason labels.
    /// </summary>
    public static class ServiceRouteDispatchDecision
    {
        public readonly struct Result
        {
            /// <summary>The loco's block entry after the dispatch outcome.</summary>
            public readonly ServiceRouteDispatchBlock Block;
            /// <summary>Raise the route-unresolvable failure notification for this block.</summary>
            public readonly bool NotifyUnresolvable;
            /// <summary>Raise the Missed notification.</summary>
            public readonly bool NotifyMissed;
            /// <summary>Reason label for the Missed delta (the superseded block's reason).</summary>
            public readonly EServiceRouteBlockReason MissedReason;
            public Result(ServiceRouteDispatchBlock block, bool notifyUnresolvable, bool notifyMissed, EServiceRouteBlockReason missedReason)
            {
                Block = block;
                NotifyUnresolvable = notifyUnresolvable;
                NotifyMissed = notifyMissed;
                MissedReason = missedReason;
            }
        }

        /// <summary>
        /// Evaluates a dispatch outcome against the loco's active entry. A slot strictly
        /// later than the entry's flags the Missed delta with the entry's reason.
        /// Unresolvable notifies once per parked slot.
        /// </summary>
        public static Result Evaluate(ServiceRouteDispatchBlock existing, TimeSpan slot, EServiceRouteBlockReason reason)
        {
            // Missed needs a strictly later slot; an outcome for the same slot only updates the
            // entry and never counts as missed.
            bool notifyMissed = existing != null && slot > existing.Slot;
            // With no prior entry the reason is NoLoco, but notifyMissed is false then, so this
            // label is never used.
            EServiceRouteBlockReason missedReason = existing != null
                ? existing.Reason
                : EServiceRouteBlockReason.NoLoco;
            // The notified flag carries over only for the same slot, so a loco parked again at a
            // new slot can be notified again.
            bool notified = existing != null && existing.Slot == slot && existing.Notified;
            bool notifyUnresolvable = reason == EServiceRouteBlockReason.Unresolvable && !notified;
            // The returned block always replaces the old one; it stays Notified once an
            // Unresolvable notice fired for this slot. For example, two Unresolvable outcomes at
            // the same slot notify only on the first.
            ServiceRouteDispatchBlock block = new ServiceRouteDispatchBlock(slot, reason) { Notified = notified || notifyUnresolvable };
            return new Result(block, notifyUnresolvable, notifyMissed, missedReason);
        }

        /// <summary>
        /// Whether a loco parked at <paramref name="existing"/> has missed the
        /// <paramref name="dispatchedSlot"/>; the same comparison Evaluate applies.
        /// </summary>
        public static bool MissedBy(ServiceRouteDispatchBlock existing, TimeSpan dispatchedSlot)
        {
            // This must stay the same comparison as notifyMissed in Evaluate, or the two would
            // disagree about a missed slot.
            return existing != null && dispatchedSlot > existing.Slot;
        }

        /// <summary>Localization key for a block reason's notification/inactive detail.</summary>
        public static string ReasonLabelKey(EServiceRouteBlockReason reason)
        {
            switch (reason)
            {
                case EServiceRouteBlockReason.NoLoco: return "service_route_wait_no_loco";
                case EServiceRouteBlockReason.OutletBusy: return "service_route_wait_outlet";
                case EServiceRouteBlockReason.Unresolvable: return "service_route_route_broken";
                // DispatchFailed and any unlisted reason share the outlet-busy label.
                case EServiceRouteBlockReason.DispatchFailed: return "service_route_wait_outlet";
                default: return "service_route_wait_outlet";
            }
        }
    }
}
