/*
 * Lists the current level's wave onset phases as rows built from a prefab. While shown, it
 * subscribes to the config controller's change event and refreshes over several frames on each
 * change; hiding unsubscribes. With no level or no RushHour configuration, the list is empty.
 */
using System.Collections.Generic;
using Game.Hud;
using Game.LevelStorage;

namespace Game.LevelEditor
{
  public class WaveOnsetPhasesList : AbstractListPanel<LevelContent.WaveOnsetPhase, WaveOnsetPhasesItem>
  {
    [UnityEngine.SerializeField]
    private WaveOnsetPhasesItem waveOnsetPhasesItem;

    protected override void OnShow()
    {
      base.OnShow();
      Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged += OnPhaseConfigurationChanged;
    }

    protected override void OnHide()
    {
      base.OnHide();
      // The unsubscribe is guarded because Deps can be null here.
      if (Deps != null)
      {
        Deps.EditorController.WaveOnsetConfigController.WaveOnsetPhaseConfigurationChanged -= OnPhaseConfigurationChanged;
      }
    }

    private void OnPhaseConfigurationChanged()
    {
      RefreshInMultipleFrames(true);
    }

    protected override IList<LevelContent.WaveOnsetPhase> GetItems()
    {
      if (Deps.LevelController.CurrentLevel?.RushHourConfiguration?.waveOnsetPhases == null)
        return new List<LevelContent.WaveOnsetPhase>();
      // Returns the level's own list, so rows reflect edits made to it in place.
      return Deps.LevelController.CurrentLevel?.RushHourConfiguration?.waveOnsetPhases;
    }
    
    
    protected override WaveOnsetPhasesItem GetItemPrefab()
    {
      return waveOnsetPhasesItem;
    }

    public void NewEntryClicked()
    {
      Deps.EditorController.WaveOnsetConfigController.AddPhase();
    }
  }
}
