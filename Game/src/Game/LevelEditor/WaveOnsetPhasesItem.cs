/*
 * One row of the wave onset phase list, showing a phase's duration as hours:minutes and its
 * intensity as a percentage. Button handlers forward each change to the editor's wave onset config
 * controller. Duration and intensity clicks redraw the row at once, while move, remove and select
 * rely on the list refreshing. The row's position is found by reference with IndexOf in the
 * current level's RushHour phase list.
 */
using System.Collections.Generic;
using Game.Hud.LeftPanel;
using Game.LevelStorage;
using TMPro;
using UIElements;
using UnityEngine.UI;
using Utils;

namespace Game.LevelEditor
{
  public class WaveOnsetPhasesItem : AbstractListPanelItem<LevelContent.WaveOnsetPhase>
  {
    [UnityEngine.SerializeField] private TextMeshProUGUI phaseDurationText;
    [UnityEngine.SerializeField] private TextMeshProUGUI phaseIntensityText;
    [UnityEngine.SerializeField] private MultiTargetButton deleteButton;
    [UnityEngine.SerializeField] private MultiTargetButton moveUpButton;
    [UnityEngine.SerializeField] private MultiTargetButton moveDownButton;

    private List<LevelContent.WaveOnsetPhase> waveOnsetPhases
      => Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases;

    public override void SetItem(LevelContent.WaveOnsetPhase item, bool even)
    {
      base.SetItem(item, even);
      Refresh();
    }

    /// <summary>
    /// Delete is disabled when only one phase remains; move up is disabled for the first phase and
    /// move down for the last. Only the Hours and Minutes components are shown, so 1 day 2 h 5 min
    /// reads 02:05.
    /// </summary>
    private void Refresh()
    {
      phaseDurationText.text = $"{Item.Duration.Hours:D2}:{Item.Duration.Minutes:D2}";
      phaseIntensityText.text = $"{Item.intensity}%";
      deleteButton.interactable = waveOnsetPhases.Count > 1;
      moveUpButton.interactable = waveOnsetPhases.IndexOf(Item) != 0;
      moveDownButton.interactable = !(waveOnsetPhases.IndexOf(Item) == waveOnsetPhases.Count - 1);
    }

    public void DurationPlusClicked()
    {
      // Steps of +1 and -1; their unit and limits are left to the config controller.
      Deps.EditorController.WaveOnsetConfigController.ChangePhaseDuration(Item, 1);
      Refresh();
    }

    public void DurationMinusClicked()
    {
      Deps.EditorController.WaveOnsetConfigController.ChangePhaseDuration(Item, -1);
      Refresh();
    }

    public void IntensityPlusClicked()
    {
      Deps.EditorController.WaveOnsetConfigController.ChangePhaseIntensity(Item, 1);
      Refresh();
    }

    public void IntensityMinusClicked()
    {
      Deps.EditorController.WaveOnsetConfigController.ChangePhaseIntensity(Item, -1);
      Refresh();
    }

    public void MoveUp()
    {
      Deps.EditorController.WaveOnsetConfigController.ChangePhaseOrder(Item, -1);
    }

    public void MoveDown()
    {
      Deps.EditorController.WaveOnsetConfigController.ChangePhaseOrder(Item, 1);
    }

    public void RemoveClicked()
    {
      Deps.EditorController.WaveOnsetConfigController.RemovePhase(Item);
    }

    public void ItemClicked()
    {
      Deps.EditorController.WaveOnsetConfigController.TriggerWaveOnsetPhaseSelected(waveOnsetPhases.IndexOf(Item));
    }
  }
}
