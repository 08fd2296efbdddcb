// Stand-in for the Steamworks (Facepunch) ItemPreviewType.
namespace Steamworks
{
    public enum ItemPreviewType
    {
        Image = 0,
        YouTubeVideo = 1,
        Sketchfab = 2,
        EnvironmentMap_HorizontalCross = 3,
        EnvironmentMap_LatLong = 4,
        ReservedMax = 255
    }
}
