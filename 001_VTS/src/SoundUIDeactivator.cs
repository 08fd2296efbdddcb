/*
 * Deactivates the assigned sound UI object in Awake when PlatformHelper reports no sound support.
 */
using UnityEngine;

public class SoundUIDeactivator : MonoBehaviour
{
    public GameObject SoundUIObject;

    void Awake()
    {
        if(!PlatformHelper.SupportsSound
                && (SoundUIObject != null))
        {
            SoundUIObject.SetActive(false);
        }
    }
}
