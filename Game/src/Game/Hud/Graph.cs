/*
 * Draws one or more datasets as points inside a UI rectangle, scaling each value linearly between
 * an axis minimum and maximum. ShowGraph trims each dataset and widens the default range to cover
 * every shown value. It then writes the title and axis labels, spawns one point per value and
 * keeps the points per dataset in shownDataPoints, which HighlightDataPoint reads by position. The
 * caller's conversion functions should be inverse pairs, since the range is computed in floats and
 * converted back for the labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    /// <summary>
    /// Plots datasets of (X, Y) values inside graphArea: each value becomes a data point placed
    /// between the axis minimum and maximum (widened to fit the data), coloured by its dataset.
    /// Subclasses supply how X and Y map to floats and back.
    /// </summary>
    public abstract class Graph<TX, TY> : MonoBehaviour
    {
        public enum GraphVisualType
        {
            horizontalLineGraph,
            Area
        }

        [SerializeField] private RectTransform graphArea;
        [SerializeField] private GraphDataPoint dataPointPrefab;
        [SerializeField] private GraphLegend legend;
        [SerializeField] private TextMeshProUGUI titleText;
        [SerializeField] private TextMeshProUGUI xAxisDescriptionText;
        [SerializeField] private TextMeshProUGUI yAxisDescriptionText;
        [SerializeField] private TextMeshProUGUI xMinimumLabel;
        [SerializeField] private TextMeshProUGUI xMaximumLabel;
        [SerializeField] private TextMeshProUGUI yMinimumLabel;
        [SerializeField] private TextMeshProUGUI yMaximumLabel;

        /// <summary>
        /// Holds one list per dataset in enumeration order, with points in value order, so index i
        /// in every list is that dataset's i-th shown value.
        /// </summary>
        private readonly List<List<GraphDataPoint>> shownDataPoints = new List<List<GraphDataPoint>>();

        public GraphVisualType VisualType { get; private set; }

        protected void ShowGraph(Dictionary<DatasetMetaData, List<Tuple<TX, TY>>> graphData, GraphVisualType graphVisual,
            Func<TX, float> xToFloat, Func<TY, float> yToFloat, Func<float, TX> floatToX, Func<float, TY> floatToY,
            TX defaultXMinimum, TX defaultXMaximum, TY defaultYMinimum, TY defaultYMaximum,
            Func<TX, string> getAxisLabelX, Func<TY, string> getAxisLabelY, string xAxisDescription, string yAxisDescription,
            string graphTitle, int? maxVisibleValues, Action<int> dataPointClickedCallback)
        {
            VisualType = graphVisual;
            // Points from the previous call are destroyed first, so each call replaces the graph
            // rather than adding to it.
            ClearDataPoints();

            // Only the last maxVisibleValues of each dataset are shown.
            var datasets = graphData.ToDictionary(
                pair => pair.Key,
                pair => maxVisibleValues.HasValue ? pair.Value.Skip(Math.Max(0, pair.Value.Count - maxVisibleValues.Value)).ToList() : pair.Value);

            // The default range is widened so every shown value fits.
            float xMin = xToFloat(defaultXMinimum);
            float xMax = xToFloat(defaultXMaximum);
            float yMin = yToFloat(defaultYMinimum);
            float yMax = yToFloat(defaultYMaximum);
            // The defaults are only ever widened. Example: defaults 0 to 10 with shown X values 2
            // and 14 give xMin 0 and xMax 14.
            foreach (var value in datasets.Values.SelectMany(values => values))
            {
                xMin = Mathf.Min(xMin, xToFloat(value.Item1));
                xMax = Mathf.Max(xMax, xToFloat(value.Item1));
                yMin = Mathf.Min(yMin, yToFloat(value.Item2));
                yMax = Mathf.Max(yMax, yToFloat(value.Item2));
            }

            SetText(titleText, graphTitle);
            SetText(xAxisDescriptionText, xAxisDescription);
            SetText(yAxisDescriptionText, yAxisDescription);
            // The labels show the widened range converted back through floatToX and floatToY;
            // without a label function, the value's ToString is used.
            SetText(xMinimumLabel, Label(getAxisLabelX, floatToX(xMin)));
            SetText(xMaximumLabel, Label(getAxisLabelX, floatToX(xMax)));
            SetText(yMinimumLabel, Label(getAxisLabelY, floatToY(yMin)));
            SetText(yMaximumLabel, Label(getAxisLabelY, floatToY(yMax)));

            // Each position is the area size times a 0 to 1 fraction, measured from the point's
            // anchor, so the prefab's anchor decides where 0,0 sits.
            Vector2 size = graphArea.rect.size;
            foreach (var dataset in datasets)
            {
                var points = new List<GraphDataPoint>();
                for (int i = 0; i < dataset.Value.Count; i++)
                {
                    var value = dataset.Value[i];
                    // Example: xMin 0, xMax 14 and an X of 3.5 give 0.25, a quarter of the width.
                    // A zero range puts every point at 0 instead of dividing by zero.
                    float x = xMax > xMin ? (xToFloat(value.Item1) - xMin) / (xMax - xMin) : 0f;
                    float y = yMax > yMin ? (yToFloat(value.Item2) - yMin) / (yMax - yMin) : 0f;

                    GraphDataPoint point = Instantiate(dataPointPrefab, graphArea);
                    ((RectTransform)point.transform).anchoredPosition = new Vector2(x * size.x, y * size.y);
                    point.SetDefaultColor(dataset.Key.Color);

                    // A for loop's variable is shared by all closures, so it is copied here;
                    // without the copy, every button would report the final count. The index is
                    // into the trimmed list: with 12 values and maxVisibleValues 5, the first
                    // shown point passes 0 for the value stored at 7.
                    int index = i;
                    Button button = point.GetComponent<Button>();
                    // Points with no Button, or calls with no callback, are placed but do not
                    // react to clicks.
                    if (button != null && dataPointClickedCallback != null)
                    {
                        button.onClick.AddListener(() => dataPointClickedCallback(index));
                    }

                    points.Add(point);
                }

                shownDataPoints.Add(points);
            }

            if (legend != null)
            {
                legend.Refresh(datasets.Keys.ToList());
            }
        }

        /// <summary>
        /// Highlights the point at this index in every dataset and clears all others; an index
        /// outside the data clears every highlight.
        /// </summary>
        public void HighlightDataPoint(int index)
        {
            foreach (var points in shownDataPoints)
            {
                // Every point is set on each call, so the previous highlight is cleared without
                // being tracked; a dataset shorter than the index gets no highlight.
                for (int i = 0; i < points.Count; i++)
                {
                    if (i == index)
                    {
                        points[i].Highlight();
                    }
                    else
                    {
                        points[i].ClearHighlight();
                    }
                }
            }
        }

        private void ClearDataPoints()
        {
            foreach (var point in shownDataPoints.SelectMany(points => points))
            {
                // Destroy takes effect at the end of the frame, but clearing the lists now means
                // HighlightDataPoint no longer reaches these points.
                Destroy(point.gameObject);
            }

            shownDataPoints.Clear();
        }

        private static string Label<T>(Func<T, string> getLabel, T value)
        {
            return getLabel != null ? getLabel(value) : value.ToString();
        }

        private static void SetText(TextMeshProUGUI text, string value)
        {
            if (text == null)
            {
                return;
            }

            // A null or empty value hides the text object and leaves it with empty text.
            text.gameObject.SetActive(!string.IsNullOrEmpty(value));
            text.text = value ?? string.Empty;
        }
    }
}
