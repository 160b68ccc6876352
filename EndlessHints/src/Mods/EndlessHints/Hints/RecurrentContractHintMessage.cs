using Game.Context;
using UnityEngine;

namespace Mods.EndlessHints.Hints
{
    public class RecurrentContractHintMessage : MonoBehaviour
    {
        /// <summary>
        /// Time in minutes in which new contract will be dealt
        /// </summary>
        public double RepeatingInterval => Ctx.Deps.LevelController.StartSettings.ContractRepeatTime.TotalMinutes;
    }
}
