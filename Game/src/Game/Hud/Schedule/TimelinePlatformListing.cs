/*
 * Shows one platform row on a timeline: Init writes the number and dims it when inactive,
 * trainVisitsHolder receives the row's visits, and ColorEven and ColorOdd toggle the background to
 * stripe the rows.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Schedule {
  public class TimelinePlatformListing : MonoBehaviour {
    [SerializeField] TextMeshProUGUI platformNumber;
    [SerializeField] Image backgroundImage;
    public RectTransform trainVisitsHolder;

    public void Init(int platform, bool active) {
      platformNumber.text = platform.ToString();
      platformNumber.color = active ? Context.Ctx.Deps.Colors.ContentDefaultColor : Context.Ctx.Deps.Colors.ContentDisabledColor;
    }

    public void ColorEven() {
      backgroundImage.enabled = true;
    }

    public void ColorOdd() {
      backgroundImage.enabled = false;
    }
  }
}
