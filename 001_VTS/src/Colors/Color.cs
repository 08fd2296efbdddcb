namespace Colors
{
    /// <summary>
    /// The app's UI palette.
    /// </summary>
    public static class Color
    {
        public static readonly UnityEngine.Color White = new UnityEngine.Color(1f, 1f, 1f, 1f);
        public static readonly UnityEngine.Color TransparentWhite = new UnityEngine.Color(1f, 1f, 1f, 0f);
        public static readonly UnityEngine.Color White50PercentOpacity = new UnityEngine.Color(1f, 1f, 1f, 0.5f);
        public static readonly UnityEngine.Color RED100 = new UnityEngine.Color(1f, 0f, 0f, 1f);

        public static readonly UnityEngine.Color TextValid = new UnityEngine.Color(0.17f, 0.63f, 0.33f, 1f);
        public static readonly UnityEngine.Color TextValidGreen = new UnityEngine.Color(0.1f, 0.75f, 0.25f, 1f);
        public static readonly UnityEngine.Color TextInvalid = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);
        public static readonly UnityEngine.Color TextInvalidRed = new UnityEngine.Color(0.85f, 0.2f, 0.2f, 1f);
        public static readonly UnityEngine.Color TextWarning = new UnityEngine.Color(0.95f, 0.6f, 0.1f, 1f);
        public static readonly UnityEngine.Color TextHighlightLightRed = new UnityEngine.Color(1f, 0.55f, 0.55f, 1f);
        public static readonly UnityEngine.Color EmphasisColor = new UnityEngine.Color(0.16f, 0.5f, 0.86f, 1f);
        public static readonly UnityEngine.Color EffectFileNameEmph = new UnityEngine.Color(0.16f, 0.5f, 0.86f, 1f);
        public static readonly string MarkerHighlight_OnWhite_AsStringTMP = "FFE45C80";

        public static readonly UnityEngine.Color ConnectionOff = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);
        public static readonly UnityEngine.Color ConnectionInProgress = new UnityEngine.Color(0.95f, 0.6f, 0.1f, 1f);
        public static readonly UnityEngine.Color ConnectionSuccess = new UnityEngine.Color(0.1f, 0.75f, 0.25f, 1f);
        public static readonly UnityEngine.Color ConnectionFailed = new UnityEngine.Color(0.85f, 0.2f, 0.2f, 1f);
        public static readonly UnityEngine.Color WebcamTrackingGoodDotColor = new UnityEngine.Color(0.1f, 0.75f, 0.25f, 1f);

        public static readonly UnityEngine.Color BlueButtonActive = new UnityEngine.Color(0.16f, 0.5f, 0.86f, 1f);
        public static readonly UnityEngine.Color BlueButtonInactive = new UnityEngine.Color(0.6f, 0.7f, 0.8f, 1f);
        public static readonly UnityEngine.Color BlueButtonRed = new UnityEngine.Color(0.85f, 0.25f, 0.3f, 1f);
        public static readonly UnityEngine.Color RedTextOnBlueButton = new UnityEngine.Color(1f, 0.6f, 0.6f, 1f);
        public static readonly UnityEngine.Color TurquoiseDarkGreen = new UnityEngine.Color(0.05f, 0.5f, 0.45f, 1f);
        public static readonly UnityEngine.Color SpecialSelectionListItemColor = new UnityEngine.Color(0.86f, 0.93f, 1f, 1f);
        public static readonly UnityEngine.Color LightFolderColor = new UnityEngine.Color(1f, 0.87f, 0.55f, 1f);
        public static readonly UnityEngine.Color LongListGroupA = new UnityEngine.Color(1f, 1f, 1f, 1f);
        public static readonly UnityEngine.Color LongListGroupB = new UnityEngine.Color(0.94f, 0.95f, 0.97f, 1f);
        public static readonly UnityEngine.Color GenericFillBarDefaultColor = new UnityEngine.Color(0.16f, 0.5f, 0.86f, 1f);
        public static readonly UnityEngine.Color OnScreenHotkeySelectionButtonSelectableColor = new UnityEngine.Color(0.16f, 0.5f, 0.86f, 1f);
        public static readonly UnityEngine.Color OnScreenHotkeySelectionButtonNotSelectableColor = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);
        public static readonly UnityEngine.Color HotkeyOnColor = new UnityEngine.Color(0.1f, 0.75f, 0.25f, 1f);
        public static readonly UnityEngine.Color HotkeyOffColor = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);
        public static readonly UnityEngine.Color PostProcessingCatOn = new UnityEngine.Color(1f, 1f, 1f, 1f);
        public static readonly UnityEngine.Color PostProcessingCatOff = new UnityEngine.Color(1f, 1f, 1f, 0.3f);

        public static readonly UnityEngine.Color ArtMeshActive = new UnityEngine.Color(0.1f, 0.75f, 0.25f, 1f);
        public static readonly UnityEngine.Color ArtMeshInactive = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);
        public static readonly UnityEngine.Color ArtMeshGroupColor_Active = new UnityEngine.Color(0.16f, 0.5f, 0.86f, 1f);
        public static readonly UnityEngine.Color ArtMeshGroupColor_Inactive = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);

        public static readonly UnityEngine.Color SteamUserColorOnline = new UnityEngine.Color(0.34f, 0.8f, 0.96f, 1f);
        public static readonly UnityEngine.Color SteamUserColorAway = new UnityEngine.Color(0.34f, 0.55f, 0.7f, 1f);
        public static readonly UnityEngine.Color SteamUserColorOffline = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);
        public static readonly UnityEngine.Color VNetUserOnline = new UnityEngine.Color(0.1f, 0.75f, 0.25f, 1f);
        public static readonly UnityEngine.Color VNetUserOffline = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);
        public static readonly UnityEngine.Color CollabControlVNetUserOnline = new UnityEngine.Color(0.1f, 0.75f, 0.25f, 1f);
        public static readonly UnityEngine.Color CollabControlVNetUserOffline = new UnityEngine.Color(0.55f, 0.55f, 0.58f, 1f);
        public static readonly UnityEngine.Color CollabStateDebugConnected = new UnityEngine.Color(0.1f, 0.75f, 0.25f, 1f);
        public static readonly UnityEngine.Color CollabStateDebugDisconnected = new UnityEngine.Color(0.85f, 0.2f, 0.2f, 1f);
    }
}
