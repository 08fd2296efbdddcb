// Stand-in for the engine's Graphics, GL, Gizmos and ScreenCapture (UnityEngine): no GPU. Blit and CopyTexture copy
// CPU pixels between textures (nearest pixel; a material's shader is not run), drawing calls do nothing.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class Graphics
    {
        public static RenderBuffer activeColorBuffer { get { return default(RenderBuffer); } }

        private static void Copy(Texture source, Texture dest, Vector2 scale, Vector2 offset)
        {
            Color32[] dst = dest != null ? dest.PixelData : (RenderTexture.active != null ? RenderTexture.active.PixelData : null);
            Texture target = dest ?? RenderTexture.active;
            if (source == null || dst == null || target == null || source.PixelData == null)
            {
                return;
            }
            int w = target.width, h = target.height;
            Color32[] from = source == target ? (Color32[])dst.Clone() : null;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    float u = (x + 0.5f) / w * scale.x + offset.x;
                    float v = (y + 0.5f) / h * scale.y + offset.y;
                    dst[y * w + x] = from != null ? from[System.Math.Clamp((int)(v * h), 0, h - 1) * w + System.Math.Clamp((int)(u * w), 0, w - 1)] : source.Sample(u, v);
                }
            }
            if (target is Texture2D t2)
            {
                t2.IncrementUpdateCount();
            }
        }

        public static void Blit(Texture source, RenderTexture dest)
        {
            Copy(source, dest, Vector2.one, Vector2.zero);
        }

        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            Copy(source, dest, scale, offset);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
            Copy(source, dest, Vector2.one, Vector2.zero);
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass, int destDepthSlice)
        {
            Copy(source, dest, Vector2.one, Vector2.zero);
        }

        public static void Blit(Texture source, Material mat, int pass = -1)
        {
            Copy(source, null, Vector2.one, Vector2.zero);
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            Copy(src, dst, Vector2.one, Vector2.zero);
        }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            Copy(src, dst, Vector2.one, Vector2.zero);
        }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            Color32[] from = src != null ? src.PixelData : null;
            Color32[] to = dst != null ? dst.PixelData : null;
            if (from == null || to == null)
            {
                return;
            }
            for (int y = 0; y < srcHeight; y++)
            {
                for (int x = 0; x < srcWidth; x++)
                {
                    int sx = srcX + x, sy = srcY + y, dx = dstX + x, dy = dstY + y;
                    if (sx >= 0 && sy >= 0 && sx < src.width && sy < src.height && dx >= 0 && dy >= 0 && dx < dst.width && dy < dst.height)
                    {
                        to[dy * dst.width + dx] = from[sy * src.width + sx];
                    }
                }
            }
        }

        public static void ExecuteCommandBuffer(CommandBuffer buffer)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null, int pass = -1)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }
    }

    public partial struct RenderBuffer
    {
    }

    public static partial class GL
    {
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;
        public const int LINES = 1;
        public const int LINE_STRIP = 2;

        public static bool sRGBWrite { get; set; }
        public static bool invertCulling { get; set; }
        public static bool wireframe { get; set; }

        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f)
        {
            Color32[] px = RenderTexture.active != null ? RenderTexture.active.PixelData : null;
            if (clearColor && px != null)
            {
                System.Array.Fill(px, new Color32((byte)(Mathf.Clamp01(backgroundColor.r) * 255f), (byte)(Mathf.Clamp01(backgroundColor.g) * 255f),
                    (byte)(Mathf.Clamp01(backgroundColor.b) * 255f), (byte)(Mathf.Clamp01(backgroundColor.a) * 255f)));
            }
        }

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void LoadPixelMatrix() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void Color(Color c) { }
        public static void Flush() { }
        public static void IssuePluginEvent(System.IntPtr callback, int eventID) { }
        public static void Viewport(Rect pixelRect) { }
    }

    public static partial class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
    }

    public static partial class ScreenCapture
    {
        public enum StereoScreenCaptureMode { LeftEye = 1, RightEye = 2, BothEyes = 3 }

        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
        }

        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            return new Texture2D(Screen.width * superSize, Screen.height * superSize, TextureFormat.RGBA32, false);
        }

        public static void CaptureScreenshotIntoRenderTexture(RenderTexture renderTexture)
        {
        }
    }
}
