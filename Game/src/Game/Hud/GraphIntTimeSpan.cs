/*
 * Graph with integer X and TimeSpan Y values. The base graph receives these converters: X divided
 * by 100 to a float, Y as total seconds, and the inverse of each.
 */
using System;
using System.Collections.Generic;

namespace Game.Hud {
    public class GraphIntTimeSpan : Graph<int, TimeSpan> {
        public void ShowGraph(Dictionary<DatasetMetaData, List<Tuple<int, TimeSpan>>> graphData, GraphVisualType graphVisual,
            int defaultXMinimum, int defaultXMaximum, TimeSpan defaultYMinimum, TimeSpan defaultYMaximum,
            Func<int, string> getAxisLabelX = null, Func<TimeSpan, string> getAxisLabelY = null, string xAxisDescription = null, string yAxisDescription = null, string graphTitle = null,
            int? maxVisibleValues = null, Action<int> dataPointClickedCallback = null) {
            
            // The X round trip rounds to the nearest integer: 250 becomes 2.5f, and 2.5f × 100
            // gives back 250. A Y of 90 s becomes 90f.
            ShowGraph(graphData, graphVisual,
                x => x / 100f,
                timeSpan => (float)timeSpan.TotalSeconds,
                y => (int)Math.Round(y * 100f),
                totalSeconds => TimeSpan.FromSeconds(totalSeconds),
                defaultXMinimum, defaultXMaximum, defaultYMinimum, defaultYMaximum,
                getAxisLabelX, getAxisLabelY, xAxisDescription, yAxisDescription, graphTitle, maxVisibleValues, dataPointClickedCallback
            );
        }
    }
}
