/// <summary>
/// Bulk actions on web items; None is 0, so an unset field holds None.
/// </summary>
public enum WebItemActionType
{
    None,
    SpawnNew,
    DeleteAll,
    LockUnlockAll,
    FindAll,
    ReloadAll,
    ToggleInteractionForAll,
    ToggleAudioForAll
}
