/*
 * Places and maintains the map icon for a single passenger travel. The icon follows the travel's
 * current platform, or else the train the travel rides, and its position and stacking direction
 * are recomputed at most once per frame. Icons sharing a GroupId are stacked by a
 * PlaceableStackingGroup, which uses OffsetNormal, OffsetStep and StackSortingOrder to spread them
 * out. Train arrival, train disposal, contract and schedule events are forwarded to the Travel.
 * The constructor subscribes these handlers and Destroy removes the same set, so the two lists
 * must be changed together. TravelView reads this class every frame, and SavedTravelPlaceable
 * restores it by the travel's Uuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Building.SurveyOffice;
using Game.Contract;
using Game.Context;
using Game.GameIcons.Demand;
using Game.Hud;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;

namespace Game.TransportDemand
{
    using Time = UnityEngine.Time;

    public class TravelPlaceable : AddressablePlaceable, IAutoPositionPlaceable, IStackingPlaceable
    {
        public Vector3 PlacingPosition => GetPlacingPosition();
        public Travel Travel { get; }
        public override bool ShouldBeSaved => true;

        /// <summary>
        /// Returned whenever a new position cannot be computed, such as a boarded train whose view
        /// sits at the local origin; before any computation it is Vector3.right.
        /// </summary>
        private Vector3 lastKnownPlacingPosition = Vector3.right;
        private Vector3 offsetInGroup = Vector3.zero;
        private Vector3 lastKnownOffsetNormal = Vector3.zero;
        /// <summary>
        /// These frame stamps start at 0, so on frame 0 both cached values are returned before
        /// anything has been computed.
        /// </summary>
        private int cachedPlacingPositionFrame = 0;
        private int cachedOffsetNormalFrame = 0;
        public bool Highlighted = false;
        public string ShownIcon => TransportDemandsController.GetIconCode(Travel);

        public Color IconColor
        {
            get
            {
                if (Highlighted) return Ctx.Deps.Colors.ContentHighlightColor;
                return Ctx.Deps.TransportDemandsController.GetIconColor(Travel.Status);
            }
        }

        /// <summary>
        /// On a platform the icon sorts at 85, otherwise at 202, so it draws above platform icons
        /// while riding a train; TravelView adds SortingOrderByIndexInGroup on top of this.
        /// </summary>
        public int SortingOrder
        {
            get
            {
                if (Travel.CurrentPlatform == null)
                {
                    return 202;
                }
                return 85;
            }
        }

        public PlaceableStackingGroup Group { get; set; }
        public bool Visible { get; set; }

        public Vector3 OffsetInGroup
        {
            get => offsetInGroup;
            set => offsetInGroup = value;
        }

        public int OffsetInGroupIndex { get; set; }

        /// <summary>
        /// This is true only while icon stacking is switched off in the interface settings and the
        /// game is in neither Building nor Buying mode.
        /// </summary>
        public bool AlwaysExpanded
        {
            get
            {
                if (!Ctx.Deps.InterfaceController.GameIconsStacking)
                {
                    var gameMode = Ctx.Deps.GameController.CurrentGameMode;
                    return gameMode != GameController.GameMode.Building && gameMode != GameController.GameMode.Buying;
                }

                return false;
            }
        }

        /// <summary>
        /// The spacing between stacked icons depends on the stacking direction: 15 when diagonal,
        /// 25 when vertical and 20 when horizontal. For example, a horizontal normal (1,0,0) gives
        /// a step of (20,0,0).
        /// </summary>
        public Vector3 OffsetStep
        {
            get
            {
                if (IsGroupedDiagonally)
                {
                    return OffsetNormal * 15f;
                }

                if (IsGroupedVertically)
                {
                    return OffsetNormal * 25f;
                }

                return OffsetNormal * 20f;
            }
        }

        /// <summary>
        /// Both of these read OffsetNormal, which is recomputed once per frame, so the stacking
        /// direction can change as a train turns.
        /// </summary>
        private bool IsGroupedDiagonally => OffsetNormal.x != 0f && OffsetNormal.y != 0f;

        private bool IsGroupedVertically => OffsetNormal.x == 0f && OffsetNormal.y != 0f;

        public Vector3 OffsetNormal => GetOffsetNormal();

        /// <summary>
        /// The group key falls back from platform name, to train reporting number, to the origin
        /// name plus " travel". OnTrainArrivedToStation compares it before and after the travel
        /// moves so that it can re-group the icon.
        /// </summary>
        public string GroupId => Travel.CurrentPlatform?.Name ?? Travel.CurrentTrain?.ReportingNumber ?? Travel.TransportDemand.Origin.Name + " travel";

        /// <summary>
        /// Building and Buying modes override both highlight and AlwaysExpanded and keep the group
        /// collapsed.
        /// </summary>
        public bool RequiresGroupToBeExpanded => (Highlighted || AlwaysExpanded) && Ctx.Deps.GameController.CurrentGameMode is not GameController.GameMode.Building and not GameController.GameMode.Buying;

        /// <summary>
        /// The arrival time of the current section is converted to whole seconds, with 0 when there
        /// is no section. For example, an arrival at 1h30m gives 5400, and CompareTo orders stacked
        /// icons by this value.
        /// </summary>
        public long StackSortingOrder => (int)(Travel.CurrentSection?.Arrival.TotalSeconds ?? 0);

        public int SortingOrderByIndexInGroup { get; set; }

        public bool DemandHighlighted { get; private set; }

        /// <summary>
        /// Every handler subscribed here is unsubscribed in Destroy.
        /// </summary>
        public TravelPlaceable(Travel travel) : base("Assets/Prefabs/TransportDemands/Travel.prefab")
        {
            Travel = travel;

            Ctx.Deps.EventManager.TrainArrivedToStation += OnTrainArrivedToStation;
            Ctx.Deps.EventManager.InterfaceConfigurationChanged += OnStackingStateChanged;
            Ctx.Deps.EventManager.InteractionModeChanged += OnStackingStateChanged;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainDisposed, OnTrainDisposed);
            Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
            Ctx.Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
        }

        /// <summary>
        /// Marks the travel as shown on the board once the object is placed; Destroy clears the
        /// flag again.
        /// </summary>
        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);
            Travel.OnBoard = true;
        }

        /// <summary>
        /// Picks the unit direction in which grouped icons spread out, based on the platform's
        /// track azimuth or the rotation of the train's first board vehicle. The default is
        /// Vector3.right, which is horizontal stacking.
        /// </summary>
        private Vector3 GetOffsetNormal()
        {
            // This is a per-frame cache, because OffsetStep, IsGroupedDiagonally and
            // GetPlacingPosition each read this value several times per frame.
            if (Time.frameCount == cachedOffsetNormalFrame)
            {
                return lastKnownOffsetNormal;
            }

            cachedOffsetNormalFrame = Time.frameCount;
            var finalOffsetNormalValue = Vector3.right;

            if (Travel.CurrentPlatform != null)
            {
                var track = (Track)Travel.CurrentPlatform.Connection;
                var offsetPosition = Travel.CurrentPlatform.BelongsTo.GridPoint;
                float azimuthAngle = track.BendingLine.AzimuthAt(offsetPosition);
                // An east or west track (67.5–112.5° or 247.5–292.5°) keeps the default right
                // normal, so icons stack horizontally.
                var isEast = azimuthAngle > 67.5f && azimuthAngle <= 112.5f;
                var isWest = azimuthAngle >= 247.5f && azimuthAngle <= 292.5f;

                // North or south tracks stack vertically (0,1). Any other azimuth falls to a
                // diagonal band; for example, 30° gives (1,1) and 200° gives (-1,-1).
                if (!isEast && !isWest)
                {
                    var isNorth = azimuthAngle > 337.5f && azimuthAngle <= 360f || azimuthAngle >= 0f && azimuthAngle <= 22.5f;
                    var isSouth = azimuthAngle > 157.5f && azimuthAngle <= 202.5f;

                    if (isNorth || isSouth)
                    {
                        finalOffsetNormalValue.x = 0f;
                        finalOffsetNormalValue.y = 1f;
                    }
                    else if (azimuthAngle < 45.1f)
                    {
                        finalOffsetNormalValue.x = 1f;
                        finalOffsetNormalValue.y = 1f;
                    }
                    else if (azimuthAngle < 135.1f)
                    {
                        finalOffsetNormalValue.x = 1f;
                        finalOffsetNormalValue.y = -1f;
                    }
                    else if (azimuthAngle < 225.1f)
                    {
                        finalOffsetNormalValue.x = -1f;
                        finalOffsetNormalValue.y = -1f;
                    }
                    else
                    {
                        finalOffsetNormalValue.x = -1f;
                        finalOffsetNormalValue.y = 1f;
                    }
                }
            }
            else if (Travel.CurrentTrain != null)
            {
                // With no board train view, the previous frame's normal is reused. With a view but
                // no vehicles, the default right normal is kept.
                if (Travel.CurrentTrain.BoardTrain == null)
                {
                    finalOffsetNormalValue = lastKnownOffsetNormal;
                }
                else if (Travel.CurrentTrain.BoardTrain.boardVehicles.Count > 0)
                {
                    var rotation = Travel.CurrentTrain.BoardTrain.boardVehicles[0].transform.eulerAngles.z;
                    // Rotations near 0° or 180° count as horizontal and keep the right normal.
                    // Near 90° or 270° the stacking is vertical, and other angles map to diagonals
                    // that are mirrored relative to the platform case; for example, 100° gives
                    // (-1,1).
                    var isHorizontal = rotation > 337.5f && rotation <= 360f || rotation >= 0f && rotation <= 22.5f || rotation > 157.5f && rotation <= 202.5f;

                    if (!isHorizontal)
                    {
                        if (rotation > 67.5f && rotation <= 112.5f || rotation > 247.5f && rotation <= 292.5f)
                        {
                            finalOffsetNormalValue.x = 0f;
                            finalOffsetNormalValue.y = 1f;
                        }
                        else if (rotation < 45.1f)
                        {
                            finalOffsetNormalValue.x = 1f;
                            finalOffsetNormalValue.y = 1f;
                        }
                        else if (rotation < 135.1f)
                        {
                            finalOffsetNormalValue.x = -1f;
                            finalOffsetNormalValue.y = 1f;
                        }
                        else if (rotation < 225.1f)
                        {
                            finalOffsetNormalValue.x = -1f;
                            finalOffsetNormalValue.y = -1f;
                        }
                        else
                        {
                            finalOffsetNormalValue.x = 1f;
                            finalOffsetNormalValue.y = -1f;
                        }
                    }
                }
            }

            lastKnownOffsetNormal = finalOffsetNormalValue;
            return finalOffsetNormalValue;
        }

        /// <summary>
        /// Computes the world anchor of the icon, which is the platform or board-train position
        /// shifted by a fixed amount chosen by the current stacking direction. The result is cached
        /// per frame in the same way as the offset normal.
        /// </summary>
        private Vector3 GetPlacingPosition()
        {
            if (Time.frameCount == cachedPlacingPositionFrame)
            {
                return lastKnownPlacingPosition;
            }

            cachedPlacingPositionFrame = Time.frameCount;

            if (Travel.CurrentPlatform != null)
            {
                var position = Travel.CurrentPlatform.Position;
                var track = (Track)Travel.CurrentPlatform.Connection;

                var offsetPosition = Travel.CurrentPlatform.BelongsTo.GridPoint;

                // Diagonal stacking picks the shift from the track azimuth. For example, an
                // azimuth of 30° moves the anchor 50 to the right and 10 down, while 100° or 200°
                // lifts it 55.
                if (IsGroupedDiagonally)
                {
                    var azimuthAngle = track.BendingLine.AzimuthAt(offsetPosition);
                    if (azimuthAngle < 45.1f)
                    {
                        position += Vector3.right * 50f;
                        position += Vector3.down * 10f;
                    }
                    else if (azimuthAngle < 135.1f)
                    {
                        position += Vector3.up * 55f;
                    }
                    else if (azimuthAngle < 225.1f)
                    {
                        position += Vector3.up * 55f;
                    }
                    else
                    {
                        position += Vector3.left * 50f;
                        position += Vector3.down * 10f;
                    }
                }
                else if (IsGroupedVertically)
                {
                    position += Vector3.right * 40f;
                }
                else
                {
                    position += Vector3.up * 35f;
                    position += Vector3.right * 50f;
                }

                lastKnownPlacingPosition = position;
                return lastKnownPlacingPosition;
            }
            else
            {
                if (Travel.CurrentTrain != null)
                {
                    // The train's view is used only when the train is on the board and its board
                    // object has moved away from the local origin; otherwise the last known
                    // position is kept.
                    if (Travel.CurrentTrain.OnBoard &&
                        Travel.CurrentTrain.BoardTrain != null &&
                        Travel.CurrentTrain.BoardTrain.transform.localPosition != Vector3.zero)
                    {
                        var position = Travel.CurrentTrain.BoardTrain.transform.localPosition;

                        if (IsGroupedDiagonally)
                        {
                            // Diagonal stacking nudges the anchor 3 sideways and 47 up or down
                            // according to the first vehicle's rotation; for example, 100° gives 3
                            // left and 47 down.
                            var rotation = Travel.CurrentTrain.BoardTrain.boardVehicles[0].transform.eulerAngles.z;

                            if (rotation < 45.1f)
                            {
                                position += Vector3.right * 3f;
                                position += Vector3.down * 47f;
                            }
                            else if (rotation < 135.1f)
                            {
                                position += Vector3.left * 3f;
                                position += Vector3.down * 47f;
                            }
                            else if (rotation < 225.1f)
                            {
                                position += Vector3.left * 3f;
                                position += Vector3.up * 47f;
                            }
                            else
                            {
                                position += Vector3.right * 3f;
                                position += Vector3.up * 47f;
                            }
                        }
                        else if (IsGroupedVertically)
                        {
                            // Vertical and horizontal stacking both mirror their shift according
                            // to whether the board train faces East.
                            position += Vector3.right * 30f;
                            if (Travel.CurrentTrain.BoardTrain.Direction == RailroadDirection.East)
                            {
                                position += Vector3.up * 35f;
                            }
                            else
                            {
                                position += Vector3.down * 35f;
                            }
                        }
                        else
                        {
                            position += Vector3.up * 30f;
                            if (Travel.CurrentTrain.BoardTrain.Direction == RailroadDirection.East)
                            {
                                position += Vector3.left * 30f;
                            }
                            else
                            {
                                position += Vector3.right * 30f;
                            }
                        }

                        lastKnownPlacingPosition = position;
                        return position;
                    }

                    // A train that is not yet usable keeps the icon where it last was, so the
                    // warning below is reached only with neither a platform nor a train.
                    return lastKnownPlacingPosition;
                }
            }

            Debug.LogWarning("travel icon position could not be determined from " + Travel.TransportDemand.Origin.Name + " to " + Travel.TransportDemand.Destination.Name);
            return Vector3.zero;
        }

        /// <summary>
        /// The group index sets the offset as a multiple of the step; for example, index 2 with a
        /// horizontal step gives (40,0,0).
        /// </summary>
        public void UpdateOffset()
        {
            OffsetInGroup = OffsetStep * OffsetInGroupIndex;
        }

        /// <summary>
        /// Runs for every train arrival, not only the travel's own train, and leaves the Travel to
        /// decide whether it is affected. Travel.Finish is checked first and again after
        /// disembarking, and a true result ends the handler before any embarking.
        /// </summary>
        private void OnTrainArrivedToStation(Train.Train train, StationVisit scheduledVisit)
        {
            // The key is captured before the travel changes platform or train, so that a move can
            // be detected afterwards.
            string prevGroupId = GroupId;
            if (Travel.Finish())
            {
                return;
            }

            if (Travel.DisembarkTrain(train, scheduledVisit))
            {
                if (Travel.Finish())
                {
                    return;
                }

                Travel.EmbarkTrainAtStation();
            }

            Travel.EmbarkTrain(train, scheduledVisit);
            // A travel that moved to a new platform or train is re-grouped, unless Destroy has
            // already run.
            if (GroupId != prevGroupId && !destroyed)
            {
                Ctx.Deps.PlaceableController.ChangeStackingPlaceableGroup(this);
            }
        }

        /// <summary>
        /// Regroups the icon, starts the view's fade animation and destroys the view after 5
        /// seconds, which matches the end of both sequences in TravelView.FadeOut (fade starts at 4
        /// and lasts 1).
        /// </summary>
        public void FadeOutAndDestroy()
        {
            Ctx.Deps.PlaceableController.ChangeStackingPlaceableGroup(this);
            if (BoardPlaceable != null)
            {
                ((TravelView)BoardPlaceable).FadeOut();
            }
            Destroy(5f);
        }

        /// <summary>
        /// Contract and schedule changes are not applied here; each handler queues the matching
        /// Travel update through TransportDemandsController.RecalculateOnBackgroundThread.
        /// </summary>
        private void OnContractAccepted(Contract.Contract contract)
        {
            Ctx.Deps.TransportDemandsController.RecalculateOnBackgroundThread(Travel.OnContractAccepted);
        }
        
        private void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> updatedVisits, TimeSpan? timeChanged)
        {
            Ctx.Deps.TransportDemandsController.RecalculateOnBackgroundThread(delegate { Travel.OnTrainScheduleChanged(train, updatedVisits); } );
        }
        
        private void OnContractRejected(Contract.Contract contract, ContractStatus status)
        {
            Ctx.Deps.TransportDemandsController.RecalculateOnBackgroundThread(Travel.OnContractRejected);
        }

        /// <summary>
        /// Unsubscribes exactly the handlers the constructor added and clears the highlight before
        /// the base teardown, then marks the travel as no longer on the board.
        /// </summary>
        public override void Destroy(float viewDestroyDelay)
        {
            Ctx.Deps.EventManager.TrainArrivedToStation -= OnTrainArrivedToStation;
            Ctx.Deps.EventManager.InterfaceConfigurationChanged -= OnStackingStateChanged;
            Ctx.Deps.EventManager.InteractionModeChanged -= OnStackingStateChanged;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainDisposed, OnTrainDisposed);
            Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
            Ctx.Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
            Highlighted = false;

            base.Destroy(viewDestroyDelay);
            Travel.OnBoard = false;
        }

        /// <summary>
        /// Triggered by interface configuration and interaction mode changes. The group can still
        /// be null here, so it is checked first.
        /// </summary>
        private void OnStackingStateChanged()
        {
            if (Group != null)
            {
                Group.CheckExpansion();
            }
        }

        /// <summary>
        /// Both highlight handlers call into Group without a null check, so they assume the icon
        /// has already been assigned to a group.
        /// </summary>
        public void OnDemandHighlighted()
        {
            Highlighted = true;
            Group.Expand();
        }

        public void OnDemandUnhighlighted()
        {
            Highlighted = false;
            Group.CheckExpansionWithDelay();
            DemandHighlighted = false;
        }

        /// <summary>
        /// Reacts only when the disposed train, passed as args[0], is the very train this travel
        /// rides, compared by reference. If Travel.Finish reports true, the icon is left alone;
        /// otherwise it is destroyed immediately.
        /// </summary>
        private void OnTrainDisposed(object[] args)
        {
            if (Travel.CurrentTrain == null)
            {
                return;
            }

            if(args[0] != Travel.CurrentTrain)
            {
                return;
            }

            if (Travel.Finish())
            {
                return;
            }

            Destroy();
        }

        /// <summary>
        /// Highlights this icon, expands its group and tells the matching demand icon. First
        /// requires a DemandIconPlaceable for the same TransportDemand to exist.
        /// </summary>
        public void PointerEntered()
        {
            Highlighted = true;
            Group.Expand();

            var demandIcon = Ctx.Deps.PlaceableController.GetPlaceablesOfType<DemandIconPlaceable>()
                .First(demandIcon => demandIcon.TransportDemand == Travel.TransportDemand);

            demandIcon.OnTravelHighlighted();
        }

        /// <summary>
        /// Reverses PointerEntered; collapsing is left to the group's delayed expansion check
        /// instead of happening at once.
        /// </summary>
        public void PointerExited()
        {
            Highlighted = false;
            Group.CheckExpansionWithDelay();

            var demandIcon = Ctx.Deps.PlaceableController.GetPlaceablesOfType<DemandIconPlaceable>()
                .First(demandIcon => demandIcon.TransportDemand == Travel.TransportDemand);

            demandIcon.OnTravelUnhighlighted();
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedTravelPlaceable(this);
        }

        public int CompareTo(IStackingPlaceable other)
        {
            return StackSortingOrder.CompareTo(other.StackSortingOrder);
        }

        /// <summary>
        /// The save state holds only the travel's Uuid, and loading looks the Travel up again
        /// rather than storing it.
        /// </summary>
        [Serializable]
        public class SavedTravelPlaceable : SavedPlaceableState
        {
            private readonly string travelRef;

            /// <summary>
            /// Loads in sequence 2, after the survey offices whose transport demands Load searches.
            /// </summary>
            public override int LoadingSequence => 2;

            private SavedTravelPlaceable() { }
            
            public SavedTravelPlaceable(TravelPlaceable travelPlaceable)
            {
                travelRef = travelPlaceable.Travel.Uuid;
            }

            /// <summary>
            /// Searches every travel of every demand in every survey office. Single requires
            /// exactly one travel with the saved Uuid.
            /// </summary>
            public override IPlaceable Load()
            {
                return new TravelPlaceable(Ctx.Deps.PlaceableController.GetPlaceablesOfType<SurveyOfficePlaceable>()
                    .SelectMany(p => p.Office.TransportDemands).SelectMany(td => td.Travels).Single(t => t.Uuid == travelRef));
            }
        }
    }
}
