// Stand-in for the engine's AR packages (UnityEngine.XR.ARFoundation, UnityEngine.XR.ARSubsystems): plain face,
// camera and session types. No AR device is present: subsystems are not running and no faces are ever tracked.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;

namespace UnityEngine.XR.ARSubsystems
{
    public enum TrackingState { None = 0, Limited = 1, Tracking = 2 }

    public enum NotTrackingReason { None = 0, Initializing = 1, Relocalizing = 2, InsufficientLight = 3, InsufficientFeatures = 4, ExcessiveMotion = 5, Unsupported = 6 }

    public partial struct TrackableId : IEquatable<TrackableId>
    {
        public ulong subId1;
        public ulong subId2;

        public static TrackableId invalidId { get { return default(TrackableId); } }

        public bool Equals(TrackableId other)
        {
            return subId1 == other.subId1 && subId2 == other.subId2;
        }

        public override bool Equals(object obj)
        {
            return obj is TrackableId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(subId1, subId2);
        }

        public override string ToString()
        {
            return subId1.ToString("X16") + "-" + subId2.ToString("X16");
        }
    }

    public partial struct XRCameraConfiguration : IEquatable<XRCameraConfiguration>
    {
        public XRCameraConfiguration(IntPtr handle, Vector2Int resolution, int? framerate)
        {
            this.handle = handle;
            this.resolution = resolution;
            this.framerate = framerate;
        }

        public IntPtr handle { get; }
        public Vector2Int resolution { get; }
        public int width { get { return resolution.x; } }
        public int height { get { return resolution.y; } }
        public int? framerate { get; }

        public bool Equals(XRCameraConfiguration other)
        {
            return handle == other.handle && resolution.Equals(other.resolution) && framerate == other.framerate;
        }

        public override bool Equals(object obj)
        {
            return obj is XRCameraConfiguration other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(handle, resolution, framerate);
        }

        public static bool operator ==(XRCameraConfiguration a, XRCameraConfiguration b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(XRCameraConfiguration a, XRCameraConfiguration b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return width + "x" + height + " at " + framerate + " Hz";
        }
    }

    public partial class XRCameraSubsystem
    {
        public bool running { get { return false; } }
    }

    public partial class XRFaceSubsystem
    {
        public bool running { get { return false; } }
    }

    public partial class XRSessionSubsystem
    {
        public bool running { get { return false; } }
    }
}

namespace UnityEngine.XR.ARFoundation
{
    using UnityEngine.XR.ARSubsystems;

    public enum ARSessionState { None = 0, Unsupported = 1, CheckingAvailability = 2, NeedsInstall = 3, Installing = 4, Ready = 5, SessionInitializing = 6, SessionTracking = 7 }

    public partial class ARTrackable : MonoBehaviour
    {
        public TrackableId trackableId { get; internal set; }
        public TrackingState trackingState { get; internal set; }
        public bool pending { get { return false; } }
    }

    public partial class ARFace : ARTrackable
    {
        public NativeArray<Vector3> vertices { get { return new NativeArray<Vector3>(0, Allocator.None); } }
        public NativeArray<Vector3> normals { get { return new NativeArray<Vector3>(0, Allocator.None); } }
        public NativeArray<Vector2> uvs { get { return new NativeArray<Vector2>(0, Allocator.None); } }
        public NativeArray<int> indices { get { return new NativeArray<int>(0, Allocator.None); } }
        public Transform leftEye { get { return null; } }
        public Transform rightEye { get { return null; } }
        public Transform fixationPoint { get { return null; } }
    }

    public partial class ARFaceMeshVisualizer : MonoBehaviour
    {
        public Mesh mesh { get; private set; }
    }

    public partial struct ARFacesChangedEventArgs
    {
        public ARFacesChangedEventArgs(List<ARFace> added, List<ARFace> updated, List<ARFace> removed)
        {
            this.added = added;
            this.updated = updated;
            this.removed = removed;
        }

        public List<ARFace> added { get; }
        public List<ARFace> updated { get; }
        public List<ARFace> removed { get; }
    }

    public partial struct TrackableCollection<TTrackable> : IEnumerable<TTrackable>
    {
        private readonly Dictionary<TrackableId, TTrackable> trackables;

        internal TrackableCollection(Dictionary<TrackableId, TTrackable> trackables)
        {
            this.trackables = trackables;
        }

        public int count { get { return trackables?.Count ?? 0; } }

        public TTrackable this[TrackableId trackableId] { get { return trackables[trackableId]; } }

        public bool TryGetTrackable(TrackableId trackableId, out TTrackable trackable)
        {
            trackable = default(TTrackable);
            return trackables != null && trackables.TryGetValue(trackableId, out trackable);
        }

        public IEnumerator<TTrackable> GetEnumerator()
        {
            return (trackables ?? new Dictionary<TrackableId, TTrackable>()).Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public partial class ARFaceManager : MonoBehaviour
    {
        private readonly Dictionary<TrackableId, ARFace> faces = new Dictionary<TrackableId, ARFace>();

        public event Action<ARFacesChangedEventArgs> facesChanged;

        public GameObject facePrefab { get; set; }
        public int requestedMaximumFaceCount { get; set; } = 1;
        public int currentMaximumFaceCount { get { return 0; } }
        public int supportedFaceCount { get { return 0; } }
        public XRFaceSubsystem subsystem { get { return null; } }
        public TrackableCollection<ARFace> trackables { get { return new TrackableCollection<ARFace>(faces); } }

        public ARFace GetFace(TrackableId faceId)
        {
            return faces.TryGetValue(faceId, out ARFace face) ? face : null;
        }
    }

    public partial struct ARCameraFrameEventArgs
    {
        public List<Texture2D> textures { get; set; }
        public long? timestampNs { get; set; }
    }

    public partial class ARCameraManager : MonoBehaviour
    {
        public event Action<ARCameraFrameEventArgs> frameReceived;

        public XRCameraSubsystem subsystem { get { return null; } }
        public bool permissionGranted { get { return false; } }
        public XRCameraConfiguration? currentConfiguration { get; set; }
        public bool autoFocusRequested { get; set; } = true;

        public NativeArray<XRCameraConfiguration> GetConfigurations(Allocator allocator)
        {
            return new NativeArray<XRCameraConfiguration>(0, allocator);
        }
    }

    public partial class ARCameraBackground : MonoBehaviour
    {
        public bool useCustomMaterial { get; set; }
        public Material customMaterial { get; set; }
        public Material material { get { return customMaterial; } }
    }

    public partial class ARSession : MonoBehaviour
    {
        public static ARSessionState state { get; private set; } = ARSessionState.Unsupported;
        public static NotTrackingReason notTrackingReason { get { return NotTrackingReason.Unsupported; } }
        public static event Action<ARSessionStateChangedEventArgs> stateChanged;

        public bool attemptUpdate { get; set; } = true;
        public bool matchFrameRateRequested { get; set; } = true;
        public XRSessionSubsystem subsystem { get { return null; } }

        public static IEnumerator CheckAvailability()
        {
            state = ARSessionState.Unsupported;
            stateChanged?.Invoke(new ARSessionStateChangedEventArgs(state));
            yield break;
        }

        public static IEnumerator Install()
        {
            yield break;
        }

        public void Reset()
        {
        }
    }

    public partial struct ARSessionStateChangedEventArgs
    {
        public ARSessionStateChangedEventArgs(ARSessionState state)
        {
            this.state = state;
        }

        public ARSessionState state { get; }
    }

    public partial class ARSessionOrigin : MonoBehaviour
    {
        public Camera camera { get; set; }
        public Transform trackablesParent { get { return transform; } }
    }
}
