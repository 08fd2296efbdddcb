/*
 * Draws the palm as a five-vertex fan on two meshes, this object's and its first child's. The two
 * meshes use opposite triangle winding, so one face can be seen from each side. SetVisibility
 * fades both materials toward transparent white. Start must run before SetPalmVertices or
 * SetVisibility, because Start creates the meshes and the material copies.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class HandMesh : MonoBehaviour
{
    
    private MeshFilter handMeshFilter;
    private MeshRenderer handMeshRenderer;
    private Mesh palmMesh;
    
    private MeshFilter handMeshFilterBack;
    private MeshRenderer handMeshRendererBack;
    private Mesh palmMeshBack;
    private Color invisibleColor = Color.white;
    private Color visibleColorFront;
    private Color visibleColorBack;
    /// <summary>
    /// Both arrays fan out from vertex 0 as three triangles, listed in opposite orders so their
    /// winding, and so the side they face, is reversed.
    /// </summary>
    private static readonly int[] VERTEX_IDS_NORMAL = {4, 3, 0, 3, 2, 0, 2, 1, 0};
    private static readonly int[] VERTEX_IDS_REVERSE = {0, 1, 2, 0, 2, 3, 0, 3, 4};
    
    void Start()
    {
        if (PlatformHelper.IsSmartphone) return;
        handMeshFilter = GetComponent<MeshFilter>();
        handMeshFilterBack = gameObject.transform.GetChild(0).GetComponent<MeshFilter>();
        handMeshRenderer = GetComponent<MeshRenderer>();
        handMeshRendererBack = gameObject.transform.GetChild(0).GetComponent<MeshRenderer>();

        palmMesh = new Mesh();
        palmMeshBack = new Mesh();
        handMeshFilter.mesh = palmMesh;
        handMeshFilterBack.mesh = palmMeshBack;
        
        // Each renderer gets its own material copy so the color fades do not change the original
        // material.
        handMeshRenderer.material = new Material(handMeshRenderer.material);
        handMeshRendererBack.material = new Material(handMeshRendererBack.material);
        
        visibleColorFront = handMeshRenderer.material.color;
        visibleColorBack = handMeshRendererBack.material.color;
        
        // invisibleColor is white with alpha 0, the target of the fade at visibility 0.
        invisibleColor.a = 0;

    }

    public void SetPalmVertices(Vector3 baseVertex, Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, bool isLeft)
    {
        palmMesh.Clear();

        palmMesh.vertices = new []{ baseVertex, v1, v2, v3, v4 };
        palmMeshBack.vertices = new []{ baseVertex, v1, v2, v3, v4 };
        // Left hands use the normal winding on the front mesh and the reverse on the back mesh;
        // right hands swap them.
        palmMesh.triangles = isLeft ? VERTEX_IDS_NORMAL : VERTEX_IDS_REVERSE;
        palmMeshBack.triangles =  isLeft ? VERTEX_IDS_REVERSE : VERTEX_IDS_NORMAL;
        
    }
    
    private void OnEnable()
    {
        if (PlatformHelper.IsSmartphone) return;
        // OnEnable can run before Start has fetched the renderers, hence the null check.
        if (handMeshRenderer != null && handMeshRendererBack != null)
        {
            handMeshRenderer.enabled = true;
            handMeshRendererBack.enabled = true;
        }

    }
    private void OnDisable()
    {
        if (PlatformHelper.IsSmartphone) return;
        if (handMeshRenderer != null && handMeshRendererBack != null)
        {
            handMeshRenderer.enabled = false;
            handMeshRendererBack.enabled = false;
        }

    }
    public void SetVisibility(float visibility)
    {
        visibility = Mathf.Clamp01(visibility);
        // The value is clamped to 0..1 first; at 0.5 each color lies halfway between transparent
        // white and its original, with half its alpha.
        var newColorFront = Color.Lerp(invisibleColor, visibleColorFront, visibility);
        var newColorBack = Color.Lerp(invisibleColor, visibleColorBack, visibility);
        handMeshRenderer.material.color = newColorFront;
        handMeshRendererBack.material.color = newColorBack;



    }
}
