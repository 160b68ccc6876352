/*
 * Declares narration playback: starting a narration, or starting it only during silence; checking,
 * pausing, resuming and stopping playback; reading current and past subtitles; and looking
 * narrations up by uuid.
 */
using System.Collections.Generic;

namespace Game.Narrations
{
    public interface INarrationController
    {
        Narration Play(NarrationDefinition narrationDefinition);
        void PlayIfSilence(NarrationDefinition narrationDefinition);
        bool IsPlaying(Narration narration);
        string SubtitlesForPlayingNow { get; }
        void Clear();
        void StopPlaying();
        void StopPlayingAsync(string key);

        Narration GetNarrationByUuid(string uuid);
        void StopAllSounds();
        void PausePlaying();
        void ResumePlaying();
        List<string> GetPlayedNarrationSubtitles();
    }
}
