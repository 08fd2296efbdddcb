using UnityEngine;

/// <summary>
/// Lock button of the settings window: while that window is open, the model may only be moved when the button
/// is unlocked.
/// </summary>
public class ModelLockUnlockButton : MonoBehaviour
{
    [SerializeField] private bool unlocked;

    public bool ConfigModelMovementAllowed()
    {
        return unlocked;
    }
}
