/*
 * Coroutine that lowers an AudioSource's volume linearly to zero over about fadeTime seconds. It
 * then stops the source and restores the starting volume for the next play.
 */
using System.Collections;
using UnityEngine;

namespace Utils
{
    public class MusicUtils
    {
        public static IEnumerator FadeOut(AudioSource audioSource, float fadeTime)
        {
            var startVolume = audioSource.volume;

            // With a starting volume of zero the loop is skipped and the source stops at once.
            while (audioSource.volume > 0)
            {
                audioSource.volume -= startVolume * Time.deltaTime / fadeTime;
                yield return null;
            }

            audioSource.Stop();
            audioSource.volume = startVolume;
        }
    }
}
