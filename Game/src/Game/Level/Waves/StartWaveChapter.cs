/*
 * Starts one wave of the waves level. On activation it unlocks the wave's new station for free,
 * including the items needed to connect it. It then copies each prototype train that is due in
 * this wave and only visits unlocked stations into the timetable. Finally it moves the clock to
 * the wave's start offset, resets play time and raises the wave-started event. In wave 1 it also
 * registers the commentary chapters, and starts time at normal speed. The chapter is finished
 * right after activation and is never saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Game.Story;
using Game.Story.Triggers;
using Game.Train;
using Game.Story.Tutorial;
using Game.Story.Tutorial.WavesOfChaosChapters;

namespace Game.Level.Waves {

public class StartWaveChapter : Chapter {
readonly int waveOrdinal;
/// <summary>
/// Prototype trains; copies of them are scheduled, never the prototypes themselves.
/// </summary>
readonly List<Train.Train> trains;
readonly TimeSpan waveOffset;

public override bool ShouldActivate { get => true; }

public StartWaveChapter(int waveOrdinal, List<Train.Train> trains) {
    this.waveOrdinal = waveOrdinal;
    this.trains = trains;
    // Computed once here and reused both for the clock reset and for the copies' timing.
    waveOffset = WavesLevel.CurrentScript.WaveOffset(waveOrdinal);
}

public override void OnActivate() {
    base.OnActivate();
    var unlockedSoFar = WavesLevel.CurrentScript.UnlockedBeforeWave(waveOrdinal);

    // Runs before the filter because it adds the newly unlocked station to unlockedSoFar, letting
    // trains that visit it qualify this wave.
    UnlockNextStation(unlockedSoFar);
    // A prototype with ordinal 1 is scheduled again in waves 2, 3 and later, while one with
    // ordinal 4 waits until wave 4.
    trains
        .Where(train => train.OrdinalInContract <= waveOrdinal)
        .Where(train => train.ScheduledVisits.All(visit => unlockedSoFar.Contains(visit.Station)))
        .ForEach( ScheduleForWave );

    // reset time for the correct waveOffset
    Ctx.Deps.GameControllers.TimeController.SetTime(WavesLevel.LevelStart + waveOffset);
    Ctx.Deps.GameControllers.TimeController.ResetPlayTime();
    Ctx.Deps.EventManager.TriggerWaveStarted();

    if (waveOrdinal == 1) { // first wave
        Ctx.Deps.GameControllers.TimeController.TimeNormal();
    }
}

public static bool ShouldRunTutorial() {
    // True when the run continues from a previous save or the player has never played this mode.
    return !string.IsNullOrEmpty(Ctx.Deps.LevelController.StartSettings.PreviousSave) || !PlayerSettings.HasPlayedWavesOfChaos();
}

/// <summary>
/// Each chapter is registered only when none of its type exists. This guard matters because
/// ScheduleForWave calls this once per scheduled train in wave 1.
/// </summary>
void RegisterWocCommentaryChapters() {
    var firstLegTrain = Ctx.Deps.Timetable.GetScheduledTrains().FirstOrDefault();
    if (Ctx.Deps.StoryController.GetChapter<WavesOfChaosChapter>() == null && ShouldRunTutorial()) {
        // Uses the first two visits of the first scheduled train as the tutorial's two stations.
        Ctx.Deps.StoryController.RegisterChapter(new WavesOfChaosChapter(firstLegTrain?.ScheduledVisits[0].Station, firstLegTrain?.ScheduledVisits[1].Station));
    }
    if (Ctx.Deps.StoryController.GetChapter<WaveFinishedNoteChapter>() == null) {
        Ctx.Deps.StoryController.RegisterChapter(new WaveFinishedNoteChapter());
    }
    if (Ctx.Deps.StoryController.GetChapter<WaveFailedNoteChapter>() == null) {
        Ctx.Deps.StoryController.RegisterChapter(new WaveFailedNoteChapter());
    }
    if (Ctx.Deps.StoryController.GetChapter<TrainAlmostTimedOutChapter>() == null) {
        Ctx.Deps.StoryController.RegisterChapter(new TrainAlmostTimedOutChapter());
    }
    if (Ctx.Deps.StoryController.GetChapter<NoTrainsInTimeoutRiskChapter>() == null) {
        Ctx.Deps.StoryController.RegisterChapter(new NoTrainsInTimeoutRiskChapter());
    }
    if (Ctx.Deps.StoryController.GetChapter<RunOutOfPlatformsRiskChapter>() == null) {
        Ctx.Deps.StoryController.RegisterChapter(new RunOutOfPlatformsRiskChapter());
    }
    if (Ctx.Deps.StoryController.GetChapter<PlatformsRiskFinishedChapter>() == null) {
        Ctx.Deps.StoryController.RegisterChapter(new PlatformsRiskFinishedChapter());
    }
    if (Ctx.Deps.StoryController.GetChapter<MoreTrainsSpawnedWocChapter>() == null) {
        Ctx.Deps.StoryController.RegisterChapter(new MoreTrainsSpawnedWocChapter());
    }
}

void UnlockNextStation(ISet<Station> unlockedSoFar) {
    if (waveOrdinal == 1) {
        // Wave 1 also gets the tracks of the starting station, which UnlockedInWave returns for
        // ordinal 0.
        Ctx.Deps.GameControllers.BuyController.BuyStationTracksForFree(WavesLevel.CurrentScript.UnlockedInWave(0));
    }

    Station stationToUnlock = WavesLevel.CurrentScript.UnlockedInWave(waveOrdinal);
    // A wave with no new station unlocks nothing and leaves the set unchanged.
    if (stationToUnlock == null) {
        return;
    }

    var itemsNeededToConnect = WavesLevel.CurrentScript.ItemsToConnectStation(unlockedSoFar, stationToUnlock);
    foreach (var item in itemsNeededToConnect.InventoryChanges) {
        Ctx.Deps.InventoryController.AddItem(item.Key, item.Value);
    }
    Ctx.Deps.GameControllers.BuyController.BuyStationTracksForFree(stationToUnlock);

    unlockedSoFar.Add(stationToUnlock);
}

void ScheduleForWave(Train.Train prototype) {
    Train.Train copy = prototype
        .CreateCopy(reportingNumber: $"{prototype.ReportingNumber}{waveOrdinal}", waveOffset + WavesLevel.WavePeriod);
    copy.ContractLeg = prototype.ContractLeg;
    // Marks the copy with the current wave rather than the prototype's first wave.
    copy.OrdinalInContract = waveOrdinal;
    Ctx.Deps.Timetable.AddTrain(copy);

    if (waveOrdinal == 1) { // first wave
        RegisterWocCommentaryChapters();
    }
}

public override bool IsFinished() {
    return true;
}

/// <summary>
/// No saved state is written, so this chapter is not restored on load.
/// </summary>
public override SavedChapterState GetSavedState() => null;
} // class StartWaveChapter

} // namespace
