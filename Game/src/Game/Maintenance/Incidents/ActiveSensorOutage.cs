using System;
using System.Collections.Generic;
using Game.Hud.InGame.InfoPanel;
using Game.Railroad;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// A runtime sensor-outage incident: the sensor snapshot keyed by node, plus expiry and
    /// the InfoPanel ref.
    /// </summary>
    public class ActiveSensorOutage
    {
        public string Id;
        /// <summary>
        /// The snapshot stores one bool per node, presumably so the sensor state can be put back
        /// when the outage ends.
        /// </summary>
        public Dictionary<Node, bool> SensorSnapshots;
        public TimeSpan ExpiresAt;
        public InfoPanelModel ActivePanel;

        public ActiveSensorOutage()
        {
        }
    }
}
