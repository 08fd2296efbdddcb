/*
 * Draws an on-screen preview of the tracked face. Each frame, Update reads tracking data from the
 * face controller, and updateMeshes shows or hides the preview image and the face mesh object,
 * rebuilds the face mesh from the landmark positions and moves four vertices of each eye mesh onto
 * iris landmarks. Nothing is shown unless SetState has turned the preview on and the tracker is
 * active. On smartphones Start returns early, so faceController stays null and Update does
 * nothing.
 */
using System.Collections.Generic;
using UnityEngine;

public class MediapipeFaceVisualizer : SingletonMonoBehaviour<MediapipeFaceVisualizer>
{
    public GameObject FaceMeshObject = null;
    public MeshFilter LeftEyeMesh = null;
    public MeshFilter RightEyeMesh = null;
    Mesh faceMesh = null;
    public GameObject MediapipeFacePreviewImage = null;
    MeshFilter faceMeshFilter = null;
    Transform faceTransform = null;
    MediapipeFaceData currentFaceData = null;
    MediapipeFaceController faceController = null;
    bool previewWindowVisible = false;
    int[] faceLandmarkTriangles = null;

    [Range(-1, 478)]
    public int Visualize = -1;
    void Awake()
    {
        InitializeSingleton(this);
    }
    void Start()
     {
        if(PlatformHelper.IsSmartphone)
            {
            return;
            }
        faceController = SingletonMonoBehaviour<MediapipeFaceController>.Instance();
        // Each eye mesh is replaced by a MeshHelper.CopyMesh copy before updateMeshes writes its
        // vertices.
        LeftEyeMesh.mesh = MeshHelper.CopyMesh(LeftEyeMesh.mesh);
        RightEyeMesh.mesh = MeshHelper.CopyMesh(RightEyeMesh.mesh);
        faceLandmarkTriangles = MediapipeFaceMeshInfo.Triangles.ToArray();
        // Passing show as false hides the preview image and the mesh object until tracking data
        // arrives.
        updateMeshes(false, null);
    }
    public void SetState(bool previewWindowStatus)
    {
        previewWindowVisible = previewWindowStatus;
    }
    void Update()
    {
        if (faceController == null)
        {
            return;
        }
        // The face mesh is created on the first Update after Start, and assigned as sharedMesh so
        // later vertex writes show up without reassigning it.
        if (faceMesh == null)
        {
            faceMesh = new Mesh();
            faceMeshFilter = FaceMeshObject.GetComponent<MeshFilter>();
            faceMeshFilter.sharedMesh = faceMesh;
            faceTransform = FaceMeshObject.transform;
        }

        currentFaceData = faceController.GetTrackingData();
        if (!faceController.TrackerActive())
        {
            updateMeshes(false, currentFaceData);      
        }
        else
        {
            updateMeshes(true, currentFaceData);
        }
    }

    void updateMeshes(bool show, MediapipeFaceData faceData)
    {
        if (!previewWindowVisible || !show) {
            MediapipeFacePreviewImage.SetActive(false);
            FaceMeshObject.SetActive(false);
            return;
        }

        if (faceData == null || faceData.Landmarks == null || !faceData.HasFace)
        {
            // Don't display anything and hide the previw image and its object, since there is no image to represent 
            MediapipeFacePreviewImage.SetActive(false);
            FaceMeshObject.SetActive(false);

            return;
        }

        // Visualize Facemesh
        MediapipeFacePreviewImage.SetActive(true);
        FaceMeshObject.SetActive(true);

        // The ratio is negated, so a 640x480 camera gives -1.333 and the x scale becomes -1.333
        // times the y scale, which mirrors the mesh horizontally.
        float aspect = -1.0f * ((float)faceData.CamResolution.x / (float)faceData.CamResolution.y);
        Vector3 tfLocalScale = faceTransform.localScale;
        tfLocalScale.x = tfLocalScale.y * aspect;
        faceTransform.localScale = tfLocalScale;


        // Visualize Background image with correct width according to facemesh aspect ratio
        RectTransform rt = MediapipeFacePreviewImage.GetComponent<RectTransform>();
        // Multiplying by -1 restores a positive width: a 300 high image with aspect -1.333 becomes
        // 400 wide.
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rt.rect.height * aspect * -1);
        
        // Get Face Landmarks
        Vector3[] Landmarks = currentFaceData.Landmarks;

        // Update Facemesh and Facemesh triangles
        faceMesh.vertices = Landmarks;
        faceMesh.triangles = faceLandmarkTriangles;
        faceMesh.RecalculateNormals();
        faceMesh.RecalculateBounds();
        faceMesh.RecalculateBounds();

        // Update eye meshes
        List<int> leftEyeIndices = MediapipeFaceMeshInfo.LeftIris;
        Mesh leftEye = LeftEyeMesh.mesh;
        Vector3[] l_vertices = leftEye.vertices;
        // Quad vertices 0 to 3 take iris landmarks 2, 1, 3 and 0 in that order. The eye mesh needs
        // at least four vertices and LeftIris at least four entries.
        l_vertices[0] = Landmarks[leftEyeIndices[2]];
        l_vertices[1] = Landmarks[leftEyeIndices[1]];
        l_vertices[2] = Landmarks[leftEyeIndices[3]];
        l_vertices[3] = Landmarks[leftEyeIndices[0]];
        leftEye.vertices = l_vertices;
        leftEye.RecalculateNormals();
        leftEye.RecalculateBounds();

        List<int> rightEyeIndices = MediapipeFaceMeshInfo.RightIris;
        Mesh rightEye = RightEyeMesh.mesh;
        Vector3[] r_vertices = rightEye.vertices;
        // Same mapping as the left eye, using RightIris.
        r_vertices[0] = Landmarks[rightEyeIndices[2]];
        r_vertices[1] = Landmarks[rightEyeIndices[1]];
        r_vertices[2] = Landmarks[rightEyeIndices[3]];
        r_vertices[3] = Landmarks[rightEyeIndices[0]];
        rightEye.vertices = r_vertices;
        rightEye.RecalculateNormals();
        rightEye.RecalculateBounds();

        // Inspector facemesh vertex visualization
        if (Visualize >= 0 && Application.isEditor)
        {
            // The list holds the first item of each RightEye entry, despite its name.
            List<int> leftDebug = new List<int>();
            var RightEye = MediapipeFaceMeshInfo.RightEye;
            for (int i = 0; i < RightEye.Count; i++)
            {
                int index = RightEye[i].Item1;
                leftDebug.Add(index);
            }

            var len = faceMesh.vertices.Length;
            var normals2 = new Vector3[len];
            List<Vector3> normals = new List<Vector3>();
            faceMesh.GetNormals(normals);
            for (int i = 0; i < len; ++i)
            {
                normals2[i] = normals[i];
            }
            
            // Visualize may go up to 478, but only values below the list count mark a vertex.
            // Higher values just write the normals back unchanged.
            if(Visualize < leftDebug.Count)
            {
                normals2[leftDebug[Visualize]] = new Vector3(240.0f, 1.8f, 0.8f);
            }

            faceMesh.normals = normals2;
        }
    }
}
