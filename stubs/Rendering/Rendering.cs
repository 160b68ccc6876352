// Stand-in for Unity rendering (UnityEngine.Rendering, UnityEngine.Rendering.Universal): Volume, VolumeProfile, SortingGroup, Light2D as plain holders; nothing is drawn. See README.
namespace UnityEngine.Rendering
{
    public class Volume : MonoBehaviour
    {
        [Range(0f, 1f)]
        public float weight = 1f;
    }

    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;
    }
}
