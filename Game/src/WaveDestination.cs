/*
 * One pooled row in a contract's schedule display, which picks a layout from where its station
 * visit sits in the schedule. SetDestination resets every layout, colors the stop indicator from
 * the station's sign, and turns on the first, last, middle or omitted layout. In minimal mode with
 * more than three visits, only the third visit shows among the middle ones, and the other middle
 * rows deactivate. Hovering the row shows the station sign.
 */
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Hud;
using Game.Railroad;
using Game.Schedule;
using Pool;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WaveDestination : PooledObject, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private StationSignUi stationSign;

    [Header("Layouts")]
    [SerializeField] private GameObject layoutFirstDestination;
    [SerializeField] private GameObject layoutLastDestination;
    [SerializeField] private GameObject layoutOmittedDestination;
    [SerializeField] private GameObject layoutMiddleDestination;
    [SerializeField] private Image stopIndicatorColor;
    [SerializeField] private GameObject stopIndicator;

    [Space]
    [SerializeField] private bool showMinimalSchedule;

    private void Awake()
    {
        stationSign.Hide();
        ResetDestination();
    }

    public void SetDestination(StationVisit stationVisit, Contract contract)
    {
        ResetDestination();

        // A visit with no station gets a white indicator.
        stopIndicatorColor.color = stationVisit.Station == null ? Color.white : stationVisit.Station.StationSign.DefaultColor;
        stationSign.SetStation(stationVisit.Station);

        // A schedule whose first and last entries are the same visit gets only the first layout.
        if (contract.Schedule.First() == stationVisit)
        {
            FirstDestination();
        }
        else if (contract.Schedule.Last() == stationVisit)
        {
            LastDestination();
        }
        else
        {
            if (showMinimalSchedule && contract.Schedule.Count() > 3)
            {
                // With 5 visits, the ones at index 1 and 3 are hidden, and index 2 shows the
                // omitted layout, giving first, omitted, last.
                if (contract.Schedule.ElementAt(2) == stationVisit)
                {
                    OmittedDestination();
                }
                else
                {
                    gameObject.SetActiveWithCheck(false);
                }
            }
            else
            {
                MiddleDestination();
            }
        }
    }

    private void ResetDestination()
    {
        layoutFirstDestination.SetActiveWithCheck(false);
        layoutLastDestination.SetActiveWithCheck(false);
        layoutOmittedDestination.SetActiveWithCheck(false);
        layoutMiddleDestination.SetActiveWithCheck(false);

        stopIndicator.SetActiveWithCheck(true);

        // This reactivates the row, undoing a hide left from an earlier SetDestination when the
        // pooled object is reused.
        gameObject.SetActiveWithCheck(true);
    }

    public void FirstDestination()
    {
        layoutFirstDestination.SetActiveWithCheck(true);
    }

    public void OmittedDestination()
    {
        layoutOmittedDestination.SetActiveWithCheck(true);
        // An omitted entry stands for skipped stops, so it shows no stop indicator.
        stopIndicator.SetActiveWithCheck(false);
    }

    private void MiddleDestination()
    {
        layoutMiddleDestination.SetActiveWithCheck(true);
    }

    public void LastDestination()
    {
        layoutLastDestination.SetActiveWithCheck(true);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
       stationSign.Show();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        stationSign.Hide();
    }
}
