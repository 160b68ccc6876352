/*
 * Contracts for action-wheel entries: a placeable exposes a list of executable actions, each
 * carrying a settable input action, an icon glyph, a localized description and an execution
 * result.
 */
using System;
using System.Collections.Generic;
using Game.Building;
using Utils;
using UnityEngine.InputSystem;

namespace UIElements.ActionWheel
{
    public interface IActionWheelPlaceable
    {
        public List<IExecutableAction> ConstructionActions { get; }
    }
    
    public interface IExecutableAction
    {
        public InputAction InputAction { get; set; }

        public string FontIcon { get; }
        
        public CachedLocalizedString ActionDescription { get; }
        
        public ConstructionAction.ExecutionResult EventualResult { get; }

        /// <summary>
        /// The description is passed back through a callback rather than returned, so an
        /// implementer may deliver it later.
        /// </summary>
        public void FillActionDescription(Action<string> callback);
        
        public ConstructionAction.ExecutionResult Execute();
    }
}
