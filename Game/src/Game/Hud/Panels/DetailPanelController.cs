/*
 * Keeps one lazily created detail panel for each runtime type of displayed object. A type must
 * first be registered with an Addressables address. Showing an object hides every cached panel,
 * then either reuses the panel for that type or instantiates one asynchronously and hands it to
 * the configuration panel controller. Clear releases all instances and empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Controller;
using Game.Hud.Detail.NodePanel;
using Game.Railroad;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Utils;

namespace Game.Hud.Panels
{
	public class DetailPanelController : AbstractController, IDetailPanelController
	{
		/// <summary>
		/// Both maps are keyed by obj.GetType(), not by T, so a subclass needs its own registration
		/// and gets its own panel.
		/// </summary>
		private readonly Dictionary<Type, string> prefabAddresses = new Dictionary<Type, string>();
		private readonly Dictionary<Type, DetailPanel> detailPanels = new Dictionary<Type, DetailPanel>();

		[Header("Play Mode")]
		[SerializeField] private NodeDetailPanelsContainer nodeDetailPanelsContainerPlay;
		public Transform NodeDetailPanelsHolderPlay;
		public Transform OtherDetailPanelsHolderPlay;

		[Header("Edit Mode")]
		[Obsolete("Replaced by focus views and dedicated UI")]
		[SerializeField] private NodeDetailPanelsContainer nodeDetailPanelsContainerEditor;
		public Transform NodeDetailPanelsHolderEditor;
		public Transform OtherDetailPanelsHolderEditor;

		#region Public Methods

		public void RegisterPrefab(Type type, string prefabAddress)
		{
			prefabAddresses[type] = prefabAddress;
		}

		public T GetDetailPanel<T>() where T : DetailPanel
		{
			// Throws if more than one cached panel is a T, and returns null when none is.
			return detailPanels.Values.OfType<T>().SingleOrDefault();
		}

		public T GetDetailPanel<T>(object obj) where T : DetailPanel
		{
			// Throws when no panel has been created yet for the object's type.
			return detailPanels[obj.GetType()] as T;
		}

		/// <summary>
		/// Returns false, hiding nothing, for unregistered types or inactive nodes. A true result
		/// means the show has started; for a new panel the callback fires only after the
		/// asynchronous load.
		/// </summary>
		public bool ShowDetailPanel<T>(T obj, Action showFinishedCallback = null)
		{
			if (!prefabAddresses.ContainsKey(obj.GetType()))
			{
				return false;
			}
			if (obj is Node node && !node.Active)
			{
				return false;
			}

			foreach (var detailPanel in detailPanels.Values)
			{
				detailPanel.Hide();
			}

			if (!detailPanels.ContainsKey(obj.GetType()))
			{
				CreateDetailPanel(obj, showFinishedCallback);
			}
			else
			{
				Deps.UI.ConfigurationPanelController.ShowObjectConfigurationPanel(detailPanels[obj.GetType()], obj);
				showFinishedCallback?.Invoke();
			}

			return true;
		}

		public void CreateDetailPanel<T>(T obj, Action createFinishedCallback = null, bool showAfterCreate = true)
		{
			// An existing panel is neither shown nor hidden here; only the callback runs.
			if (detailPanels.ContainsKey(obj.GetType()))
			{
				createFinishedCallback?.Invoke();
				return;
			}

			AsyncUtils.InstantiateAsync(prefabAddresses[obj.GetType()], transform, handle =>
			{
				var newDetailPanel = handle.Result.GetComponent<DetailPanel>();
				detailPanels[obj.GetType()] = newDetailPanel;

				if (showAfterCreate)
				{
					Deps.UI.ConfigurationPanelController.ShowObjectConfigurationPanel(newDetailPanel, obj);
				}
				else
				{
					newDetailPanel.Hide();
				}

				createFinishedCallback?.Invoke();
			});
		}


		public void Clear()
		{
			foreach (var detailPanel in detailPanels.Values)
			{
				Addressables.ReleaseInstance(detailPanel.gameObject);
			}
			detailPanels.Clear();
		}
		#endregion
	}
}
