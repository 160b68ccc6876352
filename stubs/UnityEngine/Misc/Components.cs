// Stand-in for Unity (UnityEngine): Animator, AudioSource, Gizmos, GUI, input/cursor holders, RectTransformUtility and other small engine types, as plain holders of the values the code sets and reads; nothing is drawn or heard. Unity is not on these machines; see README.
using System;
using System.IO;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        public string currentState { get; private set; }

        /// <summary>
        /// Only records the name; Unity's Animator moves its state machine to that state and plays
        /// it.
        /// </summary>
        public void Play(string stateName) => currentState = stateName;
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop or Pause, whereas Unity clears it when the clip
        /// finishes.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        /// <summary>
        /// Copies just these four settings; Unity's copy constructor copies the whole style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            normal.textColor = other.normal.textColor;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { fontSize = 12 };
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain string that never reaches the system clipboard, unlike Unity, which reads and
        /// writes it.
        /// </summary>
        public static string systemCopyBuffer { get; set; } = "";
    }

    public class TextEditor
    {
        private int selectStart;
        private int selectEnd;

        public string text { get; set; } = "";

        public void SelectAll()
        {
            selectStart = 0;
            selectEnd = text.Length;
        }

        public void Copy()
        {
            if (selectEnd > selectStart)
            {
                GUIUtility.systemCopyBuffer = text.Substring(selectStart, selectEnd - selectStart);
            }
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public static class ScreenCapture
    {
        // Writes what the main camera renders (its clear colour: nothing is drawn) as a PNG.
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);

        /// <summary>
        /// Writes the file at once, during the call; Unity captures at the end of the frame.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int w = Screen.width * superSize;
            int h = Screen.height * superSize;
            var rt = new RenderTexture(w, h, 24);
            Camera camera = Camera.main;
            rt.Clear(camera != null ? camera.backgroundColor : Color.black);
            var texture = new Texture2D(w, h, TextureFormat.RGB24, false);
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = rt;
            texture.ReadPixels(new Rect(0, 0, w, h), 0, 0);
            RenderTexture.active = previous;
            File.WriteAllBytes(filename, texture.EncodeToPNG());
        }
    }

    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj)
        {
        }
    }

    public sealed class RectOffset
    {
        public RectOffset()
        {
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColorUsageAttribute : PropertyAttribute
    {
        public readonly bool showAlpha;
        public readonly bool hdr;

        public ColorUsageAttribute(bool showAlpha, bool hdr)
        {
            this.showAlpha = showAlpha;
            this.hdr = hdr;
        }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        private ulong u0;
        private ulong u1;

        public bool Equals(Hash128 other) => u0 == other.u0 && u1 == other.u1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(u0, u1);
        public override string ToString() => $"{u0:x16}{u1:x16}";
    }

    public enum SystemLanguage
    {
    }

    public static class Cursor
    {
    }

    public static class Input
    {
    }

    public static class RectTransformUtility
    {
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);

        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>();
            if (rects.Length == 0)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            var corners = new Vector3[4];
            bool first = true;
            var bounds = new Bounds();
            foreach (RectTransform rect in rects)
            {
                rect.GetWorldCorners(corners);
                foreach (Vector3 corner in corners)
                {
                    Vector3 local = root.InverseTransformPoint(corner);
                    if (first)
                    {
                        bounds = new Bounds(local, Vector3.zero);
                        first = false;
                    }
                    else
                    {
                        bounds.Encapsulate(local);
                    }
                }
            }
            return bounds;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // Without a camera the screen point becomes world x and y at the rect's own depth;
            // Unity instead casts a ray along the forward axis onto the rect's plane, which
            // differs when the rect is tilted.
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                return true;
            }
            Ray ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float enter) && enter <= 0f)
            {
                worldPoint = Vector3.zero;
                return false;
            }
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            if (ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world))
            {
                localPoint = rect.InverseTransformPoint(world);
                return true;
            }
            localPoint = Vector2.zero;
            return false;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? (Vector2)worldPoint : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage)
            : base(userMessage == null ? message : message + "\n" + userMessage)
        {
        }
    }
}

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        public static bool enableCaptureExceptions { get; set; } = true;
    }
}
