/*
 * Each UI update shows the assigned train's current and maximum speed in km/h, and an icon glyph
 * describing its speed state. Labels are rewritten only when the integer value changes. Nothing
 * updates until AssignTrain supplies a train.
 */
using Game.Controller;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.Detail {
    public class TrainSpeed : AbstractUiView {
        [SerializeField]
        private TextMeshProUGUI currentSpeed;
        [SerializeField]
        private TextMeshProUGUI maxSpeed;
        [SerializeField]
        private TextMeshProUGUI icon;

        private const string SpeedingUpIcon = "\ue498";
        private const string SlowingDownIcon = "\ue497";
        private const string MaxSpeedIcon = "\uf626";
        private const string MinSpeedIcon = "\uf628";
        private const string TargetSpeedIcon = "\uf624";

        /// <summary>
        /// Start at -1 so the first update that reads a different speed writes the label;
        /// afterwards the comparison skips rewriting unchanged text every frame.
        /// </summary>
        private int previousMaxSpeed = -1;
        private int previousCurrentSpeed = -1;

        private Train.Train shownTrain;

        public void AssignTrain(Train.Train train) {
            shownTrain = train;
        }

        protected override void OnUiUpdate() {
            base.OnUiUpdate();
            
            if (shownTrain == null) {
                return;
            }

            if (previousCurrentSpeed != shownTrain.CurrentSpeedKmph) {
                previousCurrentSpeed = shownTrain.CurrentSpeedKmph;
                currentSpeed.text = StringUtils.GetCachedNumber(previousCurrentSpeed);
            }

            if (previousMaxSpeed != shownTrain.MaxSpeedKmph) {
                previousMaxSpeed = shownTrain.MaxSpeedKmph;
                maxSpeed.text = StringUtils.GetCachedNumber(previousMaxSpeed);
            }

            // Acceleration is judged from TargetSpeed against CurrentSpeed. The max, zero and
            // target glyphs are chosen only when the two are equal, and max is tested before zero.
            // For example, target 30 and current 20 gives the speeding-up glyph even at max km/h.
            if (shownTrain.TargetSpeed > shownTrain.CurrentSpeed) {
                icon.text = SpeedingUpIcon;
                return;
            }

            if (shownTrain.TargetSpeed < shownTrain.CurrentSpeed) {
                icon.text = SlowingDownIcon;
                return;
            }
            
            if (shownTrain.CurrentSpeedKmph == shownTrain.MaxSpeedKmph) {
                icon.text = MaxSpeedIcon;
                return;
            }

            if (shownTrain.CurrentSpeedKmph == 0) {
                icon.text = MinSpeedIcon;
                return;
            }
            
            icon.text = TargetSpeedIcon;
        }
    }
}
