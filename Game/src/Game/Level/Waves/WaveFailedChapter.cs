/*
 * Ends the game when a train waits too long to spawn, using the level's train entry timeout. While
 * its trigger has fired, it skips any other active chapter that could delay game over. On
 * activation it records the failure, blocks building, stops time and shows the game-over screen.
 * That screen offers loading a save instead of a restart only past wave 1, when saves exist and
 * the run is not a contest entry. Only base chapter state is saved; the failed train is not.
 */
using System;
using UnityEngine;

using Game.Context;
using Game.Hud;
using Game.Score;
using Game.Story;
using Game.Story.Triggers;
using Game.Train;

namespace Game.Level.Waves {

public class WaveFailedChapter : TriggerBasedChapter<Train.Train> {

protected override bool DelayedActivationAllowed { get => true; }

Train.Train failedTrain;

public WaveFailedChapter() {
    // Assumes the level definition has a train entry timeout; .Value is read without a check.
    SetTrigger(new TrainWaitingToSpawnTooLongTrigger(
        Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.TrainEnterTimeout.Value));
}

protected override bool OnTrigger(Train.Train failedTrain) {
    // Kept for the game-over screen, which is shown with this train.
    this.failedTrain = failedTrain;
    return true;
}

public override void OnAnotherActiveChapterUpdate(Chapter activeChapter) {
    base.OnAnotherActiveChapterUpdate(activeChapter);
    // other active chapters can delay game over, skip them
    if (trigger.HasBeenTriggered() && !(Ctx.Deps.StoryController.ActiveChapter is WaveFailedChapter)) {
        Ctx.Deps.StoryController.SkipActiveChapter();
    }
}

public override void OnActivate() {
    base.OnActivate();
    GameOver();
}

void GameOver() {
    Ctx.Deps.WavesScore.WaveFailed();
    Ctx.Deps.ConstructionController.BuildingConstraint = (_, _, _) => false;
    Ctx.Deps.GameControllers.TimeController.Stopped = true;
    var levelScript = WavesLevel.CurrentScript;
    string levelDiscriminator = Ctx.Deps.StorageController.LevelDiscriminator(Ctx.Deps.LevelController.StartSettings);
    ModalDialogUiController.CreateCustom<VictoryScreenRushHour>()?.ShowWavesGameOver(
        loadSaveInsteadOfRestart: levelScript.WaveOrdinal > 1 
            && Ctx.Deps.StorageController.HasSaves(
                    Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, 
                    levelDiscriminator)
            && !Ctx.Deps.LevelController.StartSettings.ContestParticipation,
        failedTrain
        );
    // Ordinal 0 together with the failure flag reports a failed wave, unlike FinishWaveChapter,
    // which passes its own ordinal with false.
    Ctx.Deps.EventManager.TriggerWaveFinished(0, true);
}

/// <summary>
/// Counts as finished as soon as it is active, because game over happens entirely in OnActivate.
/// </summary>
public override bool IsFinished() => base.IsFinished() || active;

public override SavedChapterState GetSavedState() => new SavedWaveFailedChapterState(this);

[Serializable]
public class SavedWaveFailedChapterState : SavedChapterState {
    SavedWaveFailedChapterState() {}

    public SavedWaveFailedChapterState(Chapter item) : base(item) {}

    public override Chapter Load() {
        WaveFailedChapter result = new WaveFailedChapter();
        LoadBase(result);
        return result;
    }
}

} // class WaveFailedChapter
} // namespace
