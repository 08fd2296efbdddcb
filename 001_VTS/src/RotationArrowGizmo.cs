/*
 * Draws a rotation gizmo and exposes the camera that renders it. SetRotation turns the gizmo's
 * main transform. Start copies MainMaterial into seven tinted materials, one per part, and blends
 * the three "top" colors toward black by mixInBlack. Colors and mixInBlack can be set before
 * Start: the setters store them and update only materials that already exist, so createMaterials
 * picks up the stored values. OnDestroy destroys the copies.
 */
using UnityEngine;

/// <summary>
/// A rotation gizmo for the model's transform:
/// - 6 mesh parts that mark rotation direction
/// - A center orb with solid gray color
/// - Updatable materials at Start()
/// </summary>
public class RotationArrowGizmo : MonoBehaviour
{
    private const string LOG_TAG = "[RotationArrowGizmo]";
    
    public Camera ArrowCam;
    public Transform MainGizmoRotationTransform;


    [Header("Base Material")]
    public Material MainMaterial;

    [Header("Mesh Renderers")]
    public MeshRenderer rend_X_Top;
    public MeshRenderer rend_Y_Top;
    public MeshRenderer rend_Z_Top;
    public MeshRenderer rend_X_Axis;
    public MeshRenderer rend_Y_Axis;
    public MeshRenderer rend_Z_Axis;
    public MeshRenderer rend_Center;
    public MeshRenderer rend_BackgroundQuad;

    // ---------------------------------------------------------------------
    // Internal states
    // ---------------------------------------------------------------------
    private float mixInBlack = 0.1f;

    // The "top" colors we want (applied to X_Top, Y_Top, Z_Top)
    private Color colorXTop;
    private Color colorYTop;
    private Color colorZTop;

    // The "button" colors (applied to X_Axis, Y_Axis, Z_Axis)
    private Color colorXAxis;
    private Color colorYAxis;
    private Color colorZAxis;

    // The "center" color
    private Color centerColor;

    // Materials created in Start()
    private Material mat_X_Top;
    private Material mat_Y_Top;
    private Material mat_Z_Top;
    private Material mat_X_Axis;
    private Material mat_Y_Axis;
    private Material mat_Z_Axis;
    private Material mat_Center;

    private void Start()
    {
        // Without MainMaterial no materials exist, so the color setters only store values.
        if (MainMaterial == null)
        {
            Debug.LogError($"{LOG_TAG} MainMaterial is not assigned!");
            return;
        }

        createMaterials();
    }

    private void createMaterials()
    {
        mat_X_Top = new Material(MainMaterial);
        // Example: red (1,0,0,1) with mixInBlack 0.1 gives (0.9,0,0). Alpha stays 1, since black's
        // alpha is also 1.
        mat_X_Top.color = colorXTop * (1f - mixInBlack) + Color.black * mixInBlack;

        mat_Y_Top = new Material(MainMaterial);
        mat_Y_Top.color = colorYTop * (1f - mixInBlack) + Color.black * mixInBlack;

        mat_Z_Top = new Material(MainMaterial);
        mat_Z_Top.color = colorZTop * (1f - mixInBlack) + Color.black * mixInBlack;

        mat_X_Axis = new Material(MainMaterial);
        mat_X_Axis.color = colorXAxis;

        mat_Y_Axis = new Material(MainMaterial);
        mat_Y_Axis.color = colorYAxis;

        mat_Z_Axis = new Material(MainMaterial);
        mat_Z_Axis.color = colorZAxis;

        mat_Center = new Material(MainMaterial);
        mat_Center.color = centerColor;

        // Now assign to each mesh renderer
        if (rend_X_Top) rend_X_Top.material = mat_X_Top;
        if (rend_Y_Top) rend_Y_Top.material = mat_Y_Top;
        if (rend_Z_Top) rend_Z_Top.material = mat_Z_Top;

        if (rend_X_Axis) rend_X_Axis.material = mat_X_Axis;
        if (rend_Y_Axis) rend_Y_Axis.material = mat_Y_Axis;
        if (rend_Z_Axis) rend_Z_Axis.material = mat_Z_Axis;

        if (rend_Center) rend_Center.material = mat_Center;
    }

    private void OnDestroy()
    {
        // Clean up Material instances
        if (mat_X_Top != null) { Destroy(mat_X_Top); }
        if (mat_Y_Top != null) { Destroy(mat_Y_Top); }
        if (mat_Z_Top != null) { Destroy(mat_Z_Top); }
        if (mat_X_Axis != null) { Destroy(mat_X_Axis); }
        if (mat_Y_Axis != null) { Destroy(mat_Y_Axis); }
        if (mat_Z_Axis != null) { Destroy(mat_Z_Axis); }
        if (mat_Center != null) { Destroy(mat_Center); }
    }

    public Camera GetCamera()
    {
        return ArrowCam;
    }

    // Optional background color option
    internal void SetCamBackgroundColor(Color camBackgroundColor)
    {
        if (ArrowCam != null)
            ArrowCam.backgroundColor = camBackgroundColor;
    }

    public void SetColors(Color xTop, Color yTop, Color zTop, Color xAxis, Color yAxis, Color zAxis, Color center)
    {
        colorXTop = xTop;
        colorYTop = yTop;
        colorZTop = zTop;

        colorXAxis = xAxis;
        colorYAxis = yAxis;
        colorZAxis = zAxis;

        centerColor = center;

        // If materials already exist, update them in real time
        updateMaterials();
    }

    public void SetMixInBlack(float value)
    {
        // Clamped so that, for example, 1.5 becomes 1 and the tops turn fully black.
        mixInBlack = Mathf.Clamp01(value);
        updateMaterials();
    }

    public void SetRotation(Quaternion rotationToSet)
    {
        if (MainGizmoRotationTransform != null)
            MainGizmoRotationTransform.rotation = rotationToSet;
    }

    // --------------------------------------------
    //   HELPER: Recompute final colors
    // --------------------------------------------
    private void updateMaterials()
    {
        // If materials are null, we are in editor or haven't created them
        if (mat_X_Top != null)
            mat_X_Top.color = colorXTop * (1f - mixInBlack) + Color.black * mixInBlack;
        if (mat_Y_Top != null)
            mat_Y_Top.color = colorYTop * (1f - mixInBlack) + Color.black * mixInBlack;
        if (mat_Z_Top != null)
            mat_Z_Top.color = colorZTop * (1f - mixInBlack) + Color.black * mixInBlack;

        if (mat_X_Axis != null)
            mat_X_Axis.color = colorXAxis;
        if (mat_Y_Axis != null)
            mat_Y_Axis.color = colorYAxis;
        if (mat_Z_Axis != null)
            mat_Z_Axis.color = colorZAxis;

        if (mat_Center != null)
            mat_Center.color = centerColor;
    }
}
