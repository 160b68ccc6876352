/*
 * Controls scripted illustrations. Most are started and stopped through a named pair of methods.
 * Pause, resume, skip and stop act on the active illustration, and IsPlaying reports whether one
 * is playing.
 */
namespace Game
{
  public interface IIllustrationController
  {
    void PauseIllustration();
    void ResumeIllustration();
    void StopActiveIllustration();
    void StartOfficeIntroIllustration();
    void StopOfficeIntroIllustration();
    void StartTrainArrivalIllustration();
    void StopTrainArrivalIllustration();
    void StartJozicWatchIllustration();
    void StopJozicWatchIllustration();
    void StartCreditsIllustration();
    void StopCreditsIllustration();
    void StartJozicOutIllustration();
    void StopJozicOutIllustration();
    void StartJozicEndIllustration();
    void StopJozicEndIllustration();
    /// <summary>
    /// No dedicated stop method is declared for this illustration.
    /// </summary>
    void StartFullTrainsIllustration();
    bool IsPlaying();
    void SkipActiveIllustration();
  }
}
