using UnityEngine;

namespace OpticalFlow.Demo {
    /// <summary>
    /// A framebuffer object consisting of two RenderTextures, allowing you to easily read from the first buffer and write
    /// to the second. Simply swap after use.
    /// </summary>
    public class FBO : System.IDisposable {

        public RenderTexture ReadBuffer {
            get { return buffers[read]; }
        }
        public RenderTexture WriteBuffer {
            get { return buffers[write]; }
        }

        /// <summary>
        /// Always exactly two buffers; read and write hold the indices 0 and 1 and never point at
        /// the same one.
        /// </summary>
        protected RenderTexture[] buffers;
        protected int read = 0;
        protected int write = 1;

        public FBO(int width, int height, RenderTextureFormat format = RenderTextureFormat.ARGBFloat, FilterMode filterMode = FilterMode.Point) {
            buffers = new RenderTexture[] { CreateBuffer(width, height, format, filterMode), CreateBuffer(width, height, format, filterMode) };
        }

        /// <summary>
        /// "Swaps" the current read and write buffers.
        /// </summary>
        public void Swap() {
            // Swaps the indices only, with no pixel copy, so last pass's WriteBuffer becomes this
            // pass's ReadBuffer.
            int temp = read;
            read = write;
            write = temp;
        }

        /// <summary>
        /// Creates a RenderTexture buffer with specific parameters.
        /// </summary>
        protected RenderTexture CreateBuffer(int width, int height, RenderTextureFormat format, FilterMode filterMode) {
            // Depth 0 means no depth buffer, which is enough for full-screen blits.
            RenderTexture buffer = new RenderTexture(width, height, 0) {format = format};
            buffer.filterMode = filterMode;
            // Repeat wraps samples outside 0..1 back around instead of clamping at the edges.
            buffer.wrapMode = TextureWrapMode.Repeat;
            buffer.Create();
            return buffer;
        }

        /// <summary>
        /// Releases the GPU memory for both buffers; calling it before further use requires the
        /// buffers to be recreated.
        /// </summary>
        public void Dispose() {
            buffers[0].Release();
            buffers[1].Release();
        }
    }
}
