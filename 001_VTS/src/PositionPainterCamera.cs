using UnityEngine;

/// <summary>
/// This component currently has no behavior.
/// </summary>
public class PositionPainterCamera : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
