using FMODUnity;

namespace Game.Maintenance
{
    /// <summary>
    /// The alert sound played with every disruption notification. The enabled
    /// DisruptionNotificationController sets the event; until then nothing is played.
    /// </summary>
    public static class DisruptionSting
    {
        public static EventReference StingEvent;

        public static void Play()
        {
            if (StingEvent.IsNull)
            {
                return;
            }

            RuntimeManager.PlayOneShot(StingEvent);
        }
    }
}
