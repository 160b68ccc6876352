using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace Game.Board {
  // Caps concurrent playback per FMOD event by consulting the FMOD System itself rather than
  // maintaining a parallel bookkeeping list. EventDescription.getInstanceCount() is the single source of truth for
  // how many instances of a given event exist across the game, so this naturally counts PlayOneShot voices (and, as
  // a side effect, StudioEventEmitters for the same event).
  public static class BoardOneShotGate {
    /// <summary>
    /// A seventh overlapping instance of the same event is dropped until one of the six finishes.
    /// </summary>
    const int MaxConcurrentPerEvent = 6;

    public static bool ShouldPlay(EventReference eventReference, Vector3 worldPosition) {
      if (eventReference.IsNull) {
        return false;
      }
      try {
        EventDescription desc = RuntimeManager.GetEventDescription(eventReference);
        RESULT result = desc.getInstanceCount(out int count);
        if (result != RESULT.OK) {
          // If the count cannot be read, playback is allowed, so a query failure never silences a
          // sound.
          return true;
        }
        return count < MaxConcurrentPerEvent;
      } catch (EventNotFoundException) {
        return true;
      }
    }

    public static void Play(StudioEventEmitter authoredEmitter, Vector3 worldPosition) {
      if (authoredEmitter == null || authoredEmitter.EventReference.IsNull) {
        return;
      }
      if (!ShouldPlay(authoredEmitter.EventReference, worldPosition)) {
        return;
      }
      RuntimeManager.PlayOneShot(authoredEmitter.EventReference, worldPosition);
    }
  }
}
