/*
 * Board marker for a sensor that feeds automatic semaphores. Outside the ghost state, each refresh
 * tints its sprite with the current color and redraws its dotted connector lines. Connector i runs
 * from semaphore i's board node to this sensor.
 */
using System;
using Game.Context;
using Game.FocusViews.ArrivalSensor;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Board.Sensor
{
    public class BoardAutoSignalSensor : BoardTrackAccessory
    {
        [SerializeField]
        private DottedLineRenderer[] SignalConnectors;

        public AutoSignalSensor AutoSignalSensor => (AutoSignalSensor) TrackAccessory;

        /// <summary>
        /// Off by default, so no connector line is drawn until a caller turns it on and calls
        /// Refresh.
        /// </summary>
        public bool ConnectorVisible = false;

        public override void Refresh()
        {
            base.Refresh();

            if (State != VisualState.Ghost)
            {
                SpriteRenderer.color = CurrentColor;
            }

            Vector3[] positions = Array.Empty<Vector3>();
            // With no sensor or hidden connectors, every line gets the empty array, which removes
            // it.
            if (AutoSignalSensor == null || !ConnectorVisible)
            {
                foreach (var connector in SignalConnectors)
                {
                    connector.UpdatePositions(positions);
                }
                return;
            }

            if (AutoSignalSensor == null)
                return;

            for (int i = 0; i < SignalConnectors.Length; i++)
            {
                // A line is drawn only for a non-null semaphore of Auto type at the same index;
                // extra connectors beyond the semaphore array get none.
                if (AutoSignalSensor.Semaphores == null || AutoSignalSensor.Semaphores.Length <= i || AutoSignalSensor.Semaphores[i] == null || AutoSignalSensor.Semaphores[i].Type != Railroad.Semaphore.SemaphoreType.Auto)
                {
                    SignalConnectors[i].UpdatePositions(positions);
                    continue;
                }
                positions = new Vector3[]
                {
                    AutoSignalSensor.Semaphores[i].BoardNode.Position,
                    Position,
                };
                SignalConnectors[i].UpdatePositions(positions);
            }
        }
    }
}
