using UnityEngine;
using Game.Context;
using Game.Railroad;

namespace Game.Maintenance
{
    /// <summary>
    /// Resolves the visual highlight color for a node's maintenance condition
    /// at the current gameplay state. Returns the supplied fallback color when
    /// highlighting is not applicable (no node, no condition data, delays DLC not owned
    /// or not enabled for the level, or no colors profile).
    /// </summary>
    public static class ConditionHighlight
    {
        public static Color ForNode(Node node, Color fallback)
        {
            if (node == null || !node.HasCondition)
                return fallback;

            // Highlighting requires both owning the delays DLC and having delays enabled in the
            // level's start settings.
            bool guardrailVisible = Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.ExpectDelays) && Ctx.Deps.LevelController.StartSettings.ExpectDelaysEnabled;
            if (!guardrailVisible)
                return fallback;

            var colorsProfile = Ctx.Deps.MaintenanceOverlayController?.ColorsProfile;
            if (colorsProfile == null)
                return fallback;

            var color = colorsProfile.GetNodeColor(node.MaintenanceStatus, node.Condition);
            color.a = fallback.a;  // Preserve indicator's alpha
            return color;
        }
    }
}
