/*
 * Holds the colour and balance profiles for a maintenance condition panel. The constructor pins
 * the panel to the right side whatever the caller wants and makes it non-draggable and locked.
 * GetSavedState returns null, so this panel keeps no saved state.
 */
using System;
using Game.Configuration;
using Game.Context;
using Game.Maintenance;
using Game.Hud;
using TMPro;
using UIElements;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class MaintenanceConditionModel : InfoPanelModel
    {
        public override Type ViewType => typeof(MaintenanceConditionView);
        public override bool HasHint => false;
        public override bool HasSettings => false;
        public override bool CanExpand => false;
        public override string PanelIcon => "\uF0AD";
        public override PanelLocation PreferredInstantiateLocation => PanelLocation.Right;

        public MaintenanceColorsProfile Colors { get; }
        public MaintenanceBalanceProfile Balance { get; }

        public MaintenanceConditionModel(
            MaintenanceColorsProfile colors,
            MaintenanceBalanceProfile balance,
            PanelOwnership ownership = PanelOwnership.User
        ) : base(PanelLocation.Right, ownership)
        {
            Colors = colors;
            Balance = balance;
            Draggable = false;
            Locked = true;
        }

        public override SavedInfoPanelModel GetSavedState()
        {
            return null;
        }
    }
}
