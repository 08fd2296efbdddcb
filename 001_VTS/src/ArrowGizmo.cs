using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a RotationArrowGizmo rendered into a RawImage while IsShown is true, and tears it down
/// when it turns false.
/// </summary>
public class ArrowGizmo : MonoBehaviour
{
    private const string LOG_TAG = "[ArrowRender3D]";
    
    [Header("Prefab & UI")]
    public GameObject ArrowCamPrefab;       // A prefab containing RotationArrowGizmo + a Camera
    public UnityEngine.UI.RawImage OutputRawImage;
    
    [Header("Control")]
    public bool IsShown;

    /// <summary>
    /// Shared across all instances so each visible gizmo gets its own world slot and cameras never
    /// see each other's gizmo.
    /// </summary>
    private static HashSet<int> usedIndices = new HashSet<int>();
    private int myIndex = -1;

    [Header("Gizmo Colors")]
    public Color ColorXTop;
    public Color ColorYTop;
    public Color ColorZTop;
    public Color ColorXAxis;
    public Color ColorYAxis;
    public Color ColorZAxis;
    public Color CenterColor;

    [Header("Camera Background Color")]
    public Color CamBackgroundColor = Color.white;

    [Range(0f, 1f)]
    public float mixInBlack = 0.1f; // applies to top parts

    // Instance references only while shown
    private GameObject arrowCamInstance;
    private Camera arrowCamera;
    private RotationArrowGizmo gizmo;
    private RenderTexture arrowRenderTexture;

    // Track if we are currently shown
    private bool isCurrentlyShown = false;

    // Update is called once per frame
    private void Update()
    {
        // If we want to be shown but are not, create
        if (IsShown && arrowCamInstance == null)
        {
            showArrowCam();
            // Returns so the hide check is skipped in the frame the gizmo is created.
            return;
        }
        // If we do NOT want to be shown but are, destroy
        if (!IsShown && arrowCamInstance != null)
        {
            hideArrowCam();
        }
    }

    private void OnDestroy()
    {
        // Just in case, destroy stuff
        if (isCurrentlyShown)
        {
            hideArrowCam();
        }
    }


    private void showArrowCam()
    {
        // Find a free index
        myIndex = 0;
        // Takes the lowest free slot; e.g. with 0 and 2 in use, this picks 1.
        while (usedIndices.Contains(myIndex))
        {
            myIndex++;
        }
        usedIndices.Add(myIndex);

        // 1) Instantiate the prefab
        arrowCamInstance = Instantiate(ArrowCamPrefab, transform);

        // 2) Grab references for convenience
        gizmo = arrowCamInstance.GetComponentInChildren<RotationArrowGizmo>();
        arrowCamera = gizmo == null ? null : gizmo.GetCamera();
        if (gizmo == null || arrowCamera == null)
        {
            Debug.LogError($"{LOG_TAG} Prefab is null or does not contain a Camera!");
            // Returns with the index reserved and the instance kept; isCurrentlyShown stays false,
            // so OnDestroy will not clean it up.
            return;
        }
        // Each slot sits 1000 units apart along x and far above the scene, which keeps it out of
        // other cameras' views.
        arrowCamInstance.transform.position = new Vector3(myIndex * 1000f, 10000f, 0f);

        // 3) Create a render texture
        arrowRenderTexture = new RenderTexture(512, 512, 24, RenderTextureFormat.ARGB32);
        arrowRenderTexture.useMipMap = true;
        arrowRenderTexture.autoGenerateMips = true;
        arrowRenderTexture.antiAliasing = 4;
        arrowRenderTexture.Create();

        // 4) Assign the RenderTexture to camera & RawImage
        arrowCamera.targetTexture = arrowRenderTexture;
        if (OutputRawImage != null)
        {
            OutputRawImage.texture = arrowRenderTexture;
        }

        // 5) Set camera background color & colors for gizmo
        gizmo.SetCamBackgroundColor(CamBackgroundColor);
        gizmo.SetColors(ColorXTop, ColorYTop, ColorZTop,
            ColorXAxis, ColorYAxis, ColorZAxis,
            CenterColor);
        gizmo.SetMixInBlack(mixInBlack);

        // 6) Enable camera
        arrowCamera.enabled = true;

        // Mark that we're shown
        isCurrentlyShown = true;
    }

    /// <summary>
    /// Each step checks for null, so this also tidies up after a half-finished showArrowCam.
    /// </summary>
    private void hideArrowCam()
    {
        // Clear reference
        if (gizmo != null)
        {
            gizmo = null;
        }

        // Disable camera, release texture
        if (arrowCamera != null)
        {
            arrowCamera.enabled = false;
            // The camera is detached from the texture before the texture is released.
            arrowCamera.targetTexture = null;
            arrowCamera = null;
        }

        if (arrowRenderTexture != null)
        {
            // Release before destroying
            arrowRenderTexture.Release();
            Destroy(arrowRenderTexture);
            arrowRenderTexture = null;
        }

        // Destroy the instance
        if (arrowCamInstance != null)
        {
            Destroy(arrowCamInstance);
            arrowCamInstance = null;
        }

        // Also clear RawImage
        if (OutputRawImage != null)
        {
            OutputRawImage.texture = null;
        }

        // Gives the slot back so a later gizmo can reuse it.
        if (myIndex != -1) {
            usedIndices.Remove(myIndex);
            myIndex = -1;
        }

        // Mark that we are no longer shown
        isCurrentlyShown = false;
    }
    
    public void SetRotation(Quaternion rotationToSet)
    {
        // Ignored while hidden or before setup has finished.
        if (isCurrentlyShown && gizmo != null)
        {
            gizmo.SetRotation(rotationToSet);
        }
    }
}
