/*
 * Destroys this component on Awake outside the editor; PauseNow has an empty body.
 */
using UnityEngine;

public class EditorPause : MonoBehaviour
{

    public bool UseEditorPause;

    void Awake()
    {
        if (!Application.isEditor)
        {
            Destroy(this);
        }
    }

    public static void PauseNow()
    {
    }
}
