/*
 * Extends the list panel with one sort column plus per-column text filters for rows of TItem.
 * Subclasses supply the default column and two dictionaries mapping each column to a sort key and
 * to a match test; SortAndFilterEnumerable applies them lazily to any item sequence. Sorting
 * buttons and input fields call ChangeOrder and SetFilter, which update the state, reset the sort
 * indicators and, when AutomaticUpdate is off, ask for a refresh. Clear drops all filters and
 * returns to ascending order on DefaultColumn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UIElements;
using UnityEngine;
using Utils;

namespace Game.Hud.LeftPanel {
	public abstract class AbstractSortedListPanel<TItem, TItemPanel, TColumns> : AbstractListPanel<TItem, TItemPanel>
		where TItemPanel: AbstractListPanelItem<TItem> {
		/// <summary>
		/// Active filter text per column; blank entries are removed rather than stored.
		/// </summary>
		protected Dictionary<TColumns, string> Filters = new Dictionary<TColumns, string>();

		protected TColumns Order;
		protected OrderDirEnum OrderDir;

		public enum OrderDirEnum { Asc, Desc }

		[Obsolete("Replaced with new UI element")]
		private SortingIcon[] icons;
		
		[SerializeField] private SortingButton[] sortingButtons;
		[SerializeField] private TMP_InputField[] filters;
		[Tooltip("(Optional) Sorting button corresponding with default sorted order column")]
		[SerializeField] private SortingButton sortingButtonDefaultOrder;

		protected abstract TColumns DefaultColumn { get; }

		protected abstract Dictionary<TColumns, Func<TItem, object>> OrderDictionary { get; }
		protected abstract Dictionary<TColumns, Func<TItem, string, bool>> FilterDictionary { get; }

		protected override void Awake() {
			base.Awake();
			icons = GetComponentsInChildren<SortingIcon>();
			// Serialized arrays take priority; only when left empty are they filled from child
			// components.
			if(sortingButtons.Count() == 0)
				sortingButtons = GetComponentsInChildren<SortingButton>();
			if(filters.Count() == 0)
				filters = GetComponentsInChildren<TMP_InputField>();
		}

		protected virtual void ClearFilters() {
			Filters.Clear();

			foreach (var filter in filters)
				filter.text = "";
		}

		protected IEnumerable<TItem> SortAndFilterEnumerable(IEnumerable<TItem> enumerable) {
			// If the current column has no sort key, the sequence comes back as given, with no
			// filters applied either.
			if(!OrderDictionary.ContainsKey(Order))
                return enumerable;

			if(OrderDir == OrderDirEnum.Asc)
				enumerable = enumerable.OrderBy(OrderDictionary[Order]);
			else
				enumerable = enumerable.OrderByDescending(OrderDictionary[Order]);

            if(Filters.Count > 0) {
				// Apply each filter
				foreach(var filterPair in Filters) {
					if(FilterDictionary.ContainsKey(filterPair.Key))
                        enumerable = enumerable.Where(item => FilterDictionary[filterPair.Key](item, filterPair.Value));
				}
            }

            return enumerable;
		}

		protected static void SwapOrderDir(ref OrderDirEnum orderDir) {
			if(orderDir == OrderDirEnum.Asc)
				orderDir = OrderDirEnum.Desc;
			else
				orderDir = OrderDirEnum.Asc;
		}

		private bool CheckEmptyFilter(TColumns column, string value) {
			if(StringUtils.IsNullEmptyOrWhiteSpace(value)) {
				Filters.Remove(column);
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Empty or whitespace-only text removes the column's filter; anything else adds or
		/// replaces it.
		/// </summary>
		protected void SetFilter(TColumns column, string text) {
			if(CheckEmptyFilter(column, text)) {
				if(!AutomaticUpdate)
					RefreshInMultipleFrames(true);
				return;
			}
			
			if(Filters.ContainsKey(column))
				Filters[column] = text;
			else
				Filters.Add(column, text);

			if(!AutomaticUpdate)
				RefreshInMultipleFrames(true);
		}

		[Obsolete("Replaced sortingIcon with new UI element")]
		protected void ChangeOrder(TColumns newOrder, SortingIcon icon) {
			// Clicking the current column flips direction; a new column starts ascending, e.g. Asc
			// on A, click A gives Desc, then click B gives Asc on B.
			if(Order.Equals(newOrder))
				SwapOrderDir(ref OrderDir);
			else {
				Order = newOrder;
				OrderDir = OrderDirEnum.Asc;
			}
			ResetIcons();

			if(OrderDir == OrderDirEnum.Asc)
				icon.Ascending();
			else
				icon.Descending();

			if(!AutomaticUpdate)
				RefreshInMultipleFrames(false);
		}
		
		protected void ChangeOrder(TColumns newOrder, SortingButton sortingButton) {
			if(Order.Equals(newOrder))
				SwapOrderDir(ref OrderDir);
			else {
				Order = newOrder;
				OrderDir = OrderDirEnum.Asc;
			}
			// Every indicator is cleared before the clicked one is set, so only one column shows a
			// direction.
			ResetIcons();

			if(OrderDir == OrderDirEnum.Asc)
				sortingButton.SortAscending();
			else
				sortingButton.SortDescending();

			if(!AutomaticUpdate)
				RefreshInMultipleFrames(false);
		}

		protected void ResetOrder() {
			Order = DefaultColumn;
			OrderDir = OrderDirEnum.Asc;

			ResetIcons();
			// The default column's button is optional; without it every button stays in None after
			// a reset.
			if(sortingButtonDefaultOrder != null)
				sortingButtonDefaultOrder.SortingButtonState = SortState.Ascending;

			if(!AutomaticUpdate)
				RefreshInMultipleFrames(false);
		}
		
		private void ResetIcons() {
			foreach(var sortingIcon in icons)
				sortingIcon.Default();
			foreach(var sortingButton in sortingButtons)
				sortingButton.SortingButtonState = SortState.None;
		}

		protected override void Clear() {
			base.Clear();
			
			ClearFilters();
			ResetOrder();
		}
	}
}
