// Stand-in for TextMesh Pro's TMP_Text (TMPro): keeps the text and style set on it; ForceMeshUpdate
// measures the text without rich-text tags on a fixed grid (half the font size per character, 1.2
// font sizes per line) so that callers reading sizes and character info get consistent numbers.
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract partial class TMP_Text : MaskableGraphic
    {
        private static readonly Regex Tags = new Regex("<[^<>]*>");

        [SerializeField]
        protected string m_text = "";

        private bool meshDirty = true;

        private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();

        public virtual string text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? "";
                meshDirty = true;
            }
        }

        public float fontSize = 36f;

        public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;

        public bool richText = true;

        public TextOverflowModes overflowMode;

        public TextWrappingModes textWrappingMode = TextWrappingModes.Normal;

        public Vector4 margin;

        private Material m_fontMaterial;

        public Material fontMaterial
        {
            get { return m_fontMaterial ??= new Material(Shader.Find("TextMeshPro/Distance Field")); }
            set { m_fontMaterial = value; }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (meshDirty)
                {
                    ForceMeshUpdate();
                }
                return m_textInfo;
            }
        }

        public float renderedHeight => textInfo.lineCount * LineHeight;

        public float renderedWidth => MeasureWidth();

        public float preferredWidth => MeasureWidth();

        public float preferredHeight => renderedHeight;

        public Bounds textBounds => new Bounds(Vector3.zero, new Vector3(renderedWidth, renderedHeight, 0f));

        private float LineHeight => fontSize * 1.2f;

        private float CharWidth => fontSize * 0.5f;

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText?.ToString();
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            meshDirty = false;
            string shown = richText ? Tags.Replace(m_text, "") : m_text;
            var info = m_textInfo;
            info.characterCount = shown.Length;
            info.characterInfo = new TMP_CharacterInfo[shown.Length];
            int line = 0;
            int column = 0;
            int visible = 0;
            for (int i = 0; i < shown.Length; i++)
            {
                char c = shown[i];
                var ci = new TMP_CharacterInfo();
                ci.character = c;
                ci.isVisible = !char.IsWhiteSpace(c);
                ci.lineNumber = line;
                ci.vertexIndex = visible * 4;
                ci.bottomLeft = new Vector3(column * CharWidth, -(line + 1) * LineHeight, 0f);
                ci.topLeft = new Vector3(column * CharWidth, -line * LineHeight, 0f);
                ci.topRight = new Vector3((column + 1) * CharWidth, -line * LineHeight, 0f);
                ci.bottomRight = new Vector3((column + 1) * CharWidth, -(line + 1) * LineHeight, 0f);
                info.characterInfo[i] = ci;
                if (ci.isVisible)
                {
                    visible++;
                }
                if (c == '\n')
                {
                    line++;
                    column = 0;
                }
                else
                {
                    column++;
                }
            }
            info.lineCount = shown.Length == 0 ? 0 : line + 1;
            info.meshInfo = new[] { new TMP_MeshInfo { colors32 = new Color32[visible * 4] } };
        }

        public TMP_TextInfo GetTextInfo(string text)
        {
            this.text = text;
            ForceMeshUpdate();
            return m_textInfo;
        }

        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
        }

        private float MeasureWidth()
        {
            var info = textInfo;
            float width = 0f;
            foreach (var ci in info.characterInfo)
            {
                width = Mathf.Max(width, ci.topRight.x);
            }
            return width;
        }
    }
}
