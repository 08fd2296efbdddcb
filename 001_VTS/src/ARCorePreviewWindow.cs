using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using UnityEngine.XR.ARSubsystems;
using static ConfigTab_Camera;

public class ARCorePreviewWindow : MonoBehaviour
{
    private const string LOG_TAG = "[CameraPreview]";

    public ARCoreFaceTracker arCoreFaceTracker;

    /// <summary>
    /// Used in editor only, where we cannot use a real preview.
    /// </summary>
    public Texture2D EditorPreviewTexture;
    public RawImage ARCorePreviewRawImage;

    /// <summary>
    /// Used to determine whether to show the camera image, the face mask, or both.
    /// </summary>
    public ConfigTab_Camera cameraConfigController;

    // I/O
    public ARCameraManager arCameraManager;
    public ARFaceManager arFaceManager;
    public CameraResolutionManager resolutionManager;
    public ARAvailabilityCheck availability;

    // Technical state members
    private RectTransform rectTransform;
    private Vector2Int ARCoreCameraSize;
    private bool cameraInitialized = false;
    private Animator ARCorePreviewWindowAnimator;

    // Application state members
    private bool shown = false;

    // Settings
    private CameraImageShowSetting cameraImageShowSetting;
    private FaceMaskShowSetting faceMaskShowSetting;

    // Fade in
    private int continuousFramesFaceFound;

    #region Auto hide timer
    private float timeFaceWindowShownFor = 0;
    #endregion

    /// <summary>
    /// Performs checks if the camera and other AR action is ready, 
    /// and then queries the camera info and starts it up, if it hasn't yet been initiated.
    /// </summary>
    private void TryToGetCameraInfo()
    {

        // -------------------------PREVIEW WINDOW SETUP-------------------------
        // Correcting preview window dimensions to match the ARCore supplied camera image.

        if (!cameraInitialized && availability.IsReady())
        {
            // On device, setup waits until the resolution manager knows the size. Desktop proceeds
            // at once using the editor texture.
            if (PlatformHelper.IsDesktop || (resolutionManager.ResolutionKnown()))
            {
                // Get preview area (UI Image) dimensions.
                rectTransform = (RectTransform)transform;

                // Get camera texture dimensions.
                if (PlatformHelper.IsDesktop)
                {
                    // Use hardcoded dimensions, since we don't have the camera feed (to get the dimensions from) in the editor.
                    ARCoreCameraSize = new Vector2Int(EditorPreviewTexture.height, EditorPreviewTexture.width);
                    ARCorePreviewRawImage.texture = EditorPreviewTexture;
                }
                else
                {
                    ARCoreCameraSize = resolutionManager.GetScreenResolutionARBackgroundRenderer();
                }

                // Sanity check on camera info. Prevent NaN.
                if (ARCoreCameraSize.x <= 0 || ARCoreCameraSize.y <= 0)
                {
                    // Returning early leaves cameraInitialized false, so Update retries on the
                    // next frame.
                    return;
                }

                // Calculate new aspect correct image dimensions, and apply them.
                float aspectRatio = (float)ARCoreCameraSize.x / ARCoreCameraSize.y;

                // rect is read once before resizing, so both calls use the original size. Example:
                // a 480x640 camera gives aspect 0.75, so a 400-wide, 600-high area becomes 300
                // high and 600 wide.
                Rect rect = rectTransform.rect;
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.width * aspectRatio);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.height);

                // Going forward, skip all of the above if the camera is already prepared.
                cameraInitialized = true;
            }
        }
    }

    /// <summary>
    /// Toggles the UI preview window.
    /// </summary>
    public void Toggle()
    {
        // The auto-hide timer restarts on every call, even when the toggle is then refused.
        timeFaceWindowShownFor = 0f;
        if (!availability.IsCameraPermissionGranted(true))
        {
            Debug.LogError(LOG_TAG + " Cannot open camera, permission not granted.");
            return;
        }

        if (!availability.IsARSupported())
        {
            string frameworkName = PlatformHelper.ARFrameworkName();
            Debug.LogError(LOG_TAG + " Cannot open camera, " + frameworkName + " not supported or not installed.");
            return;
        }

        // Mutate internal state to make sure that the camera image is both ready to be used, as well as updated while shown.
        shown = !shown;

        // On desktop shown still flips, but no animation runs.
        if (!PlatformHelper.IsDesktop)
        {
            ARCorePreviewWindowAnimator.SetBool("show", shown);
            Debug.Log(LOG_TAG + " " + (shown ? "Showing" : "Hiding") + " face camera.");
        }
        else
        {
            Debug.Log(LOG_TAG + " Camera feed is not available in this version of the desktop application.");
        }
    }

    public bool IsShown()
    {
        return shown;
    }

    private void Start()
    {
        // Toggle on device needs an Animator on this object with a "show" bool.
        ARCorePreviewWindowAnimator = GetComponent<Animator>();

        if (!PlatformHelper.IsDesktop)
        {
            // On desktop the show settings are not read here.
            OnCameraConfigChanged();
        }
        // Faces added later get their mask set from this handler. Faces that already exist are set
        // in OnCameraConfigChanged.
        arFaceManager.facesChanged += ArFaceManager_facesChanged;
    }

    public void OnCameraConfigChanged()
    {
        cameraImageShowSetting = cameraConfigController.GetCameraImageShowSetting();
        faceMaskShowSetting = cameraConfigController.GetFaceMaskShowSetting();

        // set initial mask visibility
        bool showMask = faceMaskShowSetting == FaceMaskShowSetting.AlwaysShow;

        // apply to existing masks
        foreach (var face in arFaceManager.trackables)
        {
            // Existing faces are updated here because facesChanged only reports faces as they are
            // added.
            SetMask(face, showMask);
        }
    }

    private void ArFaceManager_facesChanged(ARFacesChangedEventArgs faceUpdate)
    {
        // Only newly added faces get the mask setting. Faces that were updated or removed are left
        // untouched.
        faceMaskShowSetting = cameraConfigController.GetFaceMaskShowSetting();

        // set mask visibility in case this changed
        bool showMask = faceMaskShowSetting == FaceMaskShowSetting.AlwaysShow;

        faceUpdate.added.ForEach((newFace) => SetMask(newFace, showMask));
    }

    private void SetMask(ARFace face, bool visible)
    {
        // Each face object must carry both components, otherwise GetComponent yields null here.
        face.GetComponent<ARFaceMeshVisualizer>().enabled = visible;
        face.GetComponent<MeshRenderer>().enabled = visible;
    }

    /// <summary>
    /// Sets the position of the mesh and image in local space.
    /// </summary>
    private void Update()
    {
        if (shown)
        {
            timeFaceWindowShownFor += Time.deltaTime;
            // On Android the window hides itself after the configured seconds. Toggle then flips
            // shown back to false.
            if (PlatformHelper.IsAndroid && timeFaceWindowShownFor > SingletonMonoBehaviour<VTSAndroidMediaPipeConfigWindow>.Instance().HidePreviewAfterSeconds())
            {
                timeFaceWindowShownFor = 0f;
                Toggle();
            }
        }

        // Runs every frame, shown or not, until the camera setup succeeds once.
        TryToGetCameraInfo();
    }

    private void LateUpdate()
    {
        if (!availability.IsReady())
        {
            return;
        }

        // Check if ARCore knows about at least one face.
        var trackables = arFaceManager.trackables;

        bool noFaces = false;

        // Move camera background to meet a current tracked face in device space.
        if (arFaceManager.trackables.count == 0)
        {
            noFaces = true;
        }

        bool faceFound = false;

        if (!noFaces)
        {
            foreach (var trackable in trackables)
            {
                if (trackable.trackingState == TrackingState.Tracking)
                {
                    faceFound = true;
                }
            }
        }

        if (noFaces || !faceFound)
        {
            // A single frame without a tracking face resets the fade-in count to zero.
            continuousFramesFaceFound = 0;
        }
        else
        {
            continuousFramesFaceFound++;
        }

        // Fade image in/out only if it is visible at all
        if (PlatformHelper.IsAndroid)
        {
            // Android always uses AlwaysShow, overriding the configured setting on every frame.
            cameraImageShowSetting = CameraImageShowSetting.AlwaysShow;
        }

        if (cameraImageShowSetting == CameraImageShowSetting.AlwaysShow)
        {
            // opaque white/nothing (depends on camera feed shader)
        }
        else if (cameraImageShowSetting == CameraImageShowSetting.NeverShow)
        {
            // NeverShow tints the image black instead of hiding the RawImage.
            ARCorePreviewRawImage.color = Color.black;
        }
        else if (cameraImageShowSetting == CameraImageShowSetting.ShowWhenFaceFound)
        {
            // Tracker: Calulcate color (visualize tracking progress)
            var value = Mathf.Clamp(continuousFramesFaceFound - 10, 0, 50) / 50f;
            // Fewer than 10 frames gives value 0 (subtract white), and 60 or more gives 1
            // (subtract nothing). Example: 35 frames gives 25/50 = 0.5, so grey (0.5, 0.5, 0.5) is
            // subtracted.
            var color = (value * Color.black) + (1 - value) * Color.white;

            // Alpha is zeroed so the subtraction changes only RGB, never transparency.
            color.a = 0;
            var baseColor = Color.white;
            baseColor.a = ARCorePreviewRawImage.color.a;
            ARCorePreviewRawImage.color = baseColor - color;
        }
    }
}
