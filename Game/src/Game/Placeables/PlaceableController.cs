/*
 * Central registry for board placeables. It creates their GameObjects, tracks every live placeable
 * in a list and a per-type index, groups stacking placeables by GroupId, and recycles views
 * through per-type pools. Placing runs PlaceTask, then GetGameObject (pool first, else async
 * load), then Place, which registers the placeable, calls PlaceObject, groups it and fires the
 * placed event; PlaceableDestroyed undoes the registration. Build mode switches are passed to
 * every placeable and start or stop a looping FMOD ambient. The nested classes save placeables as
 * a list of states and load them back in LoadingSequence order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FMOD.Studio;
using Game.Context;
using Game.Controller;
using Game.Placeables.Items;
using Game.TransportDemand;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Placeables
{
    using Time = UnityEngine.Time;

    public class PlaceableController : AbstractController, IPlaceableController
    {
        public static readonly float ZPosition = -10;

        public GameObject PlaceableHolder;
        GameObject IPlaceableController.PlaceableHolder => PlaceableHolder;
        public GameObject CanvasPlaceableHolder;

        /// <summary>
        /// Master list in placement order, used by the sparse tick, build mode switches and saving.
        /// </summary>
        private List<IPlaceable> placeables = new List<IPlaceable>();

        /// <summary>
        /// Keyed by exact runtime type, so a base or interface type has no entry unless something
        /// registered under it; GetPlaceablesOfType falls back to the full list in that case.
        /// </summary>
        private readonly Dictionary<Type, List<IPlaceable>> placeablesByType =
            new Dictionary<Type, List<IPlaceable>>();

        private Dictionary<string, PlaceableStackingGroup> groups = new Dictionary<string, PlaceableStackingGroup>();
        /// <summary>
        /// Pool queues are keyed by the type's name string, with one holder GameObject per key in
        /// poolHolders.
        /// </summary>
        private readonly Dictionary<string, Queue<BoardPlaceable>> placeablePool = new Dictionary<string, Queue<BoardPlaceable>>();
        private Dictionary<string, GameObject> poolHolders = new Dictionary<string, GameObject>();

        public FMODUnity.EventReference ConstructionAmbient;
        private EventInstance constructionAmbient;

        private IPlaceable placing;

        /// <summary>
        /// Passed to PlaceObject so a newly placed item starts in the current build mode.
        /// </summary>
        private bool inBuilding = false;

        protected override void Awake()
        {
            base.Awake();
            constructionAmbient = FMODUnity.RuntimeManager.CreateInstance(ConstructionAmbient);
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            // Each call visits only the indexes congruent to frameCount mod 10, e.g. frame 23
            // visits 3, 13, 23 and so on. FixedUpdate can run zero or several times in one
            // rendered frame, so a slice may be visited more than once or skipped.
            for(int i = Time.frameCount % 10; i < placeables.Count; i += 10)
            {
                if(placeables[i] is IGameTickReceiver tickReceiver)
                {
                    tickReceiver.OnSparseFixedUpdate();
                }
            }
        }

        public void Clear()
        {
            // Stops PlaceCoroutine runs still in progress on this component before the registry is
            // emptied.
            StopAllCoroutines();

            // ToList here is required because Destroy of the parent handles removing
            // its field-type references, so we'd fail otherwise
            foreach(IPlaceable placeable in placeables.ToList())
            {
                placeable.Destroy();
            }

            // The collections are emptied after the destroy calls whether or not each Destroy
            // reported back through PlaceableDestroyed.
            placeables.Clear();
            placeablesByType.Clear();

            foreach(PlaceableStackingGroup group in groups.Values)
            {
                group.Clear();
            }
            groups.Clear();

            // Pooled views are destroyed together with their holder objects, then the pool index
            // is dropped.
            foreach(GameObject placeableHolder in poolHolders.Values)
            {
                Destroy(placeableHolder);
            }
            poolHolders.Clear();

            placeablePool.Clear();
        }

        public void PlaceableDestroyed(IPlaceable placeable)
        {
            // Leaves the placeable out of group handling when no group exists for its GroupId.
            if(placeable is IStackingPlaceable stackingPlaceable && groups.ContainsKey(stackingPlaceable.GroupId))
            {
                groups[stackingPlaceable.GroupId].Remove(stackingPlaceable);
            }

            placeables.Remove(placeable);
            placeablesByType.GetValueOrDefault(placeable.GetType(), null)?.Remove(placeable);
        }

        public void ChangeStackingPlaceableGroup(IStackingPlaceable stackingPlaceable)
        {
            // Removes the placeable from every group because its old GroupId may differ from the
            // current one, then files it under the current id.
            foreach(PlaceableStackingGroup group in groups.Values)
            {
                group.Remove(stackingPlaceable);
            }

            PlaceInGroup(stackingPlaceable);
        }

        public BoardPlaceable GetFromPool(IPlaceable placeable)
        {
            string type = placeable.GetType().ToString();
            // Returns null when this type has no queue or an empty one; GetGameObject then loads a
            // fresh view.
            if(!placeablePool.ContainsKey(type) || placeablePool[type].Count == 0)
            {
                return null;
            }

            return placeablePool[type].Dequeue();
        }

        public void ReturnToPool(IPlaceable placeable, BoardPlaceable boardPlaceable)
        {
            string type = placeable.GetType().ToString();
            // The first return of a type creates its queue and a named holder object.
            if(!placeablePool.ContainsKey(type))
            {
                placeablePool[type] = new Queue<BoardPlaceable>();
                poolHolders[type] = new GameObject($"{type} Pool");
            }

            placeablePool[type].Enqueue(boardPlaceable);

            GameObject poolHolder = poolHolders[type];
            // The view is deactivated, moved under the holder and detached from its placeable so
            // it carries no stale link into its next use.
            boardPlaceable.gameObject.SetActive(false);
            boardPlaceable.transform.SetParent(poolHolder.transform);
            boardPlaceable.Placeable = null;
        }

        public bool IsAlignToGridPressed()
        {
            return true;
        }

        public async Task<GameObject> PlaceTask(IPlaceable placeable, Vector3 position, GameObject holder = null)
        {
            GameObject go = await GetGameObject(placeable, holder);
            Place(placeable, go, position);
            return go;
        }

        public Coroutine PlaceCoroutine(IPlaceable placeable, Vector3 position, GameObject holder = null)
        {
            // Runs the async placement as a coroutine on this component, so Clear's
            // StopAllCoroutines can stop it.
            return StartCoroutine(PlaceTask(placeable, position, holder).AsIEnumerator());
        }

        public async Task<GameObject> PlaceTask(IAutoPositionPlaceable placeable, GameObject holder = null)
        {
            return await PlaceTask(placeable, placeable.PlacingPosition, holder: holder);
        }

        public Coroutine PlaceCoroutine(IAutoPositionPlaceable placeable, GameObject holder = null)
        {
            return StartCoroutine(PlaceTask(placeable, holder).AsIEnumerator());
        }

        public void PlaceFromGameObject(IAutoPositionPlaceable placeable, GameObject prefab)
        {
            // Instantiates synchronously with no parent and skips the pool entirely; Place then
            // positions it.
            GameObject go = Instantiate(prefab);
            Place(placeable, go, placeable.PlacingPosition);
        }

        private void Place(IPlaceable placeable, GameObject go, Vector3 position)
        {
            // Registration happens before PlaceObject, so the placeable is already listed and
            // indexed by type while it sets itself up.
            placeables.Add(placeable);
            if(!placeablesByType.TryGetValue(placeable.GetType(), out List<IPlaceable> sameTypePlaceables))
            {
                sameTypePlaceables = new List<IPlaceable>();
                placeablesByType[placeable.GetType()] = sameTypePlaceables;
            }
            sameTypePlaceables.Add(placeable);

            placeable.PlaceObject(go, position: position, inBuilding);
            
            if(placeable is IStackingPlaceable stackingPlaceable)
            {
                PlaceInGroup(stackingPlaceable);
            }

            // The event fires last, after grouping, so listeners see the placeable fully
            // registered.
            Deps.EventManager.TriggerPlaceablePlaced(placeable, go);
        }

        private void PlaceInGroup(IStackingPlaceable stackingPlaceable)
        {
            // The first member of a GroupId creates the group; later members are added to it.
            // Either way the placeable's Group points at the stored group.
            if(!groups.ContainsKey(stackingPlaceable.GroupId))
            {
                PlaceableStackingGroup group = new PlaceableStackingGroup(stackingPlaceable);
                groups.Add(stackingPlaceable.GroupId, group);
            }
            else
            {
                PlaceableStackingGroup group = groups[stackingPlaceable.GroupId];
                group.Add(stackingPlaceable);
            }
            stackingPlaceable.Group = groups[stackingPlaceable.GroupId];
        }

        public void BuildModeOff()
        {
            foreach(IPlaceable placeable in placeables)
            {
                placeable.BuildModeOff();
            }

            inBuilding = false;

            // Fades the ambient out rather than cutting it.
            constructionAmbient.stop(STOP_MODE.ALLOWFADEOUT);
        }

        public void BuildModeOn()
        {
            foreach(IPlaceable placeable in placeables)
            {
                placeable.BuildModeOn();
            }

            inBuilding = true;

            constructionAmbient.start();
        }

        private void OnDestroy()
        {
            // Stops and releases the FMOD instance before Clear tears down the placeables.
            constructionAmbient.stop(STOP_MODE.ALLOWFADEOUT);
            constructionAmbient.release();
            Clear();
        }

        private async Task<GameObject> GetGameObject(IPlaceable placeable, GameObject holder)
        {
            // Parent priority: an explicit holder first, then the canvas holder for canvas
            // placeables, else the board holder.
            GameObject parent = holder != null ? holder : placeable.UsingCanvas ? CanvasPlaceableHolder : PlaceableHolder;
            GameObject go = null;

            if(placeable.ShouldBePooled)
            {
                go = GetFromPool(placeable)?.gameObject;
                if(go != null)
                {
                    // A reused view is moved from its pool holder to the new parent with its scale
                    // reset to 1. Its AbstractUiView children, inactive ones included, run
                    // FindParent again before the object is reactivated.
                    go.transform.SetParent(parent.transform);
                    go.transform.localScale = Vector3.one;
                    foreach(AbstractUiView uiView in go.GetComponentsInChildren<AbstractUiView>(true))
                    {
                        uiView.FindParent();
                    }
                    go.SetActive(true);
                }
            }

            if(go == null)
            {
                // Reached when pooling is off or the pool had nothing for this type.
                go = await placeable.GetGameObjectAsync(parent.transform);
            }

            return go;
        }

        /// <summary>
        /// Stores only the uuid. GetLoaded finds the live placeable of TPlaceable with that uuid,
        /// returning default when none exists and throwing if two share it.
        /// </summary>
        [Serializable]
        public class SavedPlaceableReference
        {
            private readonly string uuid;

            private SavedPlaceableReference() { }
            public SavedPlaceableReference(IPlaceable placeable)
            {
                uuid = placeable.Uuid;
            }

            public TPlaceable GetLoaded<TPlaceable>() where TPlaceable : IPlaceable
            {
                return Ctx.Deps.PlaceableController.GetPlaceablesOfType<TPlaceable>()
                    .SingleOrDefault(placeable => placeable.Uuid == uuid);
            }
        }

        [Serializable]
        public class SavedPlaceableController
        {
            private List<SavedPlaceableState> placeables = new List<SavedPlaceableState>();

            private SavedPlaceableController() { }

            public SavedPlaceableController(PlaceableController controller)
            {
                foreach(IPlaceable placeable in controller.placeables)
                {
                    // Play mode keeps placeables with ShouldBeSaved, Editor mode keeps those with
                    // ShouldBeInSavedMap, and any other mode saves every placeable.
                    switch(Ctx.Deps.CurrentMode)
                    {
                        case GameMode.Play:
                            if(!placeable.ShouldBeSaved)
                            {
                                continue;
                            }
                            break;
                        case GameMode.Editor:
                            if(!placeable.ShouldBeInSavedMap)
                            {
                                continue;
                            }
                            break;
                    }

                    placeables.Add(placeable.GetSavedState());
                }
            }

            public async Task Load(PlaceableController placeableController)
            {
                // Null states are dropped and the rest are sorted by ascending LoadingSequence;
                // OrderBy is stable, so equal keys keep their saved order.
                IOrderedEnumerable<SavedPlaceableState> sortedPlaceables =
                    placeables.Where(ObjectUtils.NotNull).OrderBy(savedPlaceable => savedPlaceable.LoadingSequence);

                foreach(SavedPlaceableState savedPlaceable in sortedPlaceables)
                {
                    IPlaceable placeable = savedPlaceable.Load();
                    if(placeable != null)
                    {
                        // Each placement is awaited before the next starts, so everything with a
                        // lower LoadingSequence is already registered when a later state loads.
                        await placeableController.PlaceTask(placeable, savedPlaceable.Position);
                    }
                }
            }
        }

        public IEnumerable<T> GetPlaceablesOfType<T>() where T : IPlaceable
        {
            // When T has its own entry, only placeables whose runtime type is exactly T are
            // scanned. Otherwise every placeable is checked with the type test.
            List<IPlaceable> placeablesToInspect = placeablesByType.GetValueOrDefault(typeof(T), placeables);

            for(int i = 0; i < placeablesToInspect.Count; i++)
            {
                IPlaceable placeable = placeablesToInspect[i];
                if(placeable is T typedPlaceable)
                    yield return typedPlaceable;
            }
        }

        public IEnumerable<T> GetModelObjectsOfType<T>() where T : class
        {
            // Placeables whose ModelObject of T is null are left out.
            return placeables.OfType<ModelObjectPlaceable>().Select(placeable => placeable.ModelObject<T>()).Where(modelObject => modelObject != null);
        }
    }

    // The integers are MessagePack union tags written into saved data to pick the subtype when
    // deserializing, so each tag must stay bound to the same saved type for existing saves to load
    // as that type.
    [Serializable]
    [MessagePack.Union(0, typeof(AddressablePlaceable.SavedAddressablePlaceable))]
    [MessagePack.Union(1, typeof(SpritePlaceable.SavedSpritePlaceable))]
    [MessagePack.Union(2, typeof(GameIcons.WaitingTrain.WaitingTrainIconPlaceable.SavedWaitingTrainIconPlaceable))]
    [MessagePack.Union(3, typeof(GameIcons.TrainReward.TrainRewardIconPlaceable.SavedRewardTrainIconPlaceable))]
    [MessagePack.Union(6, typeof(Building.DispatcherOffice.DispatcherOfficePlaceable.SavedDispatcherOfficePlaceable))]
    [MessagePack.Union(7, typeof(Building.DispatcherOffice.DispatcherOfficeOfferedContractsPlaceable.SavedDispatcherOfficeOfferedContractsPlaceable))]
    [MessagePack.Union(8, typeof(Building.ShuntingCircuit.ShuntingCircuitPlaceable.SavedShuntingCircuitPlaceable))]
    [MessagePack.Union(9, typeof(Building.ConductorOffice.ConductorOfficePlaceable.SavedConductorOfficePlaceable))]
    [MessagePack.Union(10, typeof(Building.ConductorOffice.ConductorOfficeOfferedContractsPlaceable.SavedConductorOfficeOfferedContractsPlaceable))]
    [MessagePack.Union(11, typeof(Building.PerpetualCircuit.PerpetualCircuitPlaceable.SavedPerpetualCircuitPlaceable))]
    [MessagePack.Union(12, typeof(Building.SurveyOffice.SurveyOfficePlaceable.SavedSurveyOfficePlaceable))]
    [MessagePack.Union(13, typeof(Building.SchedulerOffice.SchedulerOfficePlaceable.SavedSchedulerOfficePlaceable))]
    [MessagePack.Union(14, typeof(Building.SchedulerOffice.SchedulerOfficeOfferedContractsPlaceable.SavedSchedulerOfficeOfferedContractsPlaceable))]
    [MessagePack.Union(15, typeof(Building.SurveyOffice.TransportDemandsPlaceable.SavedTransportDemandsPlaceable))]
    [MessagePack.Union(17, typeof(TravelPlaceable.SavedTravelPlaceable))]
    public abstract class SavedPlaceableState
    {
        protected readonly string uuid;
        public Vector3 Position;

        public abstract IPlaceable Load();

        // States load in ascending order of this value; subtypes can override it to load after the
        // default of 0.
        public virtual int LoadingSequence => 0;

        protected SavedPlaceableState() { }
        // Captures the uuid and the current position that Load uses for placement.
        protected SavedPlaceableState(IPlaceable placeable)
        {
            uuid = placeable.Uuid;
            this.Position = placeable.CurrentPosition;
        }
    }
}
