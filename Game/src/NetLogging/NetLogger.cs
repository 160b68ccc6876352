/*
 * Writes a multiplayer log file through Serilog and stamps each line with the current simulation
 * tick. Until StartLogging runs, and again after StopLogging, both loggers are the no-op
 * Logger.None, so the Log helpers drop their messages. SetTick is called as the simulation
 * advances. It rebinds the shared currentLogger to the new tick and records time state and every
 * on-board train at Debug level. LogCommand writes only while logging is enabled and also echoes
 * each command to the Unity console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Time;
using Game.Train;
using Multiplayer.Commands;
using Serilog;
using UnityEngine;

namespace NetLogging {
  public static class NetLogger {
    private static Serilog.ILogger rootLogger = Serilog.Core.Logger.None;
    private static Serilog.ILogger currentLogger = Serilog.Core.Logger.None;
    private static bool loggingEnabled;

    public static void StartLogging(string logType) {
      // Starting again closes any previous file first.
      StopLogging();

      loggingEnabled = true;
      var logPath = Application.persistentDataPath + "/multiplayer-" + logType + ".log";
      if (System.IO.File.Exists(logPath)) {
        // Each session starts with a fresh file.
        System.IO.File.Delete(logPath);
      }
      // The file is capped at 1024 << 20 = 1,073,741,824 bytes, then rolls over, keeping three
      // files.
      rootLogger = new LoggerConfiguration()
        .MinimumLevel.Debug()
        .WriteTo.File(
          logPath,
          outputTemplate: "[{Tick}] [{Level:u3}] {Message:lj}{NewLine}{Exception}",
          fileSizeLimitBytes: 1024L << 20,
          rollOnFileSizeLimit: true,
          retainedFileCountLimit: 3
        )
        .CreateLogger();

      // Until the first SetTick, lines carry the tick placeholder NI.
      currentLogger = rootLogger.ForContext("Tick", "NI", false);
      currentLogger.Information("Initialized logging at {StartTime}", DateTime.UtcNow);
    }

    public static void StopLogging() {
      loggingEnabled = false;

      // Written before disposal so it still reaches the file; disposing the root logger flushes
      // and closes the sink.
      currentLogger.Information("Stop logging at {EndTime}", DateTime.UtcNow);
      (rootLogger as IDisposable)?.Dispose();
      rootLogger = currentLogger = Serilog.Core.Logger.None;
    }

    public static void SetTick(long tick, ITimeController timeController, ICollection<Train> trains) {
      if (!loggingEnabled) {
        return;
      }

      // Replacing the shared logger makes every later Log call carry this tick until the next
      // SetTick.
      currentLogger = rootLogger.ForContext("Tick", tick, false);

      var currentTime = timeController.CurrentTime;
      currentLogger.Debug(
        "Advanced to tick={Tick} time={TimeString} timeTicks={TimeTicks} timeMultiplier={TimeMultiplier} paused={Paused} stopped={Stopped}",
        tick,
        currentTime,
        currentTime.Ticks,
        timeController.TimeMultiplier,
        timeController.Paused,
        timeController.Stopped
      );
      if (!currentLogger.IsEnabled(Serilog.Events.LogEventLevel.Debug)) {
        return; // gate log statement that's generated from LINQ
      }
      // Sorting by reporting number gives the same line order whatever the order of the
      // collection.
      foreach (var train in trains.Where(s => s.OnBoard)
                                  .OrderBy(a => a.ReportingNumber)) {
        LogDebug(
          "Train {TrainNumber}: currentSpeed={CurrentSpeed:R} targetSpeed={TargetSpeed:R} head={Head} headPos={HeadPos:R} stopAndReverse={StopAndReverse} reverseOnceStopped={ReverseOnceStopped} stopReason={StopReasons} shunting=\"{ShuntingQueue}\"",
          train.ReportingNumber,
          train.CurrentSpeed,
          train.TargetSpeed,
          train.Head.Name, train.HeadPosition, train.StopAndReverse, train.ReverseOnceStopped,
          train.StopReasons.OrderBy(a => a),
          train.ShuntingQueue.CurrentlyExecuted
        );
      }
    }

    public static void LogCommand(CommandEnvelope cmd) {
      if (!loggingEnabled) {
        return;
      }

      currentLogger.Information($"Executing {cmd} [{cmd.Command.Commander?.PlayerName}] {cmd.Command}");
      // Also goes to the Unity console, prefixed with the command's own tick.
      Debug.Log($"MP[{cmd.Tick}] Executing {cmd} [{cmd.Command.Commander?.PlayerName}] {cmd.Command}");
    }

    public static void LogVerbose(string msg, params object[] args) {
      // Verbose is below the Debug minimum set in StartLogging, so these calls are filtered out
      // under that configuration.
      currentLogger.Verbose(msg, args);
    }

    public static void LogDebug(string msg, params object[] args) {
      currentLogger.Debug(msg, args);
    }

    public static void LogInformation(string msg, params object[] args) {
      currentLogger.Information(msg, args);
    }

    public static void LogWarning(string msg, params object[] args) {
      currentLogger.Warning(msg, args);
    }

    public static void LogError(string msg, params object[] args) {
      currentLogger.Error(msg, args);
    }

    /// <summary>
    /// startTime is compared with Time.realtimeSinceStartup: a start of 1.25 and a current time of
    /// 1.5 log 250 ms.
    /// </summary>
    public static void LogTime(float startTime, string msg = "LogTime") {
      var now = Time.realtimeSinceStartup;
      LogVerbose($"[TIME] {msg}: {(now - startTime) * 1000} ms");
    }
  }
}
