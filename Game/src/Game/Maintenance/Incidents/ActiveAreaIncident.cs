using System;
using System.Collections.Generic;
using Game.Hud.InGame.InfoPanel;
using Game.Railroad;
using UnityEngine;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// A runtime area incident: a weather epicenter and its affected area, with its
    /// effect factors, expiry and info panel.
    /// </summary>
    public class ActiveAreaIncident
    {
        /// <summary>
        /// These are plain mutable fields with no checks, so whoever creates the incident must fill
        /// every field.
        /// </summary>
        public string Id;
        public int Seed;
        public WeatherMode Mode;
        public Vector2 EpicenterWorld;
        /// <summary>
        /// This holds the nodes the weather covers, while EpicenterWorld is the world-space centre.
        /// </summary>
        public HashSet<Node> AffectedSet;
        public float SpeedFactor;
        public float BreakdownMultiplier;
        public TimeSpan ExpiresAt;
        public InfoPanelModel ActivePanel;

        public ActiveAreaIncident()
        {
        }
    }
}
