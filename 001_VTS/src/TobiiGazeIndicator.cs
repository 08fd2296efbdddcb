using LeTai.TrueShadow;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class TobiiGazeIndicator : MonoBehaviour
{
    public Camera GazeIndicatorCamera;

    // Tobii gaze indicator
    public GameObject GazeIndicator;
    public Transform GazeIndicatorTransform;
    public SpriteRenderer GazeIndicatorRenderer;

    /// <summary>
    /// Default indicator position, placed inside the visible screen area.
    /// </summary>
    private Vector3 indicatorPosition = new Vector3(0, 110, 101);   // out of the way, but way within the visible screen space


    private void Awake()
    {
    }

    // Initialize UI based on program state
    private void Start()
    {
    }

    public void SetState(bool eyesFound, bool visualize, Vector2 newPosition)
    {
        // enable or disable
        GazeIndicatorRenderer.enabled = eyesFound && visualize;

        // set position
        Vector3 pos = new Vector3(newPosition.x, 1f - newPosition.y, 110f);
        pos = GazeIndicatorCamera.ViewportToWorldPoint(pos);
        // Depth is forced back to 110 after the conversion so the indicator stays at a fixed
        // distance.
        pos.z = 110f;
        GazeIndicatorTransform.position = pos;
    }
}
