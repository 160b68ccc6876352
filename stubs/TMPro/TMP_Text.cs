// Stand-in for TextMeshPro (TMPro): text components that keep their text and settings and draw nothing, so rendered sizes are zero; see README.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [System.Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }

    /// <summary>
    /// The values here run from 0 to 4 and differ from TextMeshPro's flag-combined values, so
    /// stored numbers do not carry over.
    /// </summary>
    public enum TextAlignmentOptions
    {
        TopLeft,
        Left,
        Right,
        BottomLeft,
        BottomRight
    }

    public enum TextOverflowModes
    {
        Overflow
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public static class TMP_Settings
    {
        // No TMP settings asset is loaded; whoever builds the scene may set the default font.
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID()
        {
            return linkId;
        }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public static class TMP_TextUtilities
    {
        // Nothing is laid out on screen, so no link lies under any point.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex LinkTag = new Regex("<link=\"?([^\">]*)\"?>", RegexOptions.Singleline);

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected Vector4 m_margin;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected Color32 m_faceColor = new Color32(255, 255, 255, 255);

        private TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                {
                    return;
                }
                m_text = value ?? string.Empty;
                m_textInfo = null;
                SetVerticesDirty();
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set { m_fontStyle = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public virtual Vector4 margin
        {
            get { return m_margin; }
            set { m_margin = value; }
        }

        public bool enableWordWrapping
        {
            get { return m_enableWordWrapping; }
            set { m_enableWordWrapping = value; }
        }

        public TextOverflowModes overflowMode
        {
            get { return m_overflowMode; }
            set { m_overflowMode = value; }
        }

        public Color32 faceColor
        {
            get { return m_faceColor; }
            set { m_faceColor = value; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        // Nothing is drawn, so no text ever exceeds its box and the drawn extent is empty.
        public bool isTextOverflowing
        {
            get { return false; }
        }

        public bool isTextTruncated
        {
            get { return false; }
        }

        public Bounds textBounds
        {
            get { return new Bounds(Vector3.zero, Vector3.zero); }
        }

        public Vector2 GetRenderedValues()
        {
            return Vector2.zero;
        }

        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            return Vector2.zero;
        }

        // The parsed text: its <link="id"> tags, in order.
        public TMP_TextInfo textInfo
        {
            // Links are reparsed on the first read after the text changes, so a new text's links
            // show at once. TMP_Text only refreshes textInfo when its mesh is rebuilt, for example
            // by ForceMeshUpdate.
            get
            {
                if (m_textInfo == null)
                {
                    m_textInfo = ParseTextInfo();
                }
                return m_textInfo;
            }
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void ForceMeshUpdate()
        {
            m_textInfo = ParseTextInfo();
        }

        private TMP_TextInfo ParseTextInfo()
        {
            var links = new List<TMP_LinkInfo>();
            foreach (Match match in LinkTag.Matches(m_text))
            {
                links.Add(new TMP_LinkInfo { linkId = match.Groups[1].Value });
            }
            return new TMP_TextInfo { linkInfo = links.ToArray() };
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingLayerID { get; set; }

        public int sortingOrder { get; set; }
    }
}
