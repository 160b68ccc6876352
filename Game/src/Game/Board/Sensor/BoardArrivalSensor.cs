/*
 * Board marker for an arrival sensor. It refreshes like the shared sensor, then draws a dotted
 * line from the linked station's sign to itself. Once placed, it keeps its ghost copy 20 units
 * above, and configuring it opens the arrival sensor view.
 */
using Game.FocusViews.ArrivalSensor;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Board.Sensor
{
    public class BoardArrivalSensor : BoardAutoSignalSensor
    {
        public DottedLineRenderer StationConnector;

        /// <summary>
        /// Explicit cast of the base sensor: a sensor of another type throws here, while null
        /// passes through as null.
        /// </summary>
        public ArrivalSensor ArrivalSensor => (ArrivalSensor) this.AutoSignalSensor;

        public override float SensorYOffset => -29;

        protected override void Awake()
        {
            base.Awake();
            // Until placement the ghost sits exactly on the animated object.
            this.BoardObjectAnimator.GhostLocalPosition = this.BoardObjectAnimator.ObjectToAnimate.transform.localPosition;
        }

        public override void OnPlaced()
        {
            base.OnPlaced();
            this.BoardObjectAnimator.GhostLocalPosition = this.BoardObjectAnimator.ObjectToAnimate.transform.localPosition + Vector3.up * 20f;
        }

        public override bool OnConfigureAction()
        {
            Context.Ctx.Deps.FocusViewController.ShowView(new ArrivalSensorConfigurationFocusView(), ArrivalSensor);
            return true;
        }

        public override void Refresh()
        {
            base.Refresh();

            if (State == VisualState.Ghost)
                return;
            // The station line is cleared when connectors are hidden or there is no station or
            // sign to point at.
            if (!this.ConnectorVisible || this.ArrivalSensor?.Station == null || this.ArrivalSensor.Station.StationSign == null)
            {
                StationConnector.UpdatePositions(System.Array.Empty<Vector3>());
                return;
            }
            Vector3[] positions = new Vector3[]
            {
                ArrivalSensor.Station.StationSign.GetPosition(),
                Position,
            };
            StationConnector.UpdatePositions(positions);
        }
    }
}
