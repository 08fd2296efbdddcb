/*
 * Starts the webcam chosen by index and, on each frame with a new camera image, passes the
 * WebCamTexture to textureUpdateEvent listeners. It also blits that image over this camera's
 * output and stops the device on destroy.
 */
using UnityEngine;
using UnityEngine.Events;

namespace OpticalFlow.Demo {
    public class WebCamUpdater : TextureUpdater {

        /// <summary>
        /// Actual delivered size, which may differ from the requested width and height.
        /// </summary>
        public int Width {
            get { return webCamTexture.width; }
        }
        public int Height {
            get { return webCamTexture.height; }
        }

        public int webcamID;
        [SerializeField]
        protected WebCamTexture webCamTexture;
        [SerializeField]
        protected int width = 512;
        [SerializeField]
        protected int height = 512;

        private void Start() {
            var currentCamera = WebCamTexture.devices[webcamID];
            webCamTexture = new WebCamTexture(currentCamera.name, width, height);
            webCamTexture.Play();
        }

        private void Update() {
            // Fires only on frames where the camera produced a new image.
            if (webCamTexture != null && webCamTexture.didUpdateThisFrame) {
                textureUpdateEvent.Invoke(webCamTexture);
            }
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination) {
            Graphics.Blit(webCamTexture, destination);
        }

        protected void OnDestroy() {
            if (webCamTexture != null) {
                webCamTexture.Stop();
                Destroy(webCamTexture);
                webCamTexture = null;
            }
        }
    }
}
