// Stand-in for the Steamworks (Facepunch) Ugc additional preview entry of an item.
namespace Steamworks.Ugc
{
    public partial struct AdditionalPreview
    {
        public string UrlOrVideoID;
        public string OriginalFileName;
        public ItemPreviewType ItemPreviewType;
    }
}
