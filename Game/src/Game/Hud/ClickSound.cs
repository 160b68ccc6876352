/*
 * Plays the configured FMOD event once at this object's position on each pointer click; Play is
 * public, so it can also be triggered without a click.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud
{
    public class ClickSound : MonoBehaviour, IPointerClickHandler
    {
        public EventReference ClickAudio;
        public void OnPointerClick(PointerEventData eventData)
        {
            Play();
        }

        public void Play()
        {
            RuntimeManager.PlayOneShot(ClickAudio, transform.position);
        }
    }
}
