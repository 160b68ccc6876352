/*
 * Graph with TimeSpan X and integer Y values. X becomes total seconds, and Y is divided by 100 to
 * a float. The inverse converters rebuild the TimeSpan from seconds and round Y × 100 back to an
 * int.
 */
using System;
using System.Collections.Generic;

namespace Game.Hud {
    public class GraphTimeSpanInt : Graph<TimeSpan, int> {
        public void ShowGraph(Dictionary<DatasetMetaData, List<Tuple<TimeSpan, int>>> graphData, GraphVisualType graphVisual,
            TimeSpan defaultXMinimum, TimeSpan defaultXMaximum, int defaultYMinimum, int defaultYMaximum,
            Func<TimeSpan, string> getAxisLabelX = null, Func<int, string> getAxisLabelY = null, string xAxisDescription = null, string yAxisDescription = null, string graphTitle = null,
            int? maxVisibleValues = null, Action<int> dataPointClickedCallback = null) {

            // Example: Y 75 maps to 0.75f and back to 75. An X of 2 minutes maps to 120f.
            ShowGraph(graphData, graphVisual,
                timeSpan => (float)timeSpan.TotalSeconds,
                intensity => intensity / 100f,
                totalSeconds => TimeSpan.FromSeconds(totalSeconds),
                intensityPercents => (int)Math.Round(intensityPercents * 100f),
                defaultXMinimum, defaultXMaximum, defaultYMinimum, defaultYMaximum,
                getAxisLabelX, getAxisLabelY, xAxisDescription, yAxisDescription, graphTitle, maxVisibleValues, dataPointClickedCallback
            );
        }
    }
}
