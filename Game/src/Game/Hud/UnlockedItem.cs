/*
 * Lists building items with their amounts. The list takes a dictionary of items to counts and
 * shows its keys as rows. For each row, it passes the matching count to an UnlockedItem, which
 * fills the localized name, icon glyph and amount text.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro; // TextMeshPro
using UnityEngine;
using Utils;
using Game.Building;
using Game.Building.Track;
using Game.Hud.LeftPanel;

namespace Game.Hud {
    public class UnlockedItem : AbstractListPanelItem<IBuildingItem> {
        [SerializeField]
        private TextMeshProUGUI itemIcon;
        [SerializeField]
        private TextMeshProUGUI itemIconShadow;
        [SerializeField]
        private TextMeshProUGUI itemAmount;
        [SerializeField]
        private TextMeshProUGUI itemType;

        private IBuildingItem buildingItem;
        public IBuildingItem BuildingItem {
            get => buildingItem;
            set {
                buildingItem = value;
                
                // Track items pass their research value, formatted by StringUtils.Kmph, as the
                // argument of the localized name. Other items use the name without arguments.
                if (buildingItem is TrackItem spawnerItem) {
                    buildingItem.Name.FillLocalizedString(text => {
                        itemType.text = text;
                    }, StringUtils.Kmph(spawnerItem.ResearchValue));

                } else {
                    buildingItem.Name.FillLocalizedString(text => {
                        itemType.text = text;
                    });
                }
                // Icon and shadow get the same font glyph.
                itemIcon.text = itemIconShadow.text = buildingItem.FontIcon;
                
            }
        }

        public void SetItem(IBuildingItem item, bool even, int amount) {
            // The base class stores the item and the even flag; the setter then fills in the name
            // and icon.
            base.SetItem(item, even);
            BuildingItem = item;
            itemAmount.text = amount.ToString();
        }

    }

    public class UnlockedItemList : AbstractListPanel<IBuildingItem, UnlockedItem> {
        [SerializeField]
        private UnlockedItem unlockedItemPrefab;
        [SerializeField]
        private List<IBuildingItem> shownItems;
        [SerializeField]
        private Dictionary<IBuildingItem, int> unlockedItems;

        protected override bool ManualLayout {
            get { return false; }
        }

        public void SetShownItems(Dictionary<IBuildingItem, int> items) {
            // Keeps the dictionary for amounts; rows appear in the dictionary's key enumeration
            // order.
            unlockedItems = items;
            shownItems = items.Keys.ToList();
        }

        protected override IList<IBuildingItem> GetItems() {
            return shownItems;
        }

        protected override UnlockedItem GetItemPrefab() {
            return unlockedItemPrefab;
        }

        protected override void SetItem(UnlockedItem panelItem, IBuildingItem item, bool evenItem) {
            // The amount is found by a linear search comparing keys by reference. First throws if
            // the item is not in the dictionary passed to SetShownItems.
            panelItem.SetItem(
                item,
                evenItem,
                amount: unlockedItems.First(buildingItem => buildingItem.Key == item).Value
            );
        }

    }
}
