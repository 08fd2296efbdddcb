/// <summary>
/// Declares Steam availability states and Steam Workshop enums for item actions, item types,
/// filters, sort modes, votes and vote changes. Available is 0, so default(SteamAvailability) is
/// Available. Every filter enum except SortMode starts with Any at 0.
/// </summary>
public enum SteamAvailability
{
    Available,
    PlatformNotSupported,
    StartedWithoutSteam,
    SteamClientInvalid,
    SteamClientValidButNotLoggedIn
}

public enum VTubeStudioSteamWorkshopItemAction
{
    CreateNew,
    UpdateExisting
}

public enum VTubeStudioSteamWorkshopItemType
{
    Model,
    Item
}

public enum WorkshopFilter_BaseFilter
{
    Any,
    SubscribedOnly,
    FavoritedOnly,
    MyUpvotedOnly,
    FavoritedByFriendsOnly,
    CreatedByFriendsOnly,
    TextSearchFilter
}

public enum WorkshopFilter_Crediting
{
    Any,
    CreditingRequiredOnly,
    NoCreditingRequiredOnly
}

public enum WorkshopFilter_ItemType
{
    Any,
    AnimatedOnly,
    NonAnimatedOnly,
    Live2DOnly
}

public enum WorkshopFilter_SortMode
{
    NumberOfDownloads,
    NumberOfUpVotes,
    RatingBestFirst,
    DateUploadedNewestFirst
}

public enum WorkshopFilter_Uploader
{
    Any,
    MeOnly,
    VerifiedOnly,
    OfficialOnly
}

/// <summary>
/// Neutral is 2, not 0, so default(WorkshopVote) is Up.
/// </summary>
public enum WorkshopVote
{
    Up,
    Down,
    Neutral
}

public enum WorkshopVoteChange
{
    Unchanged,
    VotedUp,
    VotedDown,
    ChangedUpToDown,
    ChangedDownToUp
}
