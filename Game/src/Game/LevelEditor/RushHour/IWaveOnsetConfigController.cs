/*
 * Declares editing of a rush hour wave's onset as an ordered list of phases. Phases can be added,
 * reordered, resized in duration, changed in intensity and removed; the list can be reset to
 * defaults and applied to contracts. Two events are raised through matching Trigger methods.
 */
using static Game.LevelStorage.LevelContent;

namespace Game.LevelEditor.RushHour
{
    public interface IWaveOnsetConfigController
    {
        void AddPhase();
        void ChangePhaseOrder(WaveOnsetPhase phaseToMove, int direction);
        void ChangePhaseDuration(WaveOnsetPhase phaseToChange, int durationChange);
        void ChangePhaseIntensity(WaveOnsetPhase phaseToChange, int intensityChange);
        void RemovePhase(WaveOnsetPhase phase);
        void ResetToDefault();
        void ApplyWaveOnsetPhasesToContracts();

        event WaveOnsetPhaseSelectedHandler WaveOnsetPhaseSelected;
        void TriggerWaveOnsetPhaseSelected(int dataIndexClicked);

        event WaveOnsetPhaseConfigurationChangedHandler WaveOnsetPhaseConfigurationChanged;
        void TriggerWaveOnsetPhaseConfigurationChanged();
        
        /// <summary>
        /// These delegates are nested in the interface, so outside code names them as
        /// IWaveOnsetConfigController.WaveOnsetPhaseSelectedHandler and so on.
        /// </summary>
        public delegate void WaveOnsetPhaseConfigurationChangedHandler();
        public delegate void WaveOnsetPhaseSelectedHandler(int dataIndexClicked);
    }
}
