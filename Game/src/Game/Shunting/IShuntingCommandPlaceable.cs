/*
 * Declares a shunting command placed on the board that moves through candidate, enqueued and
 * executing phases. It has a colour, an optional ordinal number and validity and highlight flags.
 * It raises click and pointer events and returns the node path to draw.
 */
using System.Collections.Generic;
using Game.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.Shunting
{
    public interface IShuntingCommandPlaceable : IPlaceable
    {
        EPhase Phase { get; set; }
        Color Color { get; }
        /// <summary>
        /// Nullable, so a command may have no ordinal number.
        /// </summary>
        int? OrdinalNumber { get; set; }
        bool InLinearQueueView { get; set; }
        bool Valid { get; set; }
        bool Highlighted { get; set; }
        bool AdvancePanelShown { get; }
        bool HasConfiguration { get; }
        Semaphore ExecutedOn { get; }
        event ClickHandler PrimaryAction;
        event ClickHandler SecondaryAction;

        event PointerEnterHandler OnPointerEnter;

        event PointerExitHandler OnPointerExit;
        void OnHighlight();
        void OnHighlightEnd();
        bool OnPrimaryAction();
        bool OnSecondaryAction();
        bool OnConfigureAction();
        List<Node> GetVisualizationPath();

        public enum EPhase
        {
            Candidate,
            Enqueued,
            Executing
        }

        /// <summary>
        /// Click handlers receive the command as IShuntingCommand, while the pointer handlers
        /// receive the concrete ShuntingCommandPlaceable.
        /// </summary>
        public delegate void ClickHandler(IShuntingCommand shuntingCommand);

        public delegate void PointerEnterHandler(int ordinalNumber, ShuntingCommandPlaceable placeable);

        public delegate void PointerExitHandler(ShuntingCommandPlaceable placeable);
    }
}
