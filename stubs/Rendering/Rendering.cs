// Stand-in for Unity rendering (UnityEngine.Rendering, UnityEngine.Rendering.Universal): Volume, VolumeProfile, SortingGroup, Light2D as plain holders; nothing is drawn. See README.
namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject
    {
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public float blendDistance;

        [Range(0f, 1f)]
        public float weight = 1f;

        public VolumeProfile sharedProfile;

        public VolumeProfile profile
        {
            get => sharedProfile;
            set => sharedProfile = value;
        }
    }

    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Light2D : MonoBehaviour
    {
        public enum LightType
        {
            Parametric,
            Freeform,
            Sprite,
            Point,
            Global,
        }

        public LightType lightType { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float pointLightInnerRadius { get; set; }

        public float pointLightOuterRadius { get; set; } = 1f;
    }
}
