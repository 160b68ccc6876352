// Stand-in for the GOG Galaxy sample listeners (GalaxyExample): there is no GOG client, so they never sign in; see README.
using UnityEngine;

namespace GalaxyExample
{
    public class AuthenticationListener : MonoBehaviour
    {
    }

    public class GogServicesConnectionStateListener : MonoBehaviour
    {
    }

    public class GogEncryptedAppTicketListener : MonoBehaviour
    {
    }
}
