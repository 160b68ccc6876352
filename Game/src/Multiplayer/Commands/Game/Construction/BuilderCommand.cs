/*
 * Validates and runs one construction step over the network. Validate gets a builder for
 * BuildingItemId from the construction controller, rebuilds its state from Grabbed, GridPoint and
 * Azimuth, and picks the first evaluated action whose type matches ConstructionType. The command
 * counts as valid only when that action ends in an executable result. Run then executes the action
 * through the controller and rebuilds interlockings after any executable result. Validate fills
 * the builder and action fields that Run reads, so the two must be called in that order on the
 * same instance.
 */
using System.Linq;
using Game.Building;
using Game.Context;
using Mirror;
using Newtonsoft.Json;
using UnityEngine;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Construction
{
    using Debug = UnityEngine.Debug;

    /// <summary>
    /// The most important command for building stuff in the game.
    /// The command is evaluated during validation.
    /// If it is executable, it is directly executed after validation.
    /// If non-executable, the commander has to take care on syncing the situation to all clients and then on revalidating.
    /// </summary>
    [CommandName("builder")]
    public class BuilderCommand : AbstractCommand
    {
        /// <summary>
        /// The public fields form the wire payload, written and read in the same order by
        /// NetworkSerialize and NetworkDeserialize; both enums travel as a single byte.
        /// </summary>
        public ConstructionAction.Type ConstructionType;
        public ConstructionAction.Mode OperationMode;
        public Vector2 GridPoint;
        /// <summary>
        /// Validate reads it with a null-forgiving Value in the multi-stage continuation and finish
        /// modes, so it must be set for those modes or Validate throws.
        /// </summary>
        public Vector2? MultiStageOrigin;
        public string BuildingItemId;
        public IModelObject Grabbed;
        public float? Azimuth;
        /// <summary>
        /// Filled by Validate and used by Run, so Run depends on a prior successful Validate.
        /// </summary>
        private ConstructionAction action;
        private IBuilder builder;
        /// <summary>
        /// Stays null until Run captures it, so a NetworkSerialize call made after Run writes the
        /// grabbed object's name as it was before Execute.
        /// </summary>
        private string originalGrabbedName;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteByte((byte)ConstructionType);
            writer.WriteByte((byte)OperationMode);
            writer.WriteVector2(GridPoint);
            writer.WriteVector2Nullable(MultiStageOrigin);
            writer.WriteString(BuildingItemId);
            writer.WriteModelObjectRef(Grabbed, originalGrabbedName);
            writer.WriteFloatNullable(Azimuth);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            ConstructionType = (ConstructionAction.Type)reader.ReadByte();
            OperationMode = (ConstructionAction.Mode)reader.ReadByte();
            GridPoint = reader.ReadVector2();
            MultiStageOrigin = reader.ReadVector2Nullable();
            BuildingItemId = reader.ReadString();
            Grabbed = reader.ReadModelObjectRef<IModelObject>();
            Azimuth = reader.ReadFloatNullable();
        }

        public override bool Validate()
        {
            var builderTask = Ctx.Deps.ConstructionController.ProvideBuilder(Commander, BuildingItemId);
            // Wait blocks the calling thread until the builder is provided, which keeps Validate
            // synchronous.
            builderTask.Wait();
            builder = builderTask.Result;
            if (builder == null)
            {
                Debug.LogError("No builder found for: " + BuildingItemId + ")");
                return false;
            }

            // Grabbed could not be serialized for us, so simply initialize the object here.
            if (Grabbed != null)
            {
                builder.InitWith(Grabbed, GridPoint);
            }
            // Also set azimuth for directional point builders
            if (Azimuth.HasValue)
            {
                ((IDirectionalPointBuilder)builder).Azimuth = Azimuth.Value;
            }

            // Continuation and finish modes evaluate actions between MultiStageOrigin and
            // GridPoint through the connector interface, and other modes evaluate GridPoint alone;
            // action is null when no evaluated action matches ConstructionType.
            action = OperationMode is ConstructionAction.Mode.MultiStageContinuation or ConstructionAction.Mode.MultiStageFinish ?
                ((IConnectorConstructionWorker)builder).EvaluateConstructionActions(MultiStageOrigin!.Value, GridPoint).FirstOrDefault(a => a.ActionType == ConstructionType) :
                builder.EvaluateConstructionActions(GridPoint).FirstOrDefault(a => a.ActionType == ConstructionType);

            // The null-conditional on action makes a missing match return false rather than throw.
            return builder != null && action?.EventualResult.Executable == true;
        }

        public override void Run()
        {
            // Read before Execute, so the name cannot pick up changes that Execute makes.
            originalGrabbedName = Grabbed?.Name;
            // notifyTool is false here, and only the local commander reports the result to the
            // controller on the next line.
            var result = Ctx.Deps.ConstructionController.Execute(action, builder, GridPoint, notifyTool: false);
            if (IsLocalCommander) {
                Ctx.Deps.ConstructionController.OnConstructionActionExecuted(action, result, GridPoint);
            }
            else {
                // Otherwise, it could have deselected and re-selected our track object that is not off track.
                if (action.OperationMode is not ConstructionAction.Mode.MultiStageStart and not ConstructionAction.Mode.MultiStageContinuation) {
                    // The builder stays selected only between multi-stage steps, and is deselected
                    // after single steps and after a multi-stage finish.
                    builder.Deselect();
                }
            }

            if (result.Executable) {
                // Runs only when the result is executable, so a failed execution never triggers an
                // interlocking rebuild.
                new global::Game.Railroad.InterlockingBuilder().Build();
            }
        }

        public override string ToString() => $"{nameof(BuilderCommand)} gridPoint={GridPoint} buildingItemId={BuildingItemId} action={ConstructionType} operationMode={OperationMode} from={MultiStageOrigin} azimuth={Azimuth}";
    }
}
