/*
 * Feeds the list panel with PenalizationLogEntries as its items and penalizationItemPrefab as the
 * row template, so each entry becomes one PenalizationItem row.
 */
using System.Collections.Generic;
using Game.Hud;
using UnityEngine;

namespace Game.Score {
    public class PenalizationList : AbstractListPanel<PenalizationLogEntry, PenalizationItem> {
        /// <summary>
        /// Hidden from the Inspector. GetItems returns this list itself, so its current contents
        /// are what the panel shows.
        /// </summary>
        [HideInInspector] public List<PenalizationLogEntry> PenalizationLogEntries;
        [SerializeField] private PenalizationItem penalizationItemPrefab;

        protected override IList<PenalizationLogEntry> GetItems() {
            return PenalizationLogEntries;
        }

        protected override PenalizationItem GetItemPrefab() {
            return penalizationItemPrefab;
        }
    }
}
