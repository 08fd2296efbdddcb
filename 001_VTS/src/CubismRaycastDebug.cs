/*
 * Holds a static switch for drawing raycast bounding boxes, which Awake clears.
 */
using UnityEngine;

public class CubismRaycastDebug : MonoBehaviour
{
    public static bool DrawBoundingBoxesInEditor = false;

    private void Awake()
    {
        DrawBoundingBoxesInEditor = false;
    }

    [EditorCools.Button()]
    public void ToggleDrawBoundingBox()
    {
        if (Application.isPlaying)
        {
            // In the editor this flips the flag; in a player build it always ends up false.
            DrawBoundingBoxesInEditor = Application.isEditor && !DrawBoundingBoxesInEditor;
        }
    }
}
