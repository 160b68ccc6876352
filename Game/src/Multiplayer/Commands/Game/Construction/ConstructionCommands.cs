/*
 * Defines three networked construction commands. Each writes its fields in a fixed order and reads
 * them back in the same order. In BuildTrackCommand and BulldozerCommand, Validate resolves the
 * builder or bulldozer and the construction action and keeps them in private fields that Run uses,
 * so Validate has to run first. Run carries out the action through ConstructionController,
 * notifies the tool only for the local commander, and rebuilds interlockings when the result is
 * executable. BuyNodeCommand buys a node and, for the local commander, opens the upgrades menu
 * when the purchase check reports missing research.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Board.Build;
using Game.Building;
using Game.Building.Track;
using static Game.Buying;
using Game.Context;
using Game.Railroad;
using Mirror;
using UnityEngine;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Construction
{
	using Debug = UnityEngine.Debug;

	[CommandName("buildTrack")]
	public class BuildTrackCommand: AbstractCommand
	{
		/// <summary>
		/// Selects which builder ProvideBuilder returns.
		/// </summary>
		public string BuildingItemId;
		/// <summary>
		/// Only the first and last points are used, as the ends of the track to evaluate.
		/// </summary>
		public List<Vector2> Connector;
		public List<List<Vector2>> ConnectionsToBuild;
		public List<Tuple<Vector2, GridDirection>> PreexistingConnectionPoints;
		
		private ConstructionAction action;
		private TrackBuilder builder;

		public override void NetworkSerialize(NetworkWriter writer)
		{
			writer.WriteString(BuildingItemId);
			writer.WriteList(Connector);
			
			// Nested lists and the tuple list are written with a count in front so
			// NetworkDeserialize knows how many items to read back.
			writer.WriteInt(ConnectionsToBuild.Count);
			foreach (var connection in ConnectionsToBuild)
				writer.WriteList(connection);

			writer.WriteInt(PreexistingConnectionPoints.Count);
			foreach (var (gridPoint, connectedDirection) in PreexistingConnectionPoints)
			{
				writer.WriteVector2(gridPoint);
				// The direction travels as a nullable azimuth and is rebuilt on the other side
				// with GridDirection.AzimuthToDirection.
				writer.WriteFloatNullable(connectedDirection.GetAzimuth());
			}
		}
		
		public override void NetworkDeserialize(NetworkReader reader)
		{
			BuildingItemId = reader.ReadString();
			Connector = reader.ReadList<Vector2>();
			var connectionsCount = reader.ReadInt();

			ConnectionsToBuild = new List<List<Vector2>>();
			for (var i = 0; i < connectionsCount; i++)
				ConnectionsToBuild.Add(reader.ReadList<Vector2>());
			
			var preexistingPointsCount = reader.ReadInt();
			PreexistingConnectionPoints = new List<Tuple<Vector2, GridDirection>>();
			for (var i = 0; i < preexistingPointsCount; i++)
			{
				var gridPoint = reader.ReadVector2();
				var connectedDirection = GridDirection.AzimuthToDirection(reader.ReadFloatNullable());
				PreexistingConnectionPoints.Add(new Tuple<Vector2, GridDirection>(gridPoint, connectedDirection));
			}
		}
		
		public override bool Validate()
		{
			if (Connector.Count == 0)
				return false;

			// Blocks on .Result to get the builder synchronously.
			builder = (TrackBuilder) Ctx.Deps.ConstructionController.ProvideBuilder(Commander, BuildingItemId).Result;
			if (builder == null)
			{
				Debug.LogError("No builder found for: " + BuildingItemId + ")");
				return false;
			}

			// Evaluates actions between the first and last connector points and keeps the single
			// Build action; the command is valid only when that action's eventual result is
			// executable.
			action = builder.EvaluateConstructionActions(Connector.First(), Connector.Last())
				.Single(a => a.ActionType == ConstructionAction.Type.Build);
			
			return builder != null && action?.EventualResult.Executable == true;
		}
		
		public override void Run()
		{
			var point = Connector.First();
			var result = Ctx.Deps.ConstructionController.Execute(action, builder, point, notifyTool: false);
			// Ghosts are cleared on every client, but only the local commander's tool is notified.
			builder.ClearGhosts();
			if (IsLocalCommander)
				Ctx.Deps.ConstructionController.OnConstructionActionExecuted(action, result, point);
			
			if (result.Executable)
				new InterlockingBuilder().Build();
		}

		public override string ToString()
		{
			return "BuildTrackCommand connector=[" + string.Join(",", Connector) + "] buildingItemId=" + BuildingItemId;
		}
	}
	
	[CommandName("bulldozer")]
	public class BulldozerCommand: AbstractCommand
	{
		public ConstructionAction.Type ConstructionType;
		public ConstructionAction.Mode OperationMode;
		public Vector2 GridPoint;
		public Vector2? MultiStageOrigin;
		public Type ConstructionWorkerType;

		private ConstructionAction action;
		private IBulldozer bulldozer;

		public IModelObject Subject;
		
		private bool subjectIsNode;

		public override void NetworkSerialize(NetworkWriter writer)
		{
			// Both enums are sent as single bytes, so their values must fit in a byte to
			// round-trip.
			writer.WriteByte((byte) ConstructionType);
			writer.WriteByte((byte) OperationMode);
			writer.WriteVector2(GridPoint);
			writer.WriteVector2Nullable(MultiStageOrigin);
			writer.WriteType(ConstructionWorkerType);
			writer.WriteModelObjectRef(Subject);
		}

		public override void NetworkDeserialize(NetworkReader reader)
		{
			ConstructionType = (ConstructionAction.Type) reader.ReadByte();
			OperationMode = (ConstructionAction.Mode) reader.ReadByte();
			GridPoint = reader.ReadVector2();
			MultiStageOrigin = reader.ReadVector2Nullable();
			ConstructionWorkerType = reader.ReadType();
			Subject = reader.ReadModelObjectRef<IModelObject>();
		}

		public override bool Validate()
		{
			if (Subject == null)
				return false;
			
			// Finds the bulldozer from the grid point, worker type and subject; on other clients a
			// connector worker is not visualized.
			bulldozer = DelayedConstruction.ResolveBulldozer(GridPoint, ConstructionWorkerType, Subject);
			if (bulldozer == null)
			{
				Debug.LogError("No bulldozer found at: " + GridPoint);
				return false;
			}
			
			if (!IsLocalCommander)
			{
				if (bulldozer is IConnectorConstructionWorker cw)
					cw.Visualized = false;
			}

			// A mismatched subject only logs a warning, and validation goes on with the bulldozer
			// that was found.
			if (Subject != null && bulldozer.Bulldozed != Subject)
				Debug.LogWarning($"Other bulldozer found at {GridPoint} wanted {Subject} actual {bulldozer.Bulldozed}");

			// Multi-stage continuation and finish evaluate from MultiStageOrigin to GridPoint,
			// which needs an origin value and a connector worker; other modes evaluate at
			// GridPoint alone. Either way the first action of the requested type is used.
			action = OperationMode == ConstructionAction.Mode.MultiStageContinuation || OperationMode == ConstructionAction.Mode.MultiStageFinish
				? ((IConnectorConstructionWorker) bulldozer).EvaluateConstructionActions(MultiStageOrigin.Value, GridPoint).FirstOrDefault(a => a.ActionType == ConstructionType)
				: bulldozer.EvaluateConstructionActions(GridPoint).FirstOrDefault(a => a.ActionType == ConstructionType);
			
			var validated = action?.EventualResult.Executable == true;
			if (!validated)
				bulldozer.Deselect();
			
			return validated;
		}
		
		public override void Run()
		{
			var result = Ctx.Deps.ConstructionController.Execute(action, bulldozer, GridPoint, notifyTool: false);
			if (IsLocalCommander)
				Ctx.Deps.ConstructionController.OnConstructionActionExecuted(action, result, GridPoint);
			
			// The selection is kept after a multi-stage start so a later stage can continue from
			// it.
			if (action.OperationMode != ConstructionAction.Mode.MultiStageStart)
				bulldozer.Deselect();
			
			if (result.Executable)
				new InterlockingBuilder().Build();
		}
		
		public override string ToString()
		{
			return $"BulldozerCommand gridPoint={GridPoint} constructionWorkerType={ConstructionWorkerType} action={ConstructionType} operationMode={OperationMode} from={MultiStageOrigin} subject={Subject}";
		}
	}

	[CommandName("buyNodeCommand")]
	public class BuyNodeCommand : AbstractCommand
	{
		public Node Node;
		public bool PerformCheck;
		
		public override void NetworkSerialize(NetworkWriter writer)
		{
			writer.WriteModelObjectRef(Node);
			writer.WriteBool(PerformCheck);
		}

		public override void NetworkDeserialize(NetworkReader reader)
		{
			Node = reader.ReadModelObjectRef<Node>();
			PerformCheck = reader.ReadBool();
		}

		public override bool Validate()
		{
			return Node != null;
		}

		public override void Run()
		{
			// The check runs before BuyNode, so it reflects the state before the purchase; a node
			// that is not a Connection is passed as null.
			var validation = Ctx.Deps.GameControllers.BuyController.Buying.ConnectionBuyingAbilityCheck(Node as Connection);
			Ctx.Deps.GameControllers.BuyController.BuyNode(Node, PerformCheck);
			if (!IsLocalCommander)
				return;
			
			// Opens the next StationCount research item above the current researched value, or the
			// Autoblock item when auto-routing is missing.
			if (validation == ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT)
				Ctx.Deps.MenuController.ShowSystemUpgrades(
					Ctx.Deps.ResearchController.GetNextResearchItem(ResearchController.Research.StationCount,
						Ctx.Deps.ResearchController.ResearchedValue(ResearchController.Research.StationCount)));
			else if (validation == ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED)
				Ctx.Deps.MenuController.ShowSystemUpgrades(Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.Autoblock));
		}

		public override string ToString()
		{
			return $"BuyNodeCommand Node={Node} performCheck={PerformCheck}";
		}
	}
}
