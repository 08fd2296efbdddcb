/// <summary>
/// The type of notification to show in a push-down. 
/// Applies a color based on <see cref="MessageType"/> and corresponding image.
/// </summary>
[System.Serializable]
public enum InfoPushdownType
{
    #pragma warning disable CS1591
    /// <summary>
    /// Default is 0. Members with Cat in the name pick their image by name, so adding one needs a
    /// matching image.
    /// </summary>
    Default,
    Cat,
    Error,
    CatError,
    CatDum,
    CatHeart,
    CatMedal,
    CatQuestion,
    CatCancel,
    CatSadge,
    CatStab,
    CatUnknown,
    CatWao,
    CatWoozy,
    CatSus,
    CatForbidden,
    Lock,
    Unlock,
    Pinned,
    PinnedRare,
    Unpinned,
}
