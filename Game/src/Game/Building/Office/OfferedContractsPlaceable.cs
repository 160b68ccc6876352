/*
 * Nested placeable that shows a contract office's offered contracts as a stack of icon placeables.
 * Its contract list is the office's own Contracts list, so additions here and removals on accept
 * or reject change the office model directly. A sparse tick occasionally generates a contract on a
 * background task, registers it with the contract controller and places an icon for it. The last
 * icon's position is cached to locate where ghost icons go. Event subscriptions made in the
 * constructor are undone in Destroy, and the saved form refills the office's list and re-creates
 * the icons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DG.Tweening;
using Game.Contract;
using Game.GameIcons.CustomContract;
using Game.GameIcons.OfferedContract;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using static System.TimeSpan;

namespace Game.Building.Office
{
    abstract public class OfferedContractsPlaceable : AddressablePlaceable, IAutoPositionPlaceable, IGameTickReceiver
    {
        public List<IPlaceable> NestedPlaceables { get; } = new();

        private readonly IContractOfficePlaceable officePlaceable;

        /// <summary>
        /// Not a copy: this reads through to the office model's list, so Add and Remove here mutate
        /// ContractOffice.Contracts.
        /// </summary>
        protected List<Contract.Contract> contracts => officePlaceable.UntypedContractOffice.Contracts;

        private Vector3 lastPosition;
        
        /// <summary>
        /// Last computed ghosts-holder position. It is returned when the last icon's GameObject is
        /// gone, and cleared when that icon's contract leaves the list.
        /// </summary>
        private Vector3? lastGhostsHolderPosition;

        /// <summary>
        /// Game time of the last tick that passed every check. Only its Seconds component is
        /// compared.
        /// </summary>
        private TimeSpan previousExecution = Zero;

        /// <summary>
        /// Set by the saved-state Load after it has started icon placement itself, so a later
        /// PlaceObject does not place the icons a second time.
        /// </summary>
        private bool initializedFromLoad;

        abstract protected string IconGroup { get; }
        
        private AbstractContractIconPlaceable lastContractIconPlaceable;

        /// <summary>
        /// Fixed offset from the office's scaled grid point: 4.5 down and 62 right. For example, a
        /// scaled point of (100, 50, 0) gives (162, 45.5, 0).
        /// </summary>
        virtual public Vector3 PlacingPosition => (Game.Board.GameBoard.ScalePoint(Office.GridPoint) +
                     Vector3.down * 4.5f) + Vector3.right * 62f;

        public bool IsHovered => officePlaceable.IsHovered;

        /// <summary>
        /// New contracts need an attached station and room below MaxContractsNumber.
        /// </summary>
        private bool CanGenerateContracts => Office.Station != null && !LimitReached;

        public override bool Active => officePlaceable?.Active ?? false;
        public override bool ShouldBeInSavedMap => true;
        public Office Office => officePlaceable.UntypedOffice;

        abstract public int MaxContractsNumber { get; }

        public override bool ShouldBeSaved => true;
        public override Vector3 CurrentPosition => this.GameObject.transform.position;

        public int ContractsNumber => contracts.Count;
        
        public Vector3? GhostsHolderPosition
        {
            get
            {
                // Fills the cache lazily with the icon whose contract is the list's last entry.
                // SingleOrDefault throws if two icons hold that contract.
                if (lastContractIconPlaceable is null)
                {
                    lastContractIconPlaceable = Context.Ctx.Deps.PlaceableController
                        .GetPlaceablesOfType<AbstractContractIconPlaceable>()
                        .SingleOrDefault(placeable => Equals(placeable.Contract,
                                                      contracts.LastOrDefault()));
                }
                
                // With no icon, or with its GameObject destroyed (Unity's == null), this falls
                // back to the cached position, which stays null until one has been computed.
                if (lastContractIconPlaceable is null || lastContractIconPlaceable.GameObject == null)
                    return lastGhostsHolderPosition;

                // The holder sits one OffsetStep past the last icon, plus 2 up. For example, an
                // icon at (10,0,0) with step (0,-3,0) gives (10,-1,0).
                lastGhostsHolderPosition = lastContractIconPlaceable.GameObject.transform.position +
                                           lastContractIconPlaceable.OffsetStep + Vector3.up * 2f;
                return lastGhostsHolderPosition;
            }
        }

        public bool LimitReached => ContractsNumber >= MaxContractsNumber;

        protected OfferedContractsPlaceable(string uuid, IContractOfficePlaceable officePlaceable, List<Contract.Contract> contracts = null)
            : base("Assets/Prefabs/Placeables/Game Icons/Offered Contracts View.prefab", uuid)
        {
            this.officePlaceable = officePlaceable;

            // Seeds the list only when an office exists, since `contracts` resolves through it.
            if(contracts != null && officePlaceable != null)
                this.contracts.AddRange(contracts);
            
            // These handlers stay attached until Destroy removes them.
            Context.Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
            Context.Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
            Context.Ctx.Deps.EventManager.LocalizationChanged += OnLocalizationChanged;
        }
        
        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);
            // A fresh placement builds icons for the office's existing contracts. For a loaded
            // one, Load has already started that.
            if(!initializedFromLoad) PlaceContractIconsCoroutine();
        }

        private void PlaceContractIconsCoroutine()
        {
            Context.Ctx.Deps.PlaceableController.StartCoroutine(PlaceContractIcons().AsIEnumerator());
        }

        private async Task PlaceContractIcons()
        {
            // Creates icons one at a time, each awaited, over a copy so additions meanwhile don't
            // break enumeration. Null entries, which saved data can hold, are skipped.
            foreach (var contract in officePlaceable.UntypedContractOffice.Contracts.ToList())
            {
                if(contract != null)
                    await CreateOfferedContractIcon(contract);
            }
        }
        
        private async void OnLocalizationChanged(UnityEngine.Localization.Locale locale)
        {
            if (contracts.Count == 0) return;

            await UpdatePlaceablePositionLate();
        }

        private async Task UpdatePlaceablePositionLate()
        {
            // Defers one frame, then resets each of this office's icons to the current
            // PlacingPosition.
            await new WaitForUpdate();
            Context.Ctx.Deps.PlaceableController.GetPlaceablesOfType<AbstractContractIconPlaceable>()
                .Where(placeable => contracts.Contains(placeable.Contract))
                .ForEach(contractPlaceable => contractPlaceable.PlacingPosition = PlacingPosition);
        }

        /// <summary>
        /// Reject and accept only act on contracts in this office's list. They remove the contract
        /// and clear its icon bookkeeping.
        /// </summary>
        protected virtual void OnContractRejected(Contract.Contract contract, Game.Contract.ContractStatus oldstatus)
        {
            if(!contracts.Contains(contract))
                return;
            
            contracts.Remove(contract);
            OnContractIconRemoved(contract);
        }

        protected virtual void OnContractAccepted(Contract.Contract contract)
        {
            if(!contracts.Contains(contract))
                return;

            contracts.Remove(contract);
            OnContractIconRemoved(contract);
        }

        protected void OnContractIconRemoved(Contract.Contract contract)
        {
            // Drops the icon by reference equality. The cache is reset only when the removed
            // contract was the last icon's, so GhostsHolderPosition re-resolves against the new
            // last contract.
            NestedPlaceables.RemoveAll(placeable => placeable is AbstractContractIconPlaceable abstractContractIconPlaceable && abstractContractIconPlaceable.Contract == contract);
            if(lastContractIconPlaceable == null) return;
            if(!Equals(lastContractIconPlaceable.Contract, contract)) return;
            lastContractIconPlaceable = null;
            lastGhostsHolderPosition = null;
        }

        abstract protected Task<Contract.Contract> GenerateContract();

        /// <summary>
        /// Skips the tick if the view is inactive, generation is disabled, the game is not loaded,
        /// the level-start pause is on, the editor mode is active, any of three menus is open, or
        /// there is no station or no room. All of these checks run before the per-second check.
        /// </summary>
        public virtual void OnSparseFixedUpdate()
        {
            if(!Active)
                return;

            if (!Context.Ctx.Deps.ContractController.GenerationEnabled) return;
                
            if(!Context.Ctx.Deps.GameController.Loaded)
                return;

            if (Context.Ctx.Deps.GameController.PauseLevelStart) return;
                
            if(Context.Ctx.Deps.CurrentMode is Context.GameMode.Editor) return;
            if(Context.Ctx.Deps.MenuController.MainMenuShown || Context.Ctx.Deps.MenuController.SystemUpgradesShown || Context.Ctx.Deps.MenuController.ContractsShown) return;
                
            if(!CanGenerateContracts) return;

            // Only the seconds component is compared. For example, 00:01:05 and 00:02:05 both have
            // Seconds 5, so the later tick is skipped.
            if (Context.Ctx.Deps.GameControllers.TimeController.CurrentTime.Seconds == previousExecution.Seconds)
                return;

            previousExecution = Context.Ctx.Deps.GameControllers.TimeController.CurrentTime;
               
            // A 0.5% chance per tick that passes, so on average one attempt per 200 such ticks.
            if (UnityEngine.Random.value < 0.005)
                GenerateOfferedContract();
        }

        private async void GenerateOfferedContract()
        {
            // GenerateContract runs through Task.Run. A null result from AddWithManagerCheck means
            // nothing is added and no icon is made.
            var contract = await Task.Run(GenerateContract);
            contract = Context.Ctx.Deps.ContractController.AddWithManagerCheck(contract);
            if (contract != null) await AddOfferedContract(contract);
        }

        public async Task AddOfferedContract(Contract.Contract contract)
        {
            if (contract == null)
                return;
            
            // The contract joins the list before its icon exists, so ContractsNumber and
            // LimitReached count it immediately.
            contracts.Add(contract);
            await CreateOfferedContractIcon(contract);
        }

        protected async Task CreateOfferedContractIcon(Contract.Contract contract)
        {
            // Scheduler offices get a custom contract icon and all other offices an offered
            // contract icon. Both start at PlacingPosition, and the newest one becomes the cached
            // last icon.
            lastContractIconPlaceable = Office is SchedulerOffice.SchedulerOffice 
                ? new CustomContractIconPlaceable(null, contract, PlacingPosition, IconGroup) 
                : new OfferedContractIconPlaceable(null, contract, PlacingPosition, IconGroup);
            NestedPlaceables.Add(lastContractIconPlaceable);
            await Context.Ctx.Deps.PlaceableController.PlaceTask(lastContractIconPlaceable);
        }

        public override void Destroy()
        {
            Context.Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
            Context.Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
            Context.Ctx.Deps.EventManager.LocalizationChanged -= OnLocalizationChanged;
            
            base.Destroy();
        }

        /// <summary>
        /// Serialized form that keeps the office placeable reference and the contract references in
        /// order, including null entries.
        /// </summary>
        [Serializable]
        abstract public class SavedOfferedContractsPlaceable : SavedAddressablePlaceable
        {
            protected PlaceableController.SavedPlaceableReference officePlaceableReference;
            /// <summary>
            /// Load falls back to this field when officePlaceableReference is null.
            /// </summary>
            [Obsolete("Backward compatibility")] protected PlaceableController.SavedPlaceableReference dispatcherOfficePlaceableReference;
            public override int LoadingSequence => 1;

            protected readonly List<Game.Contract.Contract.SavedContractReference> contracts = new();

            protected SavedOfferedContractsPlaceable()
            {
            }

            protected SavedOfferedContractsPlaceable(OfferedContractsPlaceable offeredContractsPlaceable) : base(
                offeredContractsPlaceable)
            {
                // Finds the office placeable whose model is this view's office. SingleOrDefault
                // gives null when none is registered.
                var officePlaceable = Context.Ctx.Deps.PlaceableController
                    .GetPlaceablesOfType<IOfficePlaceable>()
                    .SingleOrDefault(placeable => placeable.UntypedOffice == offeredContractsPlaceable.Office);

                officePlaceableReference = new PlaceableController.SavedPlaceableReference(officePlaceable);

                foreach (var contract in offeredContractsPlaceable.contracts)
                {
                    if (contract != null)
                        contracts.Add(new Game.Contract.Contract.SavedContractReference(contract));
                    else
                        contracts.Add(null);
                }

                // Records the computed placing position, not the GameObject's current one.
                Position = offeredContractsPlaceable.PlacingPosition;
            }

            public override IPlaceable Load()
            {
                // Loads each reference and keeps null entries in place.
                var contracts = this.contracts.Select(contract => contract?.Load()).ToList();

                var officePlaceable =
                    (officePlaceableReference ?? dispatcherOfficePlaceableReference).GetLoaded<IContractOfficePlaceable>();
                
                // Replaces the office's list with the saved contracts. The office and its nested
                // view must already be loaded, because Single() throws when there is none or more
                // than one.
                if (officePlaceable.UntypedContractOffice.Contracts.Count != 0)
                {
                    officePlaceable.UntypedContractOffice.Contracts.Clear();
                }

                officePlaceable.UntypedContractOffice.Contracts.AddRange(contracts);
                var offeredItemsPlaceable = officePlaceable.NestedPlaceables.OfType<OfferedContractsPlaceable>().Single();
                offeredItemsPlaceable.PlaceContractIconsCoroutine();
                offeredItemsPlaceable.initializedFromLoad = true;
                // Returns null because the existing nested view is reused rather than a new
                // placeable being created.
                return null;
            }
        }
    }
}
