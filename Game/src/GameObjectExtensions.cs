/*
 * Calls SetActive only when the requested state differs from the object's own activeSelf flag, and
 * otherwise does nothing.
 */
using UnityEngine;

public static class GameObjectExtensions
{
    public static void SetActiveWithCheck(this GameObject gameObject, bool activate)
    {
        if (activate && gameObject.activeSelf || !activate && !gameObject.activeSelf)
        {
            return;
        }

        gameObject.SetActive(activate);
    }
}
