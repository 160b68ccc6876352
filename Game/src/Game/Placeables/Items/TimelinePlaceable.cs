/*
 * Base data for timeline panels placed on the board. It defines where the panel anchors, which is
 * Middle by default, the stop list to draw, and optional indexes into that list.
 * NextLegFirstStationStopIdx marks where the following contract leg's stops begin, and TerminusIdx
 * marks the final stop; null means neither applies. Subclasses supply the stops, the animation
 * flags, the highlighted visit and the intermission.
 */
using System;
using System.Collections.Generic;
using Game.Schedule;
using Game.Train;
using static TrainStop;
using UnityEngine;
using Utils;

namespace Game.Placeables.Items {
    public abstract class TimelinePlaceable : AddressablePlaceable, IAutoPositionPlaceable {
        public enum PanelPosition {
            Left,
            Middle,
            Right
        }

        public PanelPosition PanelAnchorPosition { get; set; } = PanelPosition.Middle;

        public Vector3 PlacingPosition { get; }

        public virtual List<IStopModel> Stops { get; protected set; }

        public int? NextLegFirstStationStopIdx { get; protected set; }

        public int? TerminusIdx { get; protected set; }

        public virtual bool WithAnimation { get; }

        public virtual bool Animate { get; }

        public virtual StationVisit StationVisitToHighlight { get; set; }

        public virtual bool ShowUrbanTimelineSpecials { get; }

        public virtual TimeSpan? Intermission { get; }

        protected TimelinePlaceable(string address) : base(address) {
        }
    }
}
