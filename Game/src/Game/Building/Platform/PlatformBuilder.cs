/*
 * Places platforms on tracks outside stations and links each to a station by platform number. A
 * new platform goes to the nearest station that has a grid point, while a relocated one keeps its
 * station and number. Evaluation caches the target track, the station and the next number, and
 * Build uses them, so evaluation must run first. A connector gizmo between the ghost and the
 * station is drawn during evaluation and reset on deselect.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Building.Platform
{
	using Track = Game.Railroad.Track;

	public class PlatformBuilder : Sensor.TrackAccessoryBuilder<Railroad.Platform, BoardPlatform, PlatformItem>
	{
		public Utils.CachedLocalizedString LsTooShort;
		public Utils.CachedLocalizedString LsNoStationFound;

		/// <summary>
		/// Set by point evaluation to the track under the cursor and read by Build as the
		/// platform's track.
		/// </summary>
		private Track modifiedTrack;
		/// <summary>
		/// The number the next platform will use, shown as the ghost's text.
		/// </summary>
		private int platformNum;

		/// <summary>
		/// Non-null only while an existing platform is being moved.
		/// </summary>
		private Railroad.Platform platformToRelocate;
		private Station station;


		public override bool HalfCell => true;

		protected override bool BuildableInStation => false;

		protected override bool BuildableOutsideStation => true;

		protected override Railroad.TrackAccessory.AccessoryType AccessoryType => Railroad.TrackAccessory.AccessoryType.Platform;

		protected override void EvaluatePointTopology(out bool canBuild, out Utils.CachedLocalizedString buildingMessage)
		{
			base.EvaluatePointTopology(out canBuild, out buildingMessage);
			if (!canBuild)
			{
				return;
			}

			if (!(ExpandedNode is Track track))
			{
				canBuild = false;
				buildingMessage = CantBuildByTopologyMessage;
				return;
			}

			modifiedTrack = track;

			//Check if the track has enough grid space
			if (modifiedTrack.GridLength < 2)
			{
				buildingMessage = LsTooShort;
				modifiedTrack = null;
				canBuild = false;
			}
			else
			{
				//Highlight the track for selection
				if (modifiedTrack.BoardTrack.State != VisualState.HighlightedForSelection)
				{
					modifiedTrack.BoardTrack.HighlightForSelection();
				}
			}
		}

		protected override void EvaluateTopology(out bool canBuildByTopology, out Utils.CachedLocalizedString buildingMessageByTopology)
		{
			base.EvaluateTopology(out canBuildByTopology, out buildingMessageByTopology);
			// Without any station (for a new platform, any station with a grid point) there is nothing
			// to link the platform to, so building is refused before GetNearestStation could run on an empty sequence.
			if (!Deps.StationRepository.GetStations().Any(s => platformToRelocate != null || s.GridPoint.HasValue))
			{
				canBuildByTopology = false;
				buildingMessageByTopology = LsNoStationFound;
				return;
			}

			// The number is recomputed only when the station changes, so repeated evaluations over
			// the same station reuse it.
			if (platformToRelocate != null)
			{
				if (station != platformToRelocate.Station) //At least once to assure platformNum is correct
				{
					station = platformToRelocate.Station;
					PrepareNextPlatformNumber();
				}
			}
			else
			{
				var nearestStation = GetNearestStation();
				if (station != nearestStation)
				{
					station = nearestStation;
					PrepareNextPlatformNumber();
				}
			}

			UpdateConnector();
		}

		private void UpdateConnector()
		{
			var ownBoardObject = GetOwnBoardObject();
			Vector3 platformPosition = Board.GameBoard.ScalePoint(GridPoint, 0.5f);
			Vector3? stationPosition = station?.GridPoint != null ?
				Board.GameBoard.ScalePoint((Vector2)station.GridPoint, 0.5f) :
				null;

			ownBoardObject.UpdateConnector(platformPosition, stationPosition);
		}

		[CanBeNull]
		private Station GetNearestStation()
		{
			// Aggregate keeps the closer of each pair; on equal distances the later station wins.
			// It throws on an empty sequence, which is why EvaluateTopology checks for stations
			// first.
			return Deps.StationRepository.GetStations()
				.Where(s => s.GridPoint.HasValue)
				.Aggregate((s1, s2) => lemniscate(s1) < lemniscate(s2) ? s1 : s2);

			float lemniscate(Station s)
			{
				return (((Vector2) s.GridPoint) - GridPoint).magnitude;
			}

		}

		protected override IModelObject Build()
		{
			Debug.LogFormat("Placing platform: {0}", GridPoint);

			// The target track's accessories are removed, unless a relocated platform stays on its
			// own track.
			if ((platformToRelocate == null) || (platformToRelocate.Station.Tracks[platformToRelocate.StationNumber] != modifiedTrack))
			{
				GameBoard.RemoveTrackAccessories(modifiedTrack);
			}

			var platform = (Railroad.Platform)base.Build();
			platform.StationNumber = platformNum;
			// A new platform is linked and announced as built; a relocated one gets the new grid
			// point, is linked again and announced as relocated with its old and new tracks.
			if (platformToRelocate == null) //newly built platform
			{
				LinkPlatformToStation(platform);
				Deps.EventManager.TriggerPlatformBuilt(platform);
			}
			else //relocated platform
			{
				Track oldTrack = platformToRelocate.Station.Tracks[platformToRelocate.StationNumber];

				platform.GridPoint = GridPoint;

				LinkPlatformToStation(platform);
				// The old track loses its sink only when the platform actually left it.
				if (oldTrack != modifiedTrack)
					Deps.GameBoard.RemoveSinkIfFound(oldTrack);

				Deps.EventManager.TriggerPlatformRelocated(platform, oldTrack, modifiedTrack);
				platformToRelocate = null;
			}

			station ??= GetNearestStation();

			// Computes the number for the next platform, which skips the number just taken now
			// that the track is in the station's map.
			PrepareNextPlatformNumber();
			platform.BoardObject.Refresh();
			return platform;
		}

		private void LinkPlatformToStation(Railroad.Platform platform)
		{
			// Tracks maps platform number to track, so an existing number is replaced by the new
			// track.
			station.Tracks[platformNum] = modifiedTrack;
			platform.Station = station;

			if (station.StationSign != null)
				station.StationSign.SignEnabled = station.Tracks.Values.Any(t => t.Active);
		}

		public override void InitWith(IModelObject initializer, Vector2 at)
		{
			// Only a platform starts a relocation; any other initializer is ignored.
			if (initializer is Railroad.Platform platform)
			{
				platformToRelocate = platform; //Is relocation
			}
		}

		private void PrepareNextPlatformNumber()
		{
			if (platformToRelocate != null)
			{
				platformNum = platformToRelocate.StationNumber;
			}
			else
			{
				// Takes the smallest free number from 1 upward. Keys 1, 2 and 4 give 3; keys 1 and
				// 2 give 3; no tracks give 1.
				int next = 1;
				if (station.Tracks.Count > 0)
				{
					for (int i = 1; i <= station.Tracks.Keys.Max() + 1; i++)
					{
						if (station.Tracks.Keys.Any(key => key == i)) continue;
						next = i;
						break;
					}
				}

				platformNum = next;
			}

			GetOwnBoardObject().BoardObjectAnimator.GhostText.SetText(platformNum.ToString());
		}

		protected override System.Collections.Generic.ISet<Node> GetExpandedNodes()
		{
			// The set holds the track at the cursor, or a single null when there is no track.
			return new System.Collections.Generic.HashSet<Node>{GameBoard.GetObject<BoardTrack>(GridPoint)?.Track};
		}

		public override void Deselect()
		{
			base.Deselect();
			GetOwnBoardObject().UpdateConnector(Vector3.zero, null); //Reset temporary gizmo

			// Clearing the station makes the next evaluation see a station change and compute the
			// number again.
			platformToRelocate = null;
			station = null;
		}

		/// <summary>
		/// Platforms cost nothing and take or refund no items.
		/// </summary>
		public override int? AmountToPay => 0;

		public override Tuple<IBuildingItem, int> ItemsToBuy => null;

		public override Tuple<IBuildingItem, int> ItemsToRefund => null;
	}
}
