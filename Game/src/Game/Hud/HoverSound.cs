/*
 * Plays a hover sound each time the pointer enters this UI element; if no emitter is assigned,
 * Awake adds one bound to the UI hover event path.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud
{
    public class HoverSound : MonoBehaviour, IPointerEnterHandler
    {
        public StudioEventEmitter HoverAudio;

        private void Awake()
        {
            if (HoverAudio != null) return;
            HoverAudio = gameObject.AddComponent<StudioEventEmitter>();
            HoverAudio.EventReference = RuntimeManager.PathToEventReference("event:/UI/hover");
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            HoverAudio.Play();
        }
    }
}
