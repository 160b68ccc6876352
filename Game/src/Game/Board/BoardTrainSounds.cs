/*
 * Plays a looping FMOD ambient event for one train, chosen by train type, and plays a one-shot
 * sound when that train's schedule finishes. Start creates, attaches and starts the event and
 * caches its parameter ids. After that, Update writes the speed and state parameters every frame,
 * while BoardTrain.Refresh sets the tunnel parameter through InDiscontinuity. Train must be
 * assigned before Start, because both Start and Update read it. OnDestroy stops the event with a
 * fade-out and releases it.
 */
using FMODUnity;
using FMOD.Studio;

using UnityEngine;

using Game.Context;
using Game.Contract;

using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace Game.Board
{
    public class BoardTrainSounds : MonoBehaviour
    {
        public EventReference FinishedClip;
        
        public Game.Train.Train Train;
        
        [SerializeField] public EventReference trainAmbientComEvent;
        [SerializeField] public EventReference trainAmbientIcEvent;
        [SerializeField] public EventReference trainAmbientRegEvent;
        [SerializeField] public EventReference trainAmbientFreightEvent;
        [SerializeField] public EventReference trainAmbientUrbanEvent;
        
        public bool InDiscontinuity
        {
            // Write-only: stores 1 in the event's tunnel parameter while the train is in a
            // discontinuity and 0 otherwise.
            set { trainAmbient.setParameterByID(tunnelParamId, value ? 1 : 0); }
        }

        private EventInstance trainAmbient;
        private PARAMETER_ID speedParamId;
        private PARAMETER_ID stateParamId;
        private PARAMETER_ID tunnelParamId;
        private int state;
        /// <summary>
        /// Stays false until Start has run, so Update does not write parameters with unset ids.
        /// </summary>
        private bool paramsCached = false;

        void Start()
        {
            switch (Train.TrainType)
            {
                case TrainType.IC: trainAmbient = RuntimeManager.CreateInstance(trainAmbientIcEvent); break;
                case TrainType.REG: trainAmbient = RuntimeManager.CreateInstance(trainAmbientRegEvent); break;
                case TrainType.FREIGHT: trainAmbient = RuntimeManager.CreateInstance(trainAmbientFreightEvent); break;
                case TrainType.URBAN: trainAmbient = RuntimeManager.CreateInstance(trainAmbientUrbanEvent); break;
                // Any train type not listed, including the common type, uses the common ambient
                // event.
                default: trainAmbient = RuntimeManager.CreateInstance(trainAmbientComEvent); break;
            }
            RuntimeManager.AttachInstanceToGameObject(trainAmbient, GetComponent<Transform>());
            trainAmbient.start();
            
            trainAmbient.getDescription(out var eventDescription);
            // The ids are looked up by name once, so Update can set the parameters by id.
            eventDescription.getParameterDescriptionByName("speed", out var parameterDescription);
            speedParamId = parameterDescription.id;
            eventDescription.getParameterDescriptionByName("state", out parameterDescription);
            stateParamId = parameterDescription.id;
            eventDescription.getParameterDescriptionByName("state", out parameterDescription);
            stateParamId = parameterDescription.id;
            eventDescription.getParameterDescriptionByName("tunnel", out parameterDescription);
            tunnelParamId = parameterDescription.id;
            paramsCached = true;
        }
        
        public void OnEnable()
        {
            // Listens for schedule completion while the component is enabled; OnDisable removes
            // the listener.
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished,
                TrainScheduleFinished, false);
        }

        private void OnDisable()
        {
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished,
                TrainScheduleFinished);
        }

        private void Update()
        {
            if (!paramsCached)
            {
                return;
            }
            
            trainAmbient.setParameterByID(speedParamId, Train.CurrentSpeedKmph);
            // State 1 means no stop reasons. With stop reasons, 2 means the train is still moving
            // and 0 means it is stopped. For example, braking for a signal at speed 30 gives 2.
            if (Train.StopReasons.Count > 0) { state = Train.CurrentSpeed > 0 ? 2 : 0; }
            else { state = 1; }
            trainAmbient.setParameterByID(stateParamId, state);
        }
        
        private void OnDestroy()
        {
            // Lets the event fade out before its instance is released.
            trainAmbient.stop(STOP_MODE.ALLOWFADEOUT);
            trainAmbient.release();
        }
        
        void TrainScheduleFinished(object[] args)
        {
            if (Train == null) return;
            // The event is raised for any train, so only events whose first argument is this train
            // play the clip.
            if ((Game.Train.Train) args[0] != Train) return;

            RuntimeManager.PlayOneShot(FinishedClip, transform.position);
            
        }
    }
}
