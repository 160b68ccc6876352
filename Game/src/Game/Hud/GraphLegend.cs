/*
 * Rebuilds the legend from scratch. Each call destroys the entries it made before, then
 * instantiates one identifier per metadata item under the holder, in list order.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Hud {
    public class GraphLegend : MonoBehaviour {
        public GraphLegendDatasetIdentifier DatasetIdentifierPrefab;
        public Transform DatasetIdentifiersHolder;

        private List<GameObject> datasetIdentifiers = new List<GameObject>();

        public void Refresh(List<DatasetMetaData> datasetMetaData) {
            // Unity's Destroy is deferred to the end of the frame, so old entries still exist
            // briefly after Refresh returns.
            foreach (GameObject datasetIdentifier in datasetIdentifiers) {
                Destroy(datasetIdentifier);
            }
            datasetIdentifiers.Clear();

            datasetMetaData.ForEach(metaData => {
                var dsi = Instantiate(DatasetIdentifierPrefab, DatasetIdentifiersHolder);
                dsi.SetIdentifier(metaData.Name, metaData.Color);
                datasetIdentifiers.Add(dsi.gameObject);
            });
        }
    }
}
