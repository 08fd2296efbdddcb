// Stand-in for TextMesh Pro's TMP_TextInfo, TMP_CharacterInfo, TMP_MeshInfo and
// TMP_VertexDataUpdateFlags (TMPro): what TMP_Text.ForceMeshUpdate measured.
using UnityEngine;

namespace TMPro
{
    public partial class TMP_TextInfo
    {
        public int characterCount;

        public int lineCount;

        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];

        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    public partial struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int lineNumber;
        public int materialReferenceIndex;
        public int vertexIndex;
        public Vector3 bottomLeft;
        public Vector3 topLeft;
        public Vector3 topRight;
        public Vector3 bottomRight;
    }

    public partial struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }

    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Uv0 = 2,
        Uv2 = 4,
        Uv4 = 8,
        Colors32 = 16,
        All = 255
    }
}
