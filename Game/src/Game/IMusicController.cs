/*
 * Contract for layered music playback. It covers track control (play by name, previous, next,
 * stop, pause and resume), an overall intensity that can be overridden, per-layer intensities
 * addressed by int index, mix changes, muting everything but music, and office and station
 * ambience.
 */
namespace Game
{
  public interface IMusicController
  {
    void PauseMusic();
    void ResumeMusic();
    /// <summary>
    /// trackLevel defaults to 0 when omitted.
    /// </summary>
    void PlayByName(string trackName, float trackLevel = 0f);
    void SetIntensity(float intensity);
    void SetReverb(float reverb);
    void SetFocusView(bool enabled);
    /// <summary>
    /// changeToDefault defaults to true. ClearIntensityOverride is the counterpart call, and
    /// IntensityOverride reads the state.
    /// </summary>
    void SetIntensityOverride(float intensity, bool changeToDefault = true);
    void ClearIntensityOverride();
    void IncreaseIntensity();
    void DecreaseIntensity();
    void Clear();
    float Intensity { get; }
    int PauseBetweenTracks { get; }
    bool Looping { get; set; }
    bool IsPaused { get; }
    bool IsPlaying { get; }
    string TrackName { get; }
    bool IntensityOverride { get; }
    MusicController.MixType CurrentMix { get; }
    string GetRandomTrackName();
    void Stop();
    /// <summary>
    /// Layers are addressed by plain int index, here and in GetLayerIntensity. AddLayer takes an
    /// optional index, which may be left null.
    /// </summary>
    void SetLayerIntensity(int layer, float intensity);
    float GetLayerIntensity(int layer);
    void Evolve();
    void ChangeMixTo(MusicController.MixType newMix, bool usePreviousConfigs = false);
    void MuteButMusic();
    void UnMuteButMusic();
    /// <summary>
    /// trackName is optional and defaults to null.
    /// </summary>
    void EnsurePlaying(string trackName = null);
    void SetLayerIntensities(float value);
    void AddLayer(float intensity, int? layer = null);
    void StartOfficeAmbient();
    void StartStationAmbient();
    void StopStationAmbient();
    void Prev();
    void Next();
  }
}
