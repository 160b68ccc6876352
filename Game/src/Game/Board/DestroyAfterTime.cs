/*
 * Starts a coroutine that waits the given number of seconds and then destroys the whole host
 * GameObject.
 */
using System.Collections;
using UnityEngine;

namespace Game.Board
{
    public class DestroyAfterTime : MonoBehaviour
    {
        public void DestroyAfter(float time) { StartCoroutine(DestroyDelayed(time)); }

        private IEnumerator DestroyDelayed(float time)
        {
            yield return new WaitForSeconds(time);
            Destroy(gameObject);
        }
    }
}
