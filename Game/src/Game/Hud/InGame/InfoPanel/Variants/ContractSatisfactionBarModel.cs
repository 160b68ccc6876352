using System.Linq;
using Game.Contract;
using Game.Context;
using UnityEngine.Serialization;
using TMPro;
using UnityEngine.UI;
using Utils;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
	/// <summary>
	///  A model for data to be passed to an instance of ContractSatisfactionBarView. 
	/// </summary>
	public class ContractSatisfactionBarModel
	{
		
		private readonly Contract.Contract contract;
		/// <summary>
		/// Sum of actual payment across all legs; the bar shows it against the maximum below.
		/// </summary>
		public int PaymentPerInstanceActual => this.contract.Legs.Sum(leg => leg.PaymentPerTrainActual);

        public ContractSatisfactionBarModel(Contract.Contract contract)
        {
            this.contract = contract;
        }

        public int PaymentPerTrainMaximum => this.contract.Legs.Sum(leg => leg.PaymentPerTrainMaximum);

		/// <summary>
		/// Shown only in play mode, and for urban contracts only while they are in trial.
		/// </summary>
		public bool SatisfactionDisplayed => (this.contract.TrainType != TrainType.URBAN || this.contract.Status == ContractStatus.TRIAL) && Ctx.Deps.CurrentMode == GameMode.Play;

		/// <summary>
		///   A float between 0 and 1 for the percentage of the satisfaction bar that should be filled.
		/// </summary>
		public float SatisfactionRatio => 1f * this.PaymentPerInstanceActual / this.PaymentPerTrainMaximum;
	}
}
