using UnityEngine;

/// <summary>
/// The small animal shown while the join info window is open.
/// </summary>
public class BirdOrPenguin : MonoBehaviour
{
    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
