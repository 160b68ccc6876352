/*
 * Ends a wave once every train has been dispatched. Activation locks building, applies the wave's
 * inventory increment, stops time and records the play time, then replays a reusable DOTween
 * sequence. That sequence saves the score at its start, shows the next-wave or win screen at the
 * four-second mark, and finally marks the wave finished and raises the wave-finished event. The
 * saved state keeps the ordinal and finished flag; a chapter restored while active skips the
 * sequence and finishes on its next fixed update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using Game.Building;
using Game.Context;
using Game.Hud;
using DG.Tweening;
using Game.Railroad;
using Game.Score;
using Game.Story;
using Game.Story.Triggers;

namespace Game.Level.Waves {

public class FinishWaveChapter : TriggerBasedChapter<object> {

readonly int waveOrdinal;
/// <summary>
/// Set only by FinishWave or restored from a save; IsFinished reports it.
/// </summary>
bool waveFinished;
TimeSpan wavePlayTime;
Sequence finishWaveSequence;
/// <summary>
/// Set by Load when the restored chapter is already active, because the sequence only starts from
/// OnActivate.
/// </summary>
bool loadedActive;

public FinishWaveChapter(int waveOrdinal) {
    this.waveOrdinal = waveOrdinal;
    SetTrigger(new AllTrainsDispatchedTrigger());
    // Auto-kill is off so the same sequence can be restarted on activation; the final callback
    // kills it, and OnKill clears the field.
    finishWaveSequence = DOTween.Sequence()
        .PrependCallback(() => SaveScore())
        .InsertCallback(4, ShowWavesScreen)
        .AppendCallback(() => FinishWave())
        .SetAutoKill(false)
        .OnKill(() => finishWaveSequence = null);
}

public override void OnDestroy() {
    finishWaveSequence?.Kill();
}

protected override bool DelayedActivationAllowed { get => true; }

bool IsRushHourTrialLastWave {
    // Wave 3 of a run continued with the RushHourTrial flag counts as the last wave, so no waves
    // screen is shown for it.
    get => Ctx.Deps.LevelController.StartSettings.ContinuationFlag == "RushHourTrial" && waveOrdinal == 3;
}

protected override bool OnTrigger(object a) {
    return true;
}

public override void OnActivate() {
    base.OnActivate();
    // Rejects every build request until ShowWavesScreen clears the constraint.
    Ctx.Deps.ConstructionController.BuildingConstraint = (_, _, _) => false;
    WavesLevel.CurrentScript.InventoryIncrement.ApplyStateIncrement(Ctx.Deps.InventoryController);
    Ctx.Deps.GameControllers.TimeController.Stopped = true;
    // Time was stopped on the line above, so this captures the finished wave's play time for the
    // next-wave dialog.
    wavePlayTime = Ctx.Deps.GameControllers.TimeController.RealPlayTime;
    finishWaveSequence.Restart(includeDelay: true);
}

public override void OnFixedUpdateCall() {
    base.OnFixedUpdateCall();
    if (loadedActive) { // loaded a save game with chapter active
        FinishWave();
    }
}

void FinishWave() {
    waveFinished = true;
    Ctx.Deps.EventManager.TriggerWaveFinished(waveOrdinal, false);
    finishWaveSequence?.Kill();
    finishWaveSequence = null;
}

void ShowWavesScreen() {
    // Runs even for the rush-hour last wave, so building is always unlocked again.
    Ctx.Deps.ConstructionController.BuildingConstraint = null; // unlock track building
    if (IsRushHourTrialLastWave) {
        return;
    }
    Station stationToUnlock = WavesLevel.CurrentScript.UnlockedInWave(waveOrdinal + 1);
    ISet<Station> unlockedBefore = WavesLevel.CurrentScript.UnlockedBeforeWave(waveOrdinal + 1);
    // The items needed to connect the next wave's station are added to the increment and listed as
    // new items in the dialog.
    Wallet.BalanceChange connectCost = WavesLevel.CurrentScript.ItemsToConnectStation(unlockedBefore, stationToUnlock);
    WavesLevel.CurrentScript.InventoryIncrement.ApplyStateIncrement(connectCost);
    var modalDialogUiController = ModalDialogUiController.CreateCustom<VictoryScreenRushHour>();
    if (waveOrdinal >= 10) {
        modalDialogUiController?.ShowWavesWin();
    } else {
        modalDialogUiController.ShowWavesNext(nextWaveButtonAction: () => Ctx.Deps.GameControllers.TimeController.TimeNormal(), wavePlayTime, waveOrdinal, 
            newInventoryItems: connectCost.InventoryChanges, unlockedStation: stationToUnlock);
    }
    // The autosave is named for the coming wave, so finishing wave 3 gives "<level name> #4"; wave
    // 10 gets no autosave.
    if (waveOrdinal != 10 && Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.SaveLoadPossible) {
        Ctx.Deps.GameController.ForceAutoSave($"{Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Name} #{waveOrdinal + 1}");
    }
}

void SaveScore() => Ctx.Deps.WavesScore.WaveFinished(waveOrdinal);

public override bool IsFinished() {
    return waveFinished;
}

public override SavedChapterState GetSavedState() => new SavedFinishWaveChapterState(this);

[Serializable]
public class SavedFinishWaveChapterState : SavedChapterState {

    readonly int waveOrdinal;
    bool waveFinished;

    SavedFinishWaveChapterState() {}

    public SavedFinishWaveChapterState(FinishWaveChapter item) : base(item) {
        waveOrdinal = item.waveOrdinal;
        waveFinished = item.waveFinished;
    }

    public override Chapter Load() {
        FinishWaveChapter result = new FinishWaveChapter(waveOrdinal) {
            waveFinished = this.waveFinished,
        };
        LoadBase(result);

        // LoadBase must run first, since Active comes from the restored base state.
        if (result.Active) result.loadedActive = true;

        return result;
    }
}
} // class FinishWaveChapter

} // namespace
