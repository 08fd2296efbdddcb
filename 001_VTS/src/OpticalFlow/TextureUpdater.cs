using UnityEngine;
using UnityEngine.Events;

namespace OpticalFlow {
    /// <summary>
    /// A concrete non-generic subclass, because Unity cannot serialize a generic
    /// UnityEvent&lt;T&gt; field directly.
    /// </summary>
    [System.Serializable]
    public class TextureUpdateEvent : UnityEvent<Texture> { }

    /// <summary>
    /// A base class for any component that needs to update a texture every frame.
    /// </summary>
    public class TextureUpdater : MonoBehaviour {

        /// <summary>
        /// Subclasses invoke this with each new texture; listeners are wired in the Inspector.
        /// </summary>
        [SerializeField]
        protected TextureUpdateEvent textureUpdateEvent;
    }
}
