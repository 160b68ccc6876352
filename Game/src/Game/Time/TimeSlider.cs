/*
 * Lets the player pick a start time of day as an hour and a minute: buttons step hours with
 * wraparound between 23 and 0, a slider and its step buttons set minutes, and the label can be
 * swapped for a text field for typed entry. Every change ends in Apply, which redraws the label
 * and syncs the slider. When a level is loaded, Apply also stores the hour and minute in
 * PlayerPrefs under keys built from the level's uuid and sets the time controller to that time.
 * Hour and minute live only in this component's fields, starting at 08:00.
 */
using System;
using TMPro;
using UIElements;
using Game.Context;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Time
{
    public class TimeSlider : MonoBehaviour {
        int currentHour = 8;
        int currentMinutes;

        [SerializeField] TMPro.TextMeshProUGUI currentTime;
        [SerializeField] TMPro.TMP_InputField timeInputField;
        [SerializeField] UIElements.CustomInputField customTimeInputField;

        [SerializeField] Slider timeMinutesSlider;

        void OnEnable() {
            Apply();

            if (customTimeInputField != null) {
                customTimeInputField.gameObject.SetActive(false);
            }

            currentTime.gameObject.SetActive(true);
        }

        public void SliderUpdated() {
            currentMinutes = (int)timeMinutesSlider.value;
            Apply();
        }

        void Apply()
        {
            // D2 pads both parts, e.g. hour 8 and minute 5 show 08:05.
            currentTime.text = string.Format("{0:D2}:{1:D2}", currentHour, currentMinutes);
            timeMinutesSlider.value = currentMinutes;

            // Without a loaded level the label and slider still update, but nothing is saved or
            // sent to the controller.
            if (Ctx.Deps.LevelController.CurrentLevel == null)
                return;

            // Saving time.
            string key1 = "currentHour_" + Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid;
            string key2 = "currentMinutes_" + Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid;

            UnityEngine.PlayerPrefs.SetInt(key1, currentHour);
            UnityEngine.PlayerPrefs.SetInt(key2, currentMinutes);

            TimeSpan newTime = new TimeSpan(currentHour, currentMinutes, 0);
            Ctx.Deps.GameControllers.TimeController.SetTime(newTime);
        }

        public void PrevClicked() {
            if (currentHour == 0) {
                currentHour = 23;
            } else {
                currentHour--;
            }

            Apply();
        }

        public void TimeClicked()
        {
            // The label minus its colon seeds the field, e.g. 08:05 becomes 0805, the four-digit
            // form TimeEditEnded parses.
            timeInputField.text = currentTime.text.Replace(":", "");
            currentTime.gameObject.SetActive(false);

            if (customTimeInputField != null)
            {
                customTimeInputField.gameObject.SetActive(true);
                customTimeInputField.OnPointerEnter(null);
                customTimeInputField.OnSubmit(); 
            }
        }

        public void TimeEditEnded() {
    int length = timeInputField.text.Length;

    // a valid time can only be entered when the string is smaller or equal to 4 characters
    if (length <= 4) 
    {
        // setting default vaules that will be used if user enters partial time
        int tempHour = currentHour;
        int tempMinutes = currentMinutes;

        // parsing the format HH:MM or HHMM - where input can be only 1 digit, e.g. "7", in this case tempHour remains currentHour
        bool isSucceeded = int.TryParse(timeInputField.text.Substring(length - 2 >= 0 ? length - 2 : 0, Math.Min(length, 2)), out tempMinutes);

        // parsing the tempHour if HH:MM or HHMM has more than one digit entered
        if (isSucceeded && length > 2) isSucceeded = int.TryParse(timeInputField.text.Substring(0, length - 2), out tempHour);

        // setting to max num if numbers are entered higher than 23 / 59
        if (tempHour > 23) tempHour = 23;
        if (tempMinutes > 59) tempMinutes = 59;

        // updates current hour/minute
        if (isSucceeded)
        {
            currentHour = tempHour;
            currentMinutes = tempMinutes;
            timeMinutesSlider.value = tempMinutes;
        }
    }
    
            // Text longer than four characters skips parsing but still ends here, restoring the
            // label and re-applying the unchanged time.
            if (customTimeInputField != null)
            {
                customTimeInputField.gameObject.SetActive(false);
            }

            currentTime.gameObject.SetActive(true);

            Apply(); // Always apply
        }

        public void NextClicked() {
            if (currentHour == 23) {
                currentHour = 0;
            } else {
                currentHour++;
            }

            Apply();
        }

        public void PrevMinute()
        {
            // At the slider minimum the hour steps back and the minutes jump to the maximum, e.g.
            // 08:00 becomes 07:59 on a 0–59 slider. PrevClicked applies once with the old minutes
            // before SliderUpdated applies the final value.
            if (Math.Abs(timeMinutesSlider.value - timeMinutesSlider.minValue) < 0.01) {
                PrevClicked();
                timeMinutesSlider.value = timeMinutesSlider.maxValue;
            } else {
                timeMinutesSlider.value = timeMinutesSlider.value - 1;
            }

            SliderUpdated();
        }

        public void NextMinute()
        {
            // At the maximum the hour advances and the minutes reset, so 23:59 wraps to 00:00 on a
            // 0–59 slider.
            if (Math.Abs(timeMinutesSlider.value - timeMinutesSlider.maxValue) < 0.01) {
                NextClicked();
                timeMinutesSlider.value = timeMinutesSlider.minValue;
            } else {
                timeMinutesSlider.value = timeMinutesSlider.value + 1;
            }

            SliderUpdated();
        }

        /// <summary>
        /// Values are stored as given, with no wrap or clamp, before Apply saves them and passes
        /// them to the controller.
        /// </summary>
        public void SetCurrentTime(int newCurrentHour, int newCurrentMinutes) {
            currentHour = newCurrentHour;
            currentMinutes = newCurrentMinutes;
            Apply();
        }
    }
}
