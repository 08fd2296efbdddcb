// Stand-in for Vuplex 3D WebView's WebViewPrefab: a plain web view object with no browser behind it. It builds the
// prefab's children (view, "VideoRectPositioner", a collider with renderer, filter and input detector) and an
// initialized StandaloneWebView whose page events a test can raise.
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public partial class WebViewPrefab : MonoBehaviour
    {
        public IWebView WebView { get; private set; }
        public Collider Collider { get; private set; }
        public float PixelDensity { get; set; } = 1f;
        public float Resolution { get; set; } = 1300f;
        public DragMode DragMode { get; set; }
        public float DragThreshold { get; set; }
        public float ScrollingSensitivity { get; set; }
        public bool LogConsoleMessages { get; set; }
        public bool KeyboardEnabled { get; set; } = true;
        public bool ScrollingEnabled { get; set; } = true;
        public bool ClickingEnabled { get; set; } = true;
        public bool HoveringEnabled { get; set; } = true;
        public bool CursorIconsEnabled { get; set; } = true;
        public Material Material { get; set; }
        public Camera Camera { get; private set; }
        Vector2 sizeInUnits;

        public static WebViewPrefab Instantiate(float width, float height)
        {
            WebViewPrefab prefab = new GameObject("WebViewPrefab").AddComponent<WebViewPrefab>();
            GameObject view = new GameObject("WebViewPrefabResizer");
            view.transform.SetParent(prefab.transform);
            new GameObject("VideoRectPositioner").transform.SetParent(view.transform);
            GameObject colliderObject = new GameObject("WebViewPrefabView");
            colliderObject.transform.SetParent(view.transform);
            colliderObject.AddComponent<MeshFilter>();
            colliderObject.AddComponent<MeshRenderer>();
            colliderObject.AddComponent<Internal.ViewportMaterialView>();
            colliderObject.AddComponent<DefaultPointerInputDetector>();
            prefab.Collider = colliderObject.AddComponent<MeshCollider>();
            prefab.WebView = new StandaloneWebView();
            prefab.Resize(width, height);
            return prefab;
        }

        public Task WaitUntilInitialized()
        {
            return Task.CompletedTask;
        }

        public void Resize(float width, float height)
        {
            sizeInUnits = new Vector2(width, height);
            ((Internal.BaseWebView)WebView).Resize(Mathf.RoundToInt(width * Resolution * PixelDensity), Mathf.RoundToInt(height * Resolution * PixelDensity));
        }

        public void SetCamera(Camera camera)
        {
            Camera = camera;
        }

        void OnDestroy()
        {
            WebView?.Dispose();
        }
    }
}
