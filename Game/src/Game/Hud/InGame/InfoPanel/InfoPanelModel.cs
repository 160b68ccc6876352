/*
 * Holds the state every info panel shares: where it sits (left edge, right edge or free on the
 * board), who opened it, and whether it is expanded, locked or draggable, plus its last board
 * position. Subclasses supply the view type, icon, capabilities and preferred location, and
 * produce a nested SavedInfoPanelModel snapshot that MessagePack can serialize. On load, a saved
 * subtype builds its model and calls LoadBase to copy the common fields back. Location changes go
 * through PanelMoved, and removal goes through RemovePanel, which hands the model to the UI's info
 * panel controller.
 */
using System;
using System.ComponentModel;
using Game.Context;
using MessagePack;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel
{
	public abstract class InfoPanelModel
	{
		/// <summary>
		/// Preferred is only a request made at construction time: the constructor resolves it to a
		/// concrete location, and PanelMoved rejects it.
		/// </summary>
		public enum PanelLocation
		{
			Preferred,
			Left,
			Right,
			Board,
		}

		public enum PanelOwnership
		{
			User,
			FocusView,
			Build
		}

		public abstract Type ViewType { get; }
		public bool Destroyed { get; private set; } = false;

		public PanelLocation CurrentPanelLocation { get; private set; }
		public PanelLocation OriginalPanelLocation { get; private set; }
		public PanelOwnership Ownership { get; set; }

		public bool PanelSettingsShown = false;

		private bool expanded;
		/// <summary>
		/// Assigning the value it already holds does nothing, so ExpandedStateChanged runs only on
		/// a real change.
		/// </summary>
		public bool Expanded
		{
			get => expanded;
			set
			{
				if (value == expanded)
					return;
				expanded = value;

				ExpandedStateChanged();
			}
		}

		public bool Locked { get; set; }

		public abstract bool HasHint { get; }
		public abstract bool HasSettings { get; }
		public abstract bool CanExpand { get; }
		public abstract string PanelIcon { get; }
		public abstract PanelLocation PreferredInstantiateLocation { get; }

		public virtual Vector3? PositionOnBoard { get; set; }
		public virtual bool Draggable { get; set; } = true;
		/// <summary>
		/// A single-instance panel is not shown a second time while one of its type is open.
		/// </summary>
		public virtual bool SingleInstance => false;

		protected InfoPanelModel(PanelLocation panelLocation, PanelOwnership panelOwnership = PanelOwnership.User)
		{
			OriginalPanelLocation = panelLocation;
			// A Preferred request is resolved through the subclass's PreferredInstantiateLocation,
			// while OriginalPanelLocation keeps the requested value, Preferred included.
			CurrentPanelLocation = panelLocation == PanelLocation.Preferred ? PreferredInstantiateLocation : panelLocation;
			PanelSettingsShown = false;
			// The expanded field already starts false, so this assignment takes the early return
			// and does not call ExpandedStateChanged.
			Expanded = false;
			Ownership = panelOwnership;
		}

		public virtual void Cleanup() { }

		protected virtual void ExpandedStateChanged()
		{
		}

		public void TogglePanelSettings()
		{
			PanelSettingsShown = !PanelSettingsShown;
		}

		public void RemovePanel()
		{
			// Destroyed is set before the controller is told, so anything that runs during removal
			// already sees the panel as destroyed.
			Destroyed = true;
			Ctx.Deps.UI.InfoPanelsController.RemoveInfoPanel(this);
		}

		/// <summary>
		/// Call to update the track model and save the new location to the command stack.
		/// </summary>
		/// <param name="newLocation"> New panel location. </param>
		public virtual void PanelMoved(PanelLocation newLocation)
		{
			// preferred is obtained by selecting the preferred location from the info panel itself when opening it.
			if (newLocation == PanelLocation.Preferred)
			{
				throw new InvalidEnumArgumentException("Dont use preferred here");
			}

			CurrentPanelLocation = newLocation;
		}

		/// <summary>
		/// MessagePack writes the integer key to mark which saved subtype was stored, so each
		/// existing key must stay paired with the same type for earlier data to load.
		/// </summary>
		[Union(0, typeof(Variants.ContractDetailModel.SavedContractDetailModel))]
		[Union(1, typeof(Variants.StationInfoPanelModel.SavedStationInfoPanelModel))]
		[Union(2, typeof(Variants.TasksInfoPanelModel.SavedTasksInfoPanelModel))]
		[Union(3, typeof(Variants.TrialTrainInfoPanelModel.SavedTrialTrainModel))]
		[Union(4, typeof(Mods.MusicPlayer.SavedMusicPlayerPanelModel))]
		[Serializable]
		public abstract class SavedInfoPanelModel
		{
			protected PanelLocation CurrentPanelLocation;
			protected PanelOwnership Ownership;
			protected Vector3? PositionOnBoard;

			protected bool Expanded;
			protected bool Locked;

			protected SavedInfoPanelModel() { }
			protected SavedInfoPanelModel(InfoPanelModel infoPanelModel)
			{
				CurrentPanelLocation = infoPanelModel.CurrentPanelLocation;
				Ownership = infoPanelModel.Ownership;
				PositionOnBoard = infoPanelModel.PositionOnBoard;
				Expanded = infoPanelModel.Expanded;
				Locked = infoPanelModel.Locked;
			}
			public abstract InfoPanelModel Load();

			/// <summary>
			/// Copies the five common fields onto a model built by Load; OriginalPanelLocation and
			/// PanelSettingsShown are not stored and keep their constructor values. Assigning
			/// Expanded as true here triggers ExpandedStateChanged.
			/// </summary>
			public void LoadBase(InfoPanelModel infoPanelModel)
			{
				infoPanelModel.CurrentPanelLocation = CurrentPanelLocation;
				infoPanelModel.Ownership = Ownership;
				infoPanelModel.PositionOnBoard = PositionOnBoard;
				infoPanelModel.Expanded = Expanded;
				infoPanelModel.Locked = Locked;
			}
		}
		public abstract SavedInfoPanelModel GetSavedState();
	}
}
