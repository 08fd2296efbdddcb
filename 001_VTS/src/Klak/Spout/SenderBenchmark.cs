/*
 * Builds a 4x4 grid of child objects, each with a Camera and a SpoutSender, then every 0.3 seconds
 * randomly destroys or recreates one of them so senders keep starting and stopping. All cameras
 * render into one shared render texture. Each sender is set to capture from its own camera, keep
 * alpha, and use the object's name as its Spout name.
 */
using System.Collections;
using UnityEngine;

namespace Klak.Spout
{
    // Large scale benchmark scene of Spout senders
    internal class SenderBenchmark : MonoBehaviour
    {
        [SerializeField] private SpoutResources _resources;

        /// <summary>
        /// Created once in Start and shared by every camera, so instances made later render into
        /// the same texture.
        /// </summary>
        RenderTexture _targetRT;
        /// <summary>
        /// One slot per grid cell; a null slot means that cell's sender is currently destroyed.
        /// </summary>
        GameObject[] _instances = new GameObject[16];

        IEnumerator Start()
        {
            _targetRT = new RenderTexture(256, 256, 32);

            for (var i = 0; i < 16; i++) _instances[i] = CreateInstance(i);

            var interval = new WaitForSeconds(0.3f);

            while (true)
            {
                // The integer overload of Random.Range excludes its upper bound, so indices 0 to
                // 14 are drawn and slot 15 keeps the instance created above.
                var i = Random.Range(0, 15);
                if (_instances[i] == null)
                    _instances[i] = CreateInstance(i);
                else
                {
                    Destroy(_instances[i]);
                    _instances[i] = null;
                }

                // The one cached WaitForSeconds is reused on every pass, so the loop toggles one
                // slot every 0.3 seconds for as long as the component lives.
                yield return interval;
            }
        }

        GameObject CreateInstance(int index)
        {
            // Camera component for capturing frames.
            var components = new[] {typeof(Camera), typeof(SpoutSender)};
            var gameObject = new GameObject($"Sender {index}", components);

            // Collocate them on a grid.
            var x = (index % 4 + 0.5f) / 4 - 0.5f;
            // Integer division gives the row. For example, index 5 is column 1 and row 1, so x =
            // 1.5/4 - 0.5 = -0.125 and y = -0.125. Cells are 0.25 apart and centred on the parent.
            var y = (index / 4 + 0.5f) / 4 - 0.5f;
            gameObject.transform.parent = transform;
            gameObject.transform.localPosition = new Vector3(x, y, -10);

            // Camera settings
            var camera = gameObject.GetComponent<Camera>();
            camera.orthographic = true;
            // An orthographic size of 0.125 is half the view height, so each camera sees 0.25
            // units, exactly one grid cell.
            camera.orthographicSize = 1.0f / 8;
            camera.targetTexture = _targetRT;

            // Spout sender settings
            var sender = gameObject.GetComponent<SpoutSender>();
            // SetResources is called before any other setting, while the component still sits on
            // the new object.
            sender.SetResources(_resources);
            sender.spoutName = gameObject.name;
            sender.keepAlpha = true;
            sender.captureMethod = CaptureMethod.Camera;
            sender.sourceCamera = camera;

            return gameObject;
        }
    }
}
