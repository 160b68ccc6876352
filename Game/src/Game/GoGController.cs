/*
 * Keeps the sign-in state and listener references, and Signed stores the galaxy ID and marks
 * sign-in before starting the late achievement setup and the ModIOUnity user with the ID read back
 * through the scene controller.
 */
using Game.Context;
using UnityEngine;

namespace Game
{
    public class GoGController : MonoBehaviour
    // ReSharper disable InconsistentNaming
    {
        public AuthenticationListener authListener;

        public GogServicesConnectionStateListener gogServicesConnectionStateListener;

        public GogEncryptedAppTicketListener encryptedAppTicketListener;

        public bool SignedIn = false;

        public string GalaxyID;

        public void Signed(string galaxyID)
        {
            GalaxyID=galaxyID;
            SignedIn = true;
            Ctx.Deps.AchievementController.InitializeLateForGoG();
            ModIO.ModIOUnity.InitializeForUser(Ctx.Deps.SceneController.goGController.GalaxyID.ToString());
        }

    }
}
