/*
 * Models one passenger demand from an origin station. Randomize picks a weighted random
 * destination among stations within a routing-distance band, then builds and calculates an
 * Itinerary from NextInsertionTime. RecalculateItinerary and the contract and schedule handlers
 * update that itinerary. RefreshOverallStatus then derives the demand's status from whether the
 * itinerary is possible and from the last two travels, crediting the reward to the wallet once. A
 * nested serializable snapshot stores stations, timing, status, reward, itinerary and travels, and
 * Load rebuilds the demand from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Railroad;
using Game.Schedule;
using Game.Topology;
using Game.Train;
using Utils;

namespace Game.TransportDemand
{
	public class TransportDemand
	{
		public Station Origin { get; }
		public Station Destination { get; private set; }

		public TimeSpan Minute { get; }
		public bool LongHaul { get; private set; } // long-haul trips are by InterCity and Regional trains only

		public long Reward { get; private set; }
		public bool RewardPaid { get; private set; }
		
		public TimeSpan NextInsertionTime
		{
			get
			{
				TimeSpan currentTime = Ctx.Deps.GameControllers.TimeController.CurrentTime;
				
				// We add one hour so our planning is not affected by travels within the current hour, as they will never disappear.
				int minutesOffset = currentTime.Minutes < Minute.Minutes ? -1 : 0;
				// Example with Minute at :15: at 10:40, 40 is not below 15, so the offset is 0 and
				// the result is 10:15 + 1h = 11:15. At 10:05 the offset is -1, giving 9:15 + 1h =
				// 10:15.
				TimeSpan nextTime = new TimeSpan(currentTime.Days, currentTime.Hours + minutesOffset, Minute.Minutes, 0) + TimeSpan.FromHours(1);
				return nextTime;
			}
		}

		private TransportDemandStatus status;

		public TransportDemandStatus Status
		{
			get => status;
			private set
			{
				status = value;
				// Fires on every assignment, including the constructor and Load's object
				// initializer.
				Ctx.Deps.TransportDemandsController.FlagNumbersDirty();
			}
		}

		public Itinerary Itinerary { get; set; }
		public List<Travel> Travels { get; } = new List<Travel>();

		public TransportDemand(Station origin, TimeSpan minute)
		{
			Origin = origin;
			Minute = minute;
			// Starting NonDisclosed makes RecalculateItinerary, RefreshOverallStatus and the event
			// handlers return early until Randomize succeeds.
			Status = TransportDemandStatus.NonDisclosed;
		}

		public bool Randomize(float minDistance, float maxDistance, bool longHaul = false, bool? nonConnectedOnly = null)
		{
			// Get a candidate list of stations
			List<Station> candidateStations = CandidateStations(Origin, minDistance, maxDistance, longHaul).ToList();

			// true keeps only stations without a passenger contract, false keeps only those with
			// one, and null skips this filter.
			if (nonConnectedOnly != null)
			{
				candidateStations = candidateStations.Where(station => nonConnectedOnly == !station.HasPassengerContract).ToList();
			}

			// On failure the demand stays NonDisclosed with no Destination or Itinerary set.
			if (candidateStations.Count == 0) return false;

			// The returned index is chosen from the per-station weights computed in the same order
			// as candidateStations.
			int destinationIndex = RandomUtils.RouletteWheel(candidateStations
				.Select(station => (double) StationWeight(station, longHaul)).ToArray());

			Station destination = candidateStations[destinationIndex];

			Destination = destination;
			LongHaul = longHaul;

			Status = TransportDemandStatus.Unsatisfied;

			Itinerary = new Itinerary(Origin, Destination, LongHaul);

			// Flat reward, independent of the chosen destination or distance.
			Reward = 20000;

			RecalculateItinerary();
			return true;
		}

		private static int StationWeight(Station station, bool longHaul)
		{
			// Short-haul sums COMMUTER with URBAN, where a missing URBAN entry counts as 0.
			// Long-haul sums IC and REG.
			int weight = !longHaul ? station.Weights[TrainType.COMMUTER] + station.Weights.GetValueOrDefault(TrainType.URBAN) : station.Weights[TrainType.IC] + station.Weights[TrainType.REG];
			return weight;
		}

		public static bool IsStationEligible(Station from)
		{
			// Eligible only with some weight and at least one destination under 20 for short-haul
			// or under 60 for long-haul, both from a minimum of 0.
			return StationWeight(from, false) + StationWeight(from, true) > 0
			       && (CandidateStations(from, 0f, 20f, false).Any() ||
			           CandidateStations(from, 0f, 60f, true).Any());
		}

		private static IEnumerable<Station> CandidateStations(Station from, float minDistance, float maxDistance, bool longHaul)
		{
			return Ctx.Deps.StationRepository.GetStations().ToList()
				.Where(station => station != from)
				.Where(station => !longHaul || station.BorderStation) // for long-haul passengers, both ends are border stations
				.Where(station => StationWeight(station, longHaul) > 0)
				.Where(other =>
				{
					DistanceMatrix<Station>.RoutingResult distance = Ctx.Deps.TopologyRepository.GetCachedRouting(from, other);
					// The band is half-open, [minDistance, maxDistance). A null routing result
					// makes the lifted comparison false, so unreachable stations are dropped
					// before distance.Distance is read.
					return minDistance <= distance?.Distance && distance.Distance < maxDistance;
				});
		}

		public void RecalculateItinerary()
		{
			if (Status == TransportDemandStatus.NonDisclosed)
			{
				return; // If demand is non-disclosed, don't calculate the itinerary
			}

			if (Itinerary == null)
			{
				Itinerary = new Itinerary(Origin, Destination, LongHaul);
			}

			Itinerary.Calculate(NextInsertionTime);
			RefreshOverallStatus();
		}

		public void RefreshOverallStatus()
		{
			if (Status == TransportDemandStatus.NonDisclosed) return;
			TransportDemandStatus? lastStatus = Travels.LastOrDefault()?.Status;
			// Travels[^2] is the second-to-last travel; with fewer than two travels this stays
			// null.
			TransportDemandStatus? beforeLastStatus = Travels.Count < 2 ? null : Travels[^2].Status;

			// An impossible itinerary forces Unsatisfied even if earlier travels were fulfilled.
			if (!Itinerary.Possible)
			{
				Status = TransportDemandStatus.Unsatisfied;
			}
			else if (lastStatus == TransportDemandStatus.Fulfilled || beforeLastStatus == TransportDemandStatus.Fulfilled)
			{
				// Because the last travel can be a boat,
				// we assume the second to last travel is always going to be driven by a train
				TransportDemandStatus prevStatus = Status;
				Status = TransportDemandStatus.Fulfilled;
				bool madePayment = false;
				// RewardPaid keeps repeated refreshes from paying twice, while NotifyFulfilled is
				// still called each time, with madePayment telling whether this call paid.
				if (!RewardPaid)
				{
					Ctx.Deps.GameControllers.Wallet.Plus(Reward);
					RewardPaid = true;
					madePayment = true;
				}

				Ctx.Deps.TransportDemandsController.NotifyFulfilled(this, prevStatus, madePayment);
			}
			else
			{
				Status = TransportDemandStatus.FulfillingItineraryPlanned;
			}
		}

		public void OnContractAccepted()
		{
			if (Status == TransportDemandStatus.NonDisclosed) return;
			// Each handler does nothing while the demand is undisclosed or either end station is
			// inactive.
			if (Origin?.Active != true) return;
			if (!Destination.Active) return;

			// Status is only refreshed when the itinerary's possibility flips; other itinerary
			// changes leave Status as it was.
			bool wasPossible = Itinerary.Possible;

			Itinerary.OnContractAccepted(NextInsertionTime, 0, null);

			if (Itinerary.Possible != wasPossible)
			{
				RefreshOverallStatus();
			}
		}

		public void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> updatedVisits)
		{
			if (Status == TransportDemandStatus.NonDisclosed) return;
			if (Origin?.Active != true) return;
			if (!Destination.Active) return;

			bool wasPossible = Itinerary.Possible;
			Itinerary.OnTrainScheduleChanged(NextInsertionTime, 0, null, updatedTrain: train, updatedVisits: updatedVisits);

			if (Itinerary.Possible != wasPossible)
			{
				RefreshOverallStatus();
			}
		}

		public void OnContractRejected()
		{
			if (Status == TransportDemandStatus.NonDisclosed) return;
			if (Origin?.Active != true) return;
			if (!Destination.Active) return;

			bool wasPossible = Itinerary.Possible;
			Itinerary.OnContractRejected(NextInsertionTime, 0, null);

			if (Itinerary.Possible != wasPossible)
			{
				RefreshOverallStatus();
			}
		}


		[System.Serializable]
		public class SavedTransportDemand
		{
			private readonly SavedStationReference from;
			private readonly SavedStationReference to;
			private readonly TimeSpan minute;
			private readonly bool longHaul;
			private readonly TransportDemandStatus status;
			/// <summary>
			/// A missing stored reward loads as 0.
			/// </summary>
			private long? reward;
			private bool rewardPaid;
			private readonly Itinerary.SavedItinerary itinerary;
			private readonly List<Travel.SavedTravel> travels;

			private SavedTransportDemand() { }

			public SavedTransportDemand(TransportDemand transportDemand)
			{
				from = new SavedStationReference(transportDemand.Origin);
				to = new SavedStationReference(transportDemand.Destination);
				minute = transportDemand.Minute;
				longHaul = transportDemand.LongHaul;
				status = transportDemand.Status;
				reward = transportDemand.Reward;
				rewardPaid = transportDemand.RewardPaid;
				itinerary = new Itinerary.SavedItinerary(transportDemand.Itinerary);
				travels = transportDemand.Travels
					.Select(t => new Travel.SavedTravel(t))
					.ToList();
			}

			public TransportDemand Load()
			{
				// Status is set through the private setter, so loading also flags the controller's
				// numbers dirty. Destination and Itinerary can load as null; RecalculateItinerary
				// rebuilds a null Itinerary.
				var transportDemand = new TransportDemand(from.Load(), minute)
				{
					Destination = to?.Load(),
					LongHaul = longHaul,
					Status = status,
					Reward = reward ?? 0,
					RewardPaid = rewardPaid,
					Itinerary = itinerary?.Load()
				};
				// Travels are loaded after construction because each one is given the new demand
				// as its owner.
				transportDemand.Travels.AddRange(travels.Select(t => t.Load(transportDemand)));
				return transportDemand;
			}
		}
	}
}
