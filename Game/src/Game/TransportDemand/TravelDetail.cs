/*
 * Feeds the travel detail panel from a TravelDetailPlaceable. SetPlaceable stores the model,
 * clears the itinerary holder, writes the destination name once and runs a first refresh. After
 * that, Update calls UpdateData every frame. Each frame it sets the status icon and start time,
 * then shows either the destination-reached section or the time-left and overdue sections. The
 * itinerary rows are rebuilt only when the travel's section index differs from the one last drawn,
 * reusing a pool of row views.
 */
using System.Collections.Generic;
using Game.Placeables.Items;
using Game.Placeables;
using TMPro;
using UIElements.Layout;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.TransportDemand
{
    public class TravelDetail : BoardPlaceable
    {
        [Header("Titlebar")]
        [SerializeField] TransportDemandStatusIcon travelStatus;

        [SerializeField] TextMeshProUGUI destinationStationText;
        [SerializeField] FillRemainingSpace destinationFillSpace;

        [SerializeField] TextMeshProUGUI travelTimeLeft;
        [SerializeField] TextMeshProUGUI travelStartTime;

        [SerializeField] GameObject timeLeftSection;

        [SerializeField] TextMeshProUGUI travelTimeOverdue;
        [SerializeField] GameObject overdueSection;
        [SerializeField] GameObject destinationReachedSection;

        [Header("Itinerary")]
        [SerializeField] TravelItinerarySection itinerarySectionPrefab;
        [SerializeField] RectTransform ItineraryHolder;
        [SerializeField] GameObject noItineraryFound;

        TravelDetailPlaceable travelDetailPlaceable;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            // The cast throws InvalidCastException for any other placeable type, and both update
            // methods read this field, so it must be set before they run.
            travelDetailPlaceable = (TravelDetailPlaceable)placeable;

            // Destroys the previous children, but the section list still holds references to them,
            // and the last index is not reset here.
            ObjectUtils.DestroyChildren(ItineraryHolder);
            UpdateStaticData();
            UpdateData();
        }

        /// <summary>
        /// -1 matches no real section index, so the first UpdateData after construction always
        /// builds the itinerary rows.
        /// </summary>
        int lastActiveSectionIdx = -1;
        List<TravelItinerarySection> itinerarySections = new List<TravelItinerarySection>();

        void Update()
        {
            UpdateData();
        }

        /// <summary>
        /// This runs only from SetPlaceable and not every frame, because the destination name does
        /// not change with time.
        /// </summary>
        void UpdateStaticData()
        {
            destinationStationText.text = travelDetailPlaceable.DestinationStationName;
            destinationFillSpace.SetDirty();
        }

        void UpdateData()
        {
            travelStatus.SetStatus(travelDetailPlaceable.TravelStatus);
            travelStartTime.text = travelDetailPlaceable.TravelStartTime.TimeHHMM();
            if (travelDetailPlaceable.PassengerArrivedAtDestination)
            {
                timeLeftSection.SetActiveWithCheck(false);
                overdueSection.SetActiveWithCheck(false);
                destinationReachedSection.SetActiveWithCheck(true);
            }
            else
            {
                // TravelTimeLeft and TravelTimeOverdue are never both set, so at most one of these
                // sections shows; a next-window preview shows neither.
                timeLeftSection.SetActiveWithCheck(travelDetailPlaceable.TravelTimeLeft.HasValue);
                if (travelDetailPlaceable.TravelTimeLeft.HasValue)
                {
                    // Minutes are truncated, e.g. 4m59s shows as 4.
                    travelTimeLeft.text = $"{(int)travelDetailPlaceable.TravelTimeLeft.Value.TotalMinutes}";
                }

                overdueSection.SetActiveWithCheck(travelDetailPlaceable.TravelTimeOverdue.HasValue);
                if (travelDetailPlaceable.TravelTimeOverdue.HasValue)
                {
                    // The overdue span is already positive, so for example 90 seconds overdue
                    // shows as 1.
                    travelTimeOverdue.text = $"{(int)travelDetailPlaceable.TravelTimeOverdue.Value.TotalMinutes}";
                }
                destinationReachedSection.SetActiveWithCheck(false);
            }

            // Only refresh itinerary if actually changed to avoid distracting the user
            if (lastActiveSectionIdx == travelDetailPlaceable.CurrentSectionIdx)
                return;

            lastActiveSectionIdx = travelDetailPlaceable.CurrentSectionIdx;

            // This counts every section of the shown itinerary, not only those after the current
            // one, so each row is re-initialised whenever the index changes.
            int sectionsLeft = travelDetailPlaceable.ItinerarySections.Count;
            if (sectionsLeft == 0)
            {
                // The rows of an earlier itinerary are still hidden by the loop below, because
                // with zero sections every pooled view counts as extra.
                noItineraryFound.SetActiveWithCheck(true);
            }
            else
            {
                noItineraryFound.SetActiveWithCheck(false);

                for (int i = 0; i < sectionsLeft; i++)
                {
                    var section = travelDetailPlaceable.ItinerarySections[i];
                    // Section views are created lazily and reused; any extra views are hidden
                    // further down instead of being destroyed.
                    if (itinerarySections.Count - 1 < i)
                    {
                        var itinerarySectionInstance = Instantiate(itinerarySectionPrefab, ItineraryHolder);
                        itinerarySections.Add(itinerarySectionInstance);
                    }

                    itinerarySections[i].gameObject.SetActiveWithCheck(true);
                    itinerarySections[i].Init(travelDetailPlaceable.Travel, section, i);
                }
            }

            // This is never negative, because the loop above grows the pool to at least
            // sectionsLeft; for example, 5 pooled views and 3 sections hide views 3 and 4.
            int deactivateSectionsCount = itinerarySections.Count - sectionsLeft;
            for (int i = 0; i < deactivateSectionsCount; i++)
            {
                itinerarySections[sectionsLeft + i].gameObject.SetActiveWithCheck(false);
            }
        }
    }
}
