// Stand-in for Unity (UnityEngine): renderers, sprites, materials, shaders, cameras and canvases as plain holders of the values the code sets and reads; nothing is drawn. Unity is not on these machines; see README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple,
        Sliced
    }

    public enum SpriteMeshType
    {
        FullRect
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay
    }

    [Flags]
    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        Normal = 8,
        Tangent = 16
    }

    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight
    }

    public enum FontStyle
    {
        Normal,
        Bold
    }

    public static class SortingLayer
    {
        private static readonly List<string> Names = new List<string> { "Default" };

        // Layers are defined in the project settings; here a name gets its id the first time it is asked for.
        public static int NameToID(string name)
        {
            int index = Names.IndexOf(name);
            if (index < 0)
            {
                Names.Add(name);
                index = Names.Count - 1;
            }
            return index;
        }

        public static string IDToName(int id) => id >= 0 && id < Names.Count ? Names[id] : "";
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
            {
                id = Ids.Count + 1;
                Ids[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<int, Color>(source.colors);
            floats = new Dictionary<int, float>(source.floats);
            textures = new Dictionary<int, Texture>(source.textures);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : new Color(0f, 0f, 0f, 0f);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => floats[nameID] = value;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        public Bounds bounds => new Bounds(new Vector3(rect.width / 2f - pivot.x, rect.height / 2f - pivot.y) / pixelsPerUnit, new Vector3(rect.width, rect.height) / pixelsPerUnit);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }

        /// <summary>
        /// The extrude and meshType arguments are ignored, because this stub builds no sprite mesh;
        /// Unity uses them to generate the sprite's geometry.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border = default)
        {
            Sprite sprite = Create(texture, rect, pivot, pixelsPerUnit);
            sprite.border = border;
            return sprite;
        }
    }

    public class Renderer : Component
    {
        private Material[] materials = new Material[0];
        private bool ownMaterial;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        public virtual Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.zero);

        public Material sharedMaterial
        {
            get => materials.Length > 0 ? materials[0] : null;
            set
            {
                materials = new[] { value };
                ownMaterial = false;
            }
        }

        // As in Unity, reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (!ownMaterial && materials.Length > 0 && materials[0] != null)
                {
                    materials[0] = new Material(materials[0]);
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                materials = new[] { value };
                ownMaterial = true;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        private Sprite spriteValue;
        private Vector2 sizeValue;

        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }

        public Sprite sprite
        {
            get => spriteValue;
            set
            {
                spriteValue = value;
                if (drawMode == SpriteDrawMode.Simple && value != null)
                {
                    sizeValue = value.bounds.size;
                }
            }
        }

        public Vector2 size
        {
            get => sizeValue;
            set => sizeValue = value;
        }

        /// <summary>
        /// Unlike Unity, whose renderer bounds are a world-space box that also covers the
        /// transform's rotation, this box only scales by lossyScale and ignores rotation. In Sliced
        /// mode it also stays centred on the position and ignores the sprite's pivot.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 position = transform != null ? transform.position : Vector3.zero;
                Vector3 scale = transform != null ? transform.lossyScale : Vector3.one;
                Vector2 local = drawMode == SpriteDrawMode.Simple && spriteValue != null ? (Vector2)spriteValue.bounds.size : sizeValue;
                Vector3 center = spriteValue != null && drawMode == SpriteDrawMode.Simple ? Vector3.Scale(spriteValue.bounds.center, scale) : Vector3.zero;
                return new Bounds(position + center, new Vector3(MathF.Abs(local.x * scale.x), MathF.Abs(local.y * scale.y), 0f));
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public Vector3 GetPosition(int index) => positions[index];

        public void SetPositions(Vector3[] newPositions)
        {
            Array.Copy(newPositions, positions, Math.Min(newPositions.Length, positions.Length));
        }

        public int GetPositions(Vector3[] result)
        {
            int n = Math.Min(result.Length, positions.Length);
            Array.Copy(positions, result, n);
            return n;
        }

        public override Bounds bounds
        {
            get
            {
                if (positions.Length == 0)
                {
                    return base.bounds;
                }
                Vector3 first = World(positions[0]);
                var b = new Bounds(first, Vector3.zero);
                foreach (Vector3 p in positions)
                {
                    b.Encapsulate(World(p));
                }
                float width = MathF.Max(startWidth, endWidth);
                b.Expand(new Vector3(width, width, 0f));
                return b;
            }
        }

        private Vector3 World(Vector3 p) => useWorldSpace || transform == null ? p : transform.TransformPoint(p);
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// A new camera here starts orthographic, whereas a camera newly added in Unity starts with
        /// perspective projection.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public Color backgroundColor { get; set; } = Color.black;
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));
            }
        }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        // Fills the target texture with the clear colour: no scene content is drawn.
        public void Render()
        {
            targetTexture?.Clear(backgroundColor);
        }

        private float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : distance * MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            float nx = (position.x / pixelWidth) * 2f - 1f;
            float ny = (position.y / pixelHeight) * 2f - 1f;
            Transform t = transform;
            return t.position + t.right * (nx * halfHeight * aspect) + t.up * (ny * halfHeight) + t.forward * position.z;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float z = Vector3.Dot(d, t.forward);
            float halfHeight = HalfHeightAt(z);
            float nx = Vector3.Dot(d, t.right) / (halfHeight * aspect);
            float ny = Vector3.Dot(d, t.up) / halfHeight;
            return new Vector3((nx + 1f) / 2f * pixelWidth, (ny + 1f) / 2f * pixelHeight, z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Transform t = transform;
            if (orthographic)
            {
                Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(origin, t.forward);
            }
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(t.position, near - t.position);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public sealed class CanvasRenderer : Component
    {
    }
}
